/*
 * Defines the protobuf-net message contracts used by the RPC. A ProtoCommand envelope carries a
 * timestamp plus an optional request and an optional response, each a ZaldaroCommand whose
 * optional sub-messages hold the actual payload. Every class keeps its data in plain backing
 * fields and exposes it through attributed properties. Each class also keeps an extension object,
 * so fields it does not declare survive a read and a rewrite. ProtoMember numbers identify fields
 * on the wire, and the Name values never appear in the binary encoding. Optional members equal to
 * their DefaultValue, and null references, are left out when serialized, so initializers and
 * DefaultValue attributes have to agree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;
namespace zaldaro_enterprise
{
    /// <summary>
    /// Outer envelope: with time required and both commands optional, the smallest valid message is
    /// one tag byte and the time varint. Field 1 with wire type 0 gives the tag (1 &lt;&lt; 3) | 0
    /// = 0x08.
    /// </summary>
    [Serializable, ProtoContract(Name="ProtoCommand")]
    public class ProtoCommand : ProtoBuf.IExtensible
    {
        /// <summary>
        /// Required, so it is written on every serialization, even when it is 0. TwosComplement
        /// encodes it as a plain varint, so a negative time takes ten bytes.
        /// </summary>
        private long _time;
        [ProtoMember(1, IsRequired = true, Name=@"time", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public long time
        {
            get { return _time; }
            set { _time = value; }
        }
        /// <summary>
        /// Null means absent: a null request is skipped on write and stays null when field 2 is
        /// missing on read. Nested messages are length-delimited, so the tag is (2 &lt;&lt; 3) | 2
        /// = 0x12.
        /// </summary>
        private ZaldaroCommand _request = null;
        [ProtoMember(2, IsRequired = false, Name=@"request", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroCommand request
        {
            get { return _request; }
            set { _request = value; }
        }
        /// <summary>
        /// Handled like request, under field 3. Nothing in this class ties request and response
        /// together, so both, either or neither may be set.
        /// </summary>
        private ZaldaroCommand _response = null;
        [ProtoMember(3, IsRequired = false, Name=@"response", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroCommand response
        {
            get { return _response; }
            set { _response = value; }
        }
        /// <summary>
        /// Holds fields whose numbers this class does not declare, so a message from a peer with a
        /// wider layout can be read and written back without losing them.
        /// </summary>
        private IExtension extensionObject;
        /// <summary>
        /// Explicit interface implementation called by protobuf-net. Extensible.GetExtensionObject
        /// creates the store only when createIfMissing is true, so a message with no unknown fields
        /// can leave it null.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Each member is a separate optional sub-message under its own field number. Nothing here
    /// limits how many are set at once, so readers have to test each one for null. A new member
    /// needs an unused number, and reusing a number breaks peers built against the old layout.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroCommand")]
    public class ZaldaroCommand : ProtoBuf.IExtensible
    {
        /// <summary>
        /// Field numbers 1 to 15 fit in a one-byte tag; here (1 &lt;&lt; 3) | 2 = 0x0A.
        /// </summary>
        private ZaldaroLogin _login = null;
        [ProtoMember(1, IsRequired = false, Name=@"login", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroLogin login
        {
            get { return _login; }
            set { _login = value; }
        }
        private ZaldaroContact _contacts = null;
        [ProtoMember(2, IsRequired = false, Name=@"contacts", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroContact contacts
        {
            get { return _contacts; }
            set { _contacts = value; }
        }
        private ZaldaroProject _project = null;
        [ProtoMember(3, IsRequired = false, Name=@"project", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroProject project
        {
            get { return _project; }
            set { _project = value; }
        }
        private ZaldaroMessage _message = null;
        [ProtoMember(4, IsRequired = false, Name=@"message", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroMessage message
        {
            get { return _message; }
            set { _message = value; }
        }
        private ZaldaroLogout _logout = null;
        [ProtoMember(5, IsRequired = false, Name=@"logout", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroLogout logout
        {
            get { return _logout; }
            set { _logout = value; }
        }
        private ZaldaroInbox _inbox = null;
        [ProtoMember(6, IsRequired = false, Name=@"inbox", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroInbox inbox
        {
            get { return _inbox; }
            set { _inbox = value; }
        }
        private ZaldaroSendFiles _send_files = null;
        [ProtoMember(7, IsRequired = false, Name=@"send_files", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroSendFiles send_files
        {
            get { return _send_files; }
            set { _send_files = value; }
        }
        private ZaldaroInboxFiles _inbox_files = null;
        [ProtoMember(8, IsRequired = false, Name=@"inbox_files", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroInboxFiles inbox_files
        {
            get { return _inbox_files; }
            set { _inbox_files = value; }
        }
        /// <summary>
        /// Field 9 uses ZaldaroRecvFile, declared below, whose file_id is required whenever this
        /// member is present.
        /// </summary>
        private ZaldaroRecvFile _recv_file = null;
        [ProtoMember(9, IsRequired = false, Name=@"recv_file", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroRecvFile recv_file
        {
            get { return _recv_file; }
            set { _recv_file = value; }
        }
        /// <summary>
        /// The same ZaldaroProgress type serves fields 10 and 11. Only the field number tells which
        /// of the two a received progress report belongs to.
        /// </summary>
        private ZaldaroProgress _file_transfer_progress = null;
        [ProtoMember(10, IsRequired = false, Name=@"file_transfer_progress", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroProgress file_transfer_progress
        {
            get { return _file_transfer_progress; }
            set { _file_transfer_progress = value; }
        }
        private ZaldaroProgress _file_import_progress = null;
        [ProtoMember(11, IsRequired = false, Name=@"file_import_progress", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroProgress file_import_progress
        {
            get { return _file_import_progress; }
            set { _file_import_progress = value; }
        }
        private ZaldaroEnvironment _environment = null;
        [ProtoMember(12, IsRequired = false, Name=@"environment", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroEnvironment environment
        {
            get { return _environment; }
            set { _environment = value; }
        }
        private ZaldaroPosition _position = null;
        [ProtoMember(13, IsRequired = false, Name=@"position", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroPosition position
        {
            get { return _position; }
            set { _position = value; }
        }
        private ZaldaroRealTime _real_time = null;
        [ProtoMember(14, IsRequired = false, Name=@"real_time", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroRealTime real_time
        {
            get { return _real_time; }
            set { _real_time = value; }
        }
        private ZaldaroReadMessages _read_messages = null;
        [ProtoMember(15, IsRequired = false, Name=@"read_messages", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroReadMessages read_messages
        {
            get { return _read_messages; }
            set { _read_messages = value; }
        }
        /// <summary>
        /// From field 16 upward the tag needs two varint bytes. For 16, (16 &lt;&lt; 3) | 2 = 130,
        /// written as 0x82 0x01.
        /// </summary>
        private ZaldaroChat _chat = null;
        [ProtoMember(16, IsRequired = false, Name=@"chat", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroChat chat
        {
            get { return _chat; }
            set { _chat = value; }
        }
        /// <summary>
        /// Field 17 gives (17 &lt;&lt; 3) | 2 = 138, written as 0x8A 0x01.
        /// </summary>
        private ZaldaroMountPoints _mountpoints = null;
        [ProtoMember(17, IsRequired = false, Name=@"mountpoints", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroMountPoints mountpoints
        {
            get { return _mountpoints; }
            set { _mountpoints = value; }
        }
        private ZaldaroSupportInfo _support_info = null;
        [ProtoMember(18, IsRequired = false, Name=@"support_info", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroSupportInfo support_info
        {
            get { return _support_info; }
            set { _support_info = value; }
        }
        /// <summary>
        /// The extension store is kept per instance, so unknown fields stay attached to the nested
        /// command they arrived in rather than to the envelope.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Pairs a list of message ids with an optional error description.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroReadMessages")]
    public class ZaldaroReadMessages : ProtoBuf.IExtensible
    {
        /// <summary>
        /// The list is readonly and has only a getter, so protobuf-net adds read elements to the
        /// existing list instead of replacing it. Deserializing into an instance that already has
        /// ids therefore appends to them. The field is not packed, so each id is written with its
        /// own tag, and an empty list writes nothing.
        /// </summary>
        private readonly List<ulong> _ids = new List<ulong>();
        [ProtoMember(1, Name=@"ids", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public List<ulong> ids
        {
            get { return _ids; }
        }
    
        /// <summary>
        /// An optional error description; a null value is omitted from the output.
        /// </summary>
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(2, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    [Serializable, ProtoContract(Name="ZaldaroRealTime")]
    public class ZaldaroRealTime : ProtoBuf.IExtensible
    {
        /// <summary>
        /// Required, so false is still written, as tag 0x08 followed by 0x00, unlike an optional
        /// bool that matches its default.
        /// </summary>
        private bool _turned_on;
        [ProtoMember(1, IsRequired = true, Name=@"turned_on", DataFormat = ProtoBuf.DataFormat.Default)]
        public bool turned_on
        {
            get { return _turned_on; }
            set { _turned_on = value; }
        }
        /// <summary>
        /// The empty-string initializer matches DefaultValue(""). An empty package is therefore not
        /// written, and a missing field reads back as "" rather than null.
        /// </summary>
        private string _package = "";
        [DefaultValue("")]
        [ProtoMember(2, IsRequired = false, Name=@"package", DataFormat = ProtoBuf.DataFormat.Default)]
        public string package
        {
            get { return _package; }
            set { _package = value; }
        }
        /// <summary>
        /// uid follows the same empty-string rule as package, under field 3.
        /// </summary>
        private string _uid = "";
        [ProtoMember(3, IsRequired = false, Name=@"uid", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string uid
        {
            get { return _uid; }
            set { _uid = value; }
        }
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(4, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Every string member except id and name starts as "" and matches its DefaultValue, so empty
    /// values never reach the wire.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroDeviceInfo")]
    public class ZaldaroDeviceInfo : ProtoBuf.IExtensible
    {
        
        /// <summary>
        /// id and name are required and have no initializer, so on a freshly created instance they
        /// stay null until they are set.
        /// </summary>
        private string _id;		
		[ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = ProtoBuf.DataFormat.Default)]
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        
        private string _name;		
		[ProtoMember(2, IsRequired = true, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        private string _SN = "";
		[ProtoMember(3, IsRequired=false, Name=@"SN", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string SN
        {
            get { return _SN; }
            set { _SN = value; }
        }
        private string _type = "";
		[DefaultValue("")]
        [ProtoMember(4, IsRequired=false, Name=@"type", DataFormat = ProtoBuf.DataFormat.Default)]
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// State is omitted on write whenever it equals ZaldaroDeviceState.Connected. On read, a
        /// missing field 5 leaves _state holding whatever it held before.
        /// </summary>
        private ZaldaroDeviceState _state;
		[DefaultValue(ZaldaroDeviceState.Connected)]
        [ProtoMember(5, IsRequired=false, Name=@"state", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public ZaldaroDeviceState state
        {
            get { return _state; }
            set { _state = value; }
        }
        private string _FW_version = "";
		[DefaultValue("")]
        [ProtoMember(6, IsRequired=false, Name=@"FW_version", DataFormat = ProtoBuf.DataFormat.Default)]
        public string FW_version
        {
            get { return _FW_version; }
            set { _FW_version = value; }
        }
        private string _HW_revision = "";
		[DefaultValue("")]
        [ProtoMember(7, IsRequired=false, Name=@"HW_revision", DataFormat = ProtoBuf.DataFormat.Default)]
        public string HW_revision
        {
            get { return _HW_revision; }
            set { _HW_revision = value; }
        }
        /// <summary>
        /// An optional long defaulting to 0, so a zero time is left out. This differs from the
        /// required time in ProtoCommand, which is always sent.
        /// </summary>
        private long _time = default(long);
		[DefaultValue(default(long))]
        [ProtoMember(8, IsRequired=false, Name=@"time", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public long time
        {
            get { return _time; }
            set { _time = value; }
        }
        /// <summary>
        /// Only true is ever written; a reader that sees no field 9 keeps the false initializer.
        /// </summary>
        private bool _integrated = false;
		[DefaultValue(false)]
        [ProtoMember(9, IsRequired=false, Name=@"integrated", DataFormat = ProtoBuf.DataFormat.Default)]
        public bool integrated
        {
            get { return _integrated; }
            set { _integrated = value; }
        }
        /// <summary>
        /// The extension store is created lazily and keeps any unknown fields of this device
        /// record.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Latitude and longitude are required and always sent. Height and timeUTC are optional, and a
    /// value of 0 is skipped, so a zero height reads back the same as a missing one.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroPosition")]
    public class ZaldaroPosition : ProtoBuf.IExtensible
    {
        private double _latitude;
        [ProtoMember(1, IsRequired = true, Name=@"latitude", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public double latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }
        private double _longitude;
        [ProtoMember(2, IsRequired = true, Name=@"longitude", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public double longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }
        private double _height = default(double);
        [DefaultValue(default(double))]
        [ProtoMember(3, IsRequired = false, Name=@"height", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public double height
        {
            get { return _height; }
            set { _height = value; }
        }
        private long _timeUTC = default(long);
        [ProtoMember(4, IsRequired = false, Name=@"timeUTC", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(long))]
        public long timeUTC
        {
            get { return _timeUTC; }
            set { _timeUTC = value; }
        }
        /// <summary>
        /// The error sits beside the position data, so a reply can carry coordinates, an error, or
        /// both.
        /// </summary>
        private ZaldaroErrorDescribtion _error = null;
        [DefaultValue(null)]
        [ProtoMember(5, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Only name is required; sn and version fall back to "" and are skipped when empty.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroApplicationInfo")]
    public class ZaldaroApplicationInfo : ProtoBuf.IExtensible
    {

        private string _name;		
		[ProtoMember(1, IsRequired = true, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        private string _sn = "";		
		[DefaultValue("")]
        [ProtoMember(2, IsRequired = false, Name=@"sn", DataFormat = ProtoBuf.DataFormat.Default)]
        public string sn
        {
            get { return _sn; }
            set { _sn = value; }
        }
        
        private string _version = "";		
		[ProtoMember(3, IsRequired = false, Name=@"version", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string version
        {
            get { return _version; }
            set { _version = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Groups the application record, the host machine and a list of devices, each optional or
    /// possibly empty, with an optional error.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroEnvironment")]
    public class ZaldaroEnvironment : ProtoBuf.IExtensible
    {
        
        /// <summary>
        /// Application and machine are separate optional references; when absent on read, each
        /// stays null.
        /// </summary>
        private ZaldaroApplicationInfo _application = null;		
		[ProtoMember(1, IsRequired = false, Name=@"application", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroApplicationInfo application
        {
            get { return _application; }
            set { _application = value; }
        }
        
        private ZaldaroDeviceInfo _machine = null;		
		[DefaultValue(null)]
        [ProtoMember(2, IsRequired = false, Name=@"machine", DataFormat = ProtoBuf.DataFormat.Default)]
        public ZaldaroDeviceInfo machine
        {
            get { return _machine; }
            set { _machine = value; }
        }
        /// <summary>
        /// A repeated field: each ZaldaroDeviceInfo is written as its own length-delimited entry
        /// under field 3, and reading appends to this readonly list, which is never null.
        /// </summary>
        private readonly List<ZaldaroDeviceInfo> _devices = new List<ZaldaroDeviceInfo>();
        [ProtoMember(3, Name=@"devices", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<ZaldaroDeviceInfo> devices
        {
            get { return _devices; }
        }
    
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(4, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Value and total are both required ints, so they are written even when zero. File and path
    /// default to "", and error defaults to null.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroProgress")]
    public class ZaldaroProgress : ProtoBuf.IExtensible
    {
        private int _value;
        [ProtoMember(1, IsRequired = true, Name=@"value", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public int value
        {
            get { return _value; }
            set { _value = value; }
        }
        private int _total;
        [ProtoMember(2, IsRequired = true, Name=@"total", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public int total
        {
            get { return _total; }
            set { _total = value; }
        }
        private string _file = "";
        [DefaultValue("")]
        [ProtoMember(3, IsRequired = false, Name=@"file", DataFormat = ProtoBuf.DataFormat.Default)]
        public string file
        {
            get { return _file; }
            set { _file = value; }
        }
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(4, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        /// <summary>
        /// Path is field 5 although it is declared after error, which is field 4. Order on the wire
        /// follows the field numbers, not the order of declaration.
        /// </summary>
        private string _path = "";
        [ProtoMember(5, IsRequired = false, Name=@"path", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Describes one file by a required unsigned id plus optional text fields. Here time is a
    /// string, not the long used by the other messages.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroFileInfo")]
    public class ZaldaroFileInfo : ProtoBuf.IExtensible
    {
        /// <summary>
        /// A ulong with TwosComplement is written as an unsigned varint, so ids above 2^63 still
        /// round-trip, taking up to ten bytes.
        /// </summary>
        private ulong _id;
        [ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public ulong id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _descr = "";
        [DefaultValue("")]
        [ProtoMember(2, IsRequired = false, Name=@"descr", DataFormat = ProtoBuf.DataFormat.Default)]
        public string descr
        {
            get { return _descr; }
            set { _descr = value; }
        }
        private string _ext = "";
        [ProtoMember(3, IsRequired = false, Name=@"ext", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string ext
        {
            get { return _ext; }
            set { _ext = value; }
        }
        
        private string _name = "";		
		[DefaultValue("")]
        [ProtoMember(4, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _type = "";
		[ProtoMember(5, IsRequired=false, Name=@"type", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// Time is field 6 and a string; an empty string is the default and is omitted.
        /// </summary>
        private string _time = "";
		[ProtoMember(6, IsRequired = false, Name=@"time", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string time
        {
            get { return _time; }
            set { _time = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Inbox_id is optional with 0 as its default. An inbox id of 0 is therefore omitted, and a
    /// reader cannot tell it from a missing one.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroInboxFiles")]
    public class ZaldaroInboxFiles : ProtoBuf.IExtensible
    {
        private ulong _inbox_id = default(ulong);
        [DefaultValue(default(ulong))]
        [ProtoMember(1, IsRequired = false, Name=@"inbox_id", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public ulong inbox_id
        {
            get { return _inbox_id; }
            set { _inbox_id = value; }
        }
        /// <summary>
        /// A readonly list filled by protobuf-net on read. An inbox with no files writes no field 2
        /// at all, and readers see an empty list, never null.
        /// </summary>
        private readonly List<ZaldaroFileInfo> _files = new List<ZaldaroFileInfo>();
    
        [ProtoMember(2, Name=@"files", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<ZaldaroFileInfo> files
        {
            get { return _files; }
        }
        
        /// <summary>
        /// Set instead of, or alongside, the file list; null means no error was reported.
        /// </summary>
        private ZaldaroErrorDescribtion _error = null;		
		[DefaultValue(null)]
        [ProtoMember(3, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Names one file by id, with an optional path and an optional error.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroRecvFile")]
    public class ZaldaroRecvFile : ProtoBuf.IExtensible
    {
        /// <summary>
        /// The only required field here, so it is the one member always written; path and error
        /// appear only when non-empty or non-null.
        /// </summary>
        private ulong _file_id;
        [ProtoMember(1, IsRequired = true, Name=@"file_id", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public ulong file_id
        {
            get { return _file_id; }
            set { _file_id = value; }
        }
        /// <summary>
        /// Defaults to "" and is skipped when empty, so a reader cannot tell an empty path from a
        /// missing one.
        /// </summary>
        private string _path = "";
        [DefaultValue("")]
        [ProtoMember(2, IsRequired = false, Name=@"path", DataFormat = ProtoBuf.DataFormat.Default)]
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(3, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroErrorDescribtion error
        {
            get { return _error; }
            set { _error = value; }
        }
        /// <summary>
        /// As in the other classes, the extension store is created on demand and keeps the unknown
        /// fields of this message.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
}
