/*
 * Defines protobuf-net message and enum contracts for exchanging relay stream details, mount point
 * listings, support file results and status values. Field numbers in ProtoMember and ProtoEnum
 * attributes, not member names, decide how each value is laid out on the wire, so they must stay
 * stable for peers to keep reading each other's data. Optional members carry a DefaultValue that
 * matches their initializer, so an omitted field reads back as the same value the writer left out.
 * Each message class keeps an extension object so that fields it does not declare are held rather
 * than dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using ProtoBuf;

namespace zaldaro_enterprise
{
    /// <summary>
    /// Describes one relay stream; members marked IsRequired are written even when they hold their
    /// type's default value.
    /// </summary>
    [ProtoContract(Name = @"ZaldaroRelayStream")]
    [Serializable]
    public class ZaldaroRelayStream : global::ProtoBuf.IExtensible
    {
        private string _id;
        /// <summary>
        /// The wire tag here is 1; renaming the property is harmless, but changing the number makes
        /// peers read this value as a different member.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _mountpointName;
        [ProtoMember(2, IsRequired = true, Name = @"mountpointName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string mountpointName
        {
            get { return _mountpointName; }
            set { _mountpointName = value; }
        }
        private ZaldaroPosition _position;
        [ProtoMember(3, IsRequired = true, Name = @"position", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public ZaldaroPosition position
        {
            get { return _position; }
            set { _position = value; }
        }
        private string _format;
        /// <summary>
        /// Tags jump from 3 to 5 and later from 11 to 13; numbers only need to be unique within the
        /// class, not contiguous.
        /// </summary>
        [ProtoMember(5, IsRequired = true, Name = @"format", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string format
        {
            get { return _format; }
            set { _format = value; }
        }
        /// <summary>
        /// The initializer and DefaultValue are both the empty string, so an empty formatDetails is
        /// not written, and a reader that finds no tag 6 keeps the empty string.
        /// </summary>
        private string _formatDetails = "";
        [ProtoMember(6, IsRequired = false, Name = @"formatDetails", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string formatDetails
        {
            get { return _formatDetails; }
            set { _formatDetails = value; }
        }
        private MountPointAuthenticationType _authentication;
        /// <summary>
        /// Enums with TwosComplement go out as a varint of their integer value, so AuthD is written
        /// as 2.
        /// </summary>
        [ProtoMember(7, IsRequired = true, Name = @"authentication", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public MountPointAuthenticationType authentication
        {
            get { return _authentication; }
            set { _authentication = value; }
        }
        private uint _bitrate;
        /// <summary>
        /// A bitrate of 0 equals the declared default and is skipped on write; a reader then leaves
        /// the field at 0, so the round trip is unchanged.
        /// </summary>
        [ProtoMember(8, IsRequired = false, Name = @"bitrate", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint bitrate
        {
            get { return _bitrate; }
            set { _bitrate = value; }
        }
        private uint _carrier;
        [ProtoMember(9, IsRequired = true, Name = @"carrier", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint carrier
        {
            get { return _carrier; }
            set { _carrier = value; }
        }
        private string _comprEncryp;
        [ProtoMember(10, IsRequired = true, Name = @"comprEncryp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string comprEncryp
        {
            get { return _comprEncryp; }
            set { _comprEncryp = value; }
        }
        private string _country = "";
        [ProtoMember(11, IsRequired = false, Name = @"country", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string country
        {
            get { return _country; }
            set { _country = value; }
        }
        private MountPointFeeType _fee;
        /// <summary>
        /// FeeN has value 0, the same as the field's own default, so a message without tag 13
        /// yields FeeN.
        /// </summary>
        [DefaultValue(MountPointFeeType.FeeN)]
        [ProtoMember(13, IsRequired = false, Name = @"fee", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public MountPointFeeType fee
        {
            get { return _fee; }
            set { _fee = value; }
        }
        private string _generator = "";
        [ProtoMember(14, IsRequired = false, Name = @"generator", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string generator
        {
            get { return _generator; }
            set { _generator = value; }
        }
        private string _navSystem = "";
        [ProtoMember(15, IsRequired = false, Name = @"navSystem", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string navSystem
        {
            get { return _navSystem; }
            set { _navSystem = value; }
        }
        private string _network = "";
        [ProtoMember(16, IsRequired = false, Name = @"network", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string network
        {
            get { return _network; }
            set { _network = value; }
        }
        private uint _Nmea;
        [ProtoMember(17, IsRequired = true, Name = @"Nmea", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint Nmea
        {
            get { return _Nmea; }
            set { _Nmea = value; }
        }
        private uint _solution;
        [ProtoMember(18, IsRequired = true, Name = @"solution", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint solution
        {
            get { return _solution; }
            set { _solution = value; }
        }
        private long _correctionDataAge;
        /// <summary>
        /// Written as a plain varint: small non-negative ages take one byte, while a negative value
        /// such as -1 takes ten bytes.
        /// </summary>
        [ProtoMember(19, IsRequired = true, Name = @"correctionDataAge", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long correctionDataAge
        {
            get { return _correctionDataAge; }
            set { _correctionDataAge = value; }
        }
        /// <summary>
        /// Stays null until protobuf-net asks for it with createIfMissing set, which happens when
        /// it meets tags this class does not declare.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Delegates to the library helper, which creates the extension store in place through the
        /// ref argument only when createIfMissing is true.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Groups a request position with lists of casters, inactive mount point names and relay
    /// streams, plus an optional mount point name and an error.
    /// </summary>
    [ProtoContract(Name = @"ZaldaroMountPoints")]
    [Serializable]
    public class ZaldaroMountPoints : global::ProtoBuf.IExtensible
    {
        private ZaldaroPosition _requestPosition;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"requestPosition", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroPosition requestPosition
        {
            get { return _requestPosition; }
            set { _requestPosition = value; }
        }

        /// <summary>
        /// The list is read-only and created up front, so protobuf-net adds decoded items into it;
        /// deserializing into an instance that already holds 2 casters, from data carrying 3,
        /// leaves 5.
        /// </summary>
        private readonly List<ZaldaroNTRIPCaster> _casters = new List<ZaldaroNTRIPCaster>();
        [ProtoMember(2, Name = @"casters", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<ZaldaroNTRIPCaster> casters { get { return _casters; } }

        /// <summary>
        /// Repeated strings are each written under tag 3, one entry per name, in list order.
        /// </summary>
        private readonly List<String> _inactiveMountpoints = new List<String>();
        [ProtoMember(3, Name = @"inactiveMountpoints", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<String> inactiveMountpoints { get { return _inactiveMountpoints; } }

        /// <summary>
        /// Each stream is nested as its own message, so its required members are written for every
        /// entry.
        /// </summary>
        private readonly List<ZaldaroRelayStream> _dataStreams = new List<ZaldaroRelayStream>();
        [ProtoMember(4, Name = @"dataStreams", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<ZaldaroRelayStream> dataStreams { get { return _dataStreams; } }

        private string _activateMountPointName = "";
        [ProtoMember(5, IsRequired = false, Name = @"activateMountPointName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string activateMountPointName
        {
            get { return _activateMountPointName; }
            set { _activateMountPointName = value; }
        }
        /// <summary>
        /// Null means no error; a null value is not written, and a reader leaves the property null.
        /// </summary>
        private ZaldaroErrorDescribtion _error;
        [ProtoMember(6, IsRequired = false, Name = @"error", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Pairs a file name, always written, with an optional error that stays null when absent.
    /// </summary>
    [ProtoContract(Name = @"ZaldaroSupportInfo")]
    [Serializable]
    public class ZaldaroSupportInfo : global::ProtoBuf.IExtensible
    {
        private string _filename;
        [ProtoMember(1, IsRequired = true, Name = @"filename", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string filename
        {
            get { return _filename; }
            set { _filename = value; }
        }
        private ZaldaroErrorDescribtion _error;
        [DefaultValue(null)]
        [ProtoMember(2, IsRequired = false, Name = @"error", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Wire values are 0 and 1; CONNECTED is the default when the value is not set.
    /// </summary>
    [ProtoContract(Name = @"ZaldaroConnectionStatus")]
    public enum ZaldaroConnectionStatus
    {
        [ProtoEnum(Name = @"CONNECTED", Value = 0)]
        CONNECTED = 0,
        [ProtoEnum(Name = @"DISCONNECTED", Value = 1)]
        DISCONNECTED = 1
    }

    /// <summary>
    /// Uses the same numbers as ZaldaroConnectionStatus but is a separate type with differently
    /// cased names, so the two are not interchangeable in C# even though their wire integers match.
    /// </summary>
    [ProtoContract(Name = @"ZaldaroDeviceState")]
    public enum ZaldaroDeviceState
    {
        [ProtoEnum(Name = @"Connected", Value = 0)]
        Connected = 0,
        [ProtoEnum(Name = @"Disconnected", Value = 1)]
        Disconnected = 1
    }

    /// <summary>
    /// Full is 0, so it is what an unset value reads as.
    /// </summary>
    [ProtoContract(Name = @"ZaldaroServiceMode")]
    public enum ZaldaroServiceMode
    {
        [ProtoEnum(Name = @"Full", Value = 0)]
        Full = 0,
        [ProtoEnum(Name = @"RelayOnly", Value = 1)]
        RelayOnly = 1
    }

    /// <summary>
    /// Field is 0 and is the default; Enterprise is 2.
    /// </summary>
    [ProtoContract(Name = @"ZaldaroServiceType")]
    public enum ZaldaroServiceType
    {
        [ProtoEnum(Name = @"Field", Value = 0)]
        Field = 0,
        [ProtoEnum(Name = @"Office", Value = 1)]
        Office = 1,
        [ProtoEnum(Name = @"Enterprise", Value = 2)]
        Enterprise = 2
    }

    /// <summary>
    /// The ProtoEnum values match the C# values, so the integer written on the wire is the same
    /// number the code sees.
    /// </summary>
    [ProtoContract(Name = @"MountPointAuthenticationType")]
    public enum MountPointAuthenticationType
    {
        [ProtoEnum(Name = @"AuthN", Value = 0)]
        AuthN = 0,
        [ProtoEnum(Name = @"AuthB", Value = 1)]
        AuthB = 1,
        [ProtoEnum(Name = @"AuthD", Value = 2)]
        AuthD = 2
    }

    /// <summary>
    /// FeeN is 0, which ZaldaroRelayStream.fee relies on as its declared default.
    /// </summary>
    [ProtoContract(Name = @"MountPointFeeType")]
    public enum MountPointFeeType
    {
        [ProtoEnum(Name = @"FeeN", Value = 0)]
        FeeN = 0,
        [ProtoEnum(Name = @"FeeY", Value = 1)]
        FeeY = 1
    }
}
