/*
 * Mutable settings record of five strings and one unsigned Nmea number, with plain getters and
 * setters. Unlike the neighbouring info classes it carries no Serializable attribute; every string
 * starts null and Nmea starts at 0.
 */
namespace Zaldaro.SurveyServicesModel
{
    public class MountPoint
    {
        private string _Identifier;
        private string _Name;
        private string _User;
        private string _Password;
        /// <summary>
        /// Unsigned, so negative values cannot be stored; the default is 0.
        /// </summary>
        private uint _Nmea;
        private string _Format;

        public string Identifier
        {
            get { return _Identifier; }
            set { _Identifier = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string User
        {
            get { return _User; }
            set { _User = value; }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public uint Nmea
        {
            get { return _Nmea; }
            set { _Nmea = value; }
        }

        public string Format
        {
            get { return _Format; }
            set { _Format = value; }
        }
    }
}
