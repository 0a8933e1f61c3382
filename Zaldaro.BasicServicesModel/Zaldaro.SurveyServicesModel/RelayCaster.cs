/*
 * Mutable record holding a host and port, a fallback host and port, an identifier, and arrays of
 * MountPoint and RelayDataStream objects. The arrays are stored and returned by reference, so
 * changing an element through a getter changes what this object holds; both arrays start null
 * until assigned.
 */
namespace Zaldaro.SurveyServicesModel
{
    public class RelayCaster
    {
        private string _FallbackHost ;
        /// <summary>
        /// Ports are uint with no range check, so values above 65535 are accepted.
        /// </summary>
        private uint _FallbackPort;
        private string _Host;
        private string _Identifier;
        private uint _Port;
        private MountPoint[] _Mountpoints;
        private RelayDataStream[] _DataStreams;

        public string FallbackHost
        {
            get { return _FallbackHost; }
            set { _FallbackHost = value; }
        }

        public uint FallbackPort
        {
            get { return _FallbackPort; }
            set { _FallbackPort = value; }
        }

        public string Host
        {
            get { return _Host; }
            set { _Host = value; }
        }

        public string Identifier
        {
            get { return _Identifier; }
            set { _Identifier = value; }
        }

        public uint Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        public MountPoint[] Mountpoints
        {
            get { return _Mountpoints; }
            set { _Mountpoints = value; }
        }

        public RelayDataStream[] DataStreams
        {
            get { return _DataStreams; }
            set { _DataStreams = value; }
        }
    }
}
