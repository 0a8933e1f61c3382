/*
 * Mutable record of one data stream's attributes: strings, unsigned numbers, two enums, a
 * Wgs84Position and a signed CorrectionDataAge, each behind a plain getter and setter with no
 * validation. Unassigned values keep their defaults: strings and Position are null, numbers are 0,
 * and both enums take their zero value, so Authentication reads AuthenticationType.N and Fee reads
 * FeeType.N.
 */
namespace Zaldaro.SurveyServicesModel
{
    public class RelayDataStream
    {
        private AuthenticationType _Authentication;
        private uint _Bitrate;
        private uint _Carrier;
        private string _ComprEncryp;
        private string _Country;
        private FeeType _Fee;
        private string _Format;
        private string _FormatDetails;
        private string _Generator;
        private string _Identifier;
        /// <summary>
        /// Holds a reference, so later changes to Latitude or Longitude on the assigned
        /// Wgs84Position also change the position seen here.
        /// </summary>
        private Wgs84Position _Position;
        /// <summary>
        /// A plain string rather than a MountPoint object, so this class keeps no link to the
        /// entries in RelayCaster.Mountpoints.
        /// </summary>
        private string _Mountpoint;
        private string _NavSystem;
        private string _Network;
        private uint _Nmea;
        private uint _Solution;
        /// <summary>
        /// uint like Nmea, Solution, Carrier and Bitrate, so negative numbers cannot be stored.
        /// </summary>
        private uint _NtripVersion;
        /// <summary>
        /// A signed long, unlike the uint fields, so it can hold negative values.
        /// </summary>
        private long _CorrectionDataAge;

        public AuthenticationType Authentication
        {
            get { return _Authentication; }
            set { _Authentication = value; }
        }

        public uint Bitrate
        {
            get { return _Bitrate; }
            set { _Bitrate = value; }
        }

        public uint Carrier
        {
            get { return _Carrier; }
            set { _Carrier = value; }
        }

        public string ComprEncryp
        {
            get { return _ComprEncryp; }
            set { _ComprEncryp = value; }
        }

        public string Country
        {
            get { return _Country; }
            set { _Country = value; }
        }

        public FeeType Fee
        {
            get { return _Fee; }
            set { _Fee = value; }
        }

        public string Format
        {
            get { return _Format; }
            set { _Format = value; }
        }

        public string FormatDetails
        {
            get { return _FormatDetails; }
            set { _FormatDetails = value; }
        }

        public string Generator
        {
            get { return _Generator; }
            set { _Generator = value; }
        }

        public string Identifier
        {
            get { return _Identifier; }
            set { _Identifier = value; }
        }

        public Wgs84Position Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        public string Mountpoint
        {
            get { return _Mountpoint; }
            set { _Mountpoint = value; }
        }

        public string NavSystem
        {
            get { return _NavSystem; }
            set { _NavSystem = value; }
        }

        public string Network
        {
            get { return _Network; }
            set { _Network = value; }
        }

        public uint Nmea
        {
            get { return _Nmea; }
            set { _Nmea = value; }
        }

        public uint Solution
        {
            get { return _Solution; }
            set { _Solution = value; }
        }

        public uint NtripVersion
        {
            get { return _NtripVersion; }
            set { _NtripVersion = value; }
        }

        public long CorrectionDataAge
        {
            get { return _CorrectionDataAge; }
            set { _CorrectionDataAge = value; }
        }
    }
}
