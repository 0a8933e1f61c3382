/*
 * Declares the protobuf-net message contracts for an RPC exchange: login and user details, contact
 * lists, projects and their members, chat messages and membership changes, logout, a nested inbox
 * tree, file-send requests, and caster and mount-point descriptions. Each class is a plain
 * property bag. protobuf-net writes each property under its ProtoMember tag, so the tag numbers,
 * not the C# names or the Name strings, fix the binary format shared with the other peer. Eight of
 * the messages carry an optional ZaldaroErrorDescribtion. Every class implements IExtensible, so
 * fields with tags it does not know are kept rather than dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;
namespace zaldaro_enterprise
{
    /// <summary>
    /// Shared error payload nested under an error member in other messages. errorType and
    /// error_code are required, so both are written even when they hold 0. message is left off when
    /// it is empty.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroErrorDescribtion")]
    public class ZaldaroErrorDescribtion : ProtoBuf.IExtensible
    {
        private ErrorType _errorType;
        /// <summary>
        /// Required, so tag 1 appears even for eSessionError, whose value is 0. TwosComplement
        /// sends the enum as a plain varint, so eRPCError travels as the single byte 12 after its
        /// key.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name=@"errorType", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public ErrorType errorType
        {
            get { return _errorType; }
            set { _errorType = value; }
        }
        private int _error_code;
        /// <summary>
        /// TwosComplement is ordinary varint encoding with no ZigZag step. A code of 300 takes two
        /// bytes, while a negative code such as -1 is sign-extended and takes ten.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name=@"error_code", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public int error_code
        {
            get { return _error_code; }
            set { _error_code = value; }
        }
        /// <summary>
        /// The field initializer and [DefaultValue] both hold "". protobuf-net skips writing the
        /// field while it equals the default, and a reader that finds no tag 3 keeps the
        /// initializer. An absent message therefore reads back as empty, never null.
        /// </summary>
        private string _message = "";
        [ProtoMember(3, IsRequired = false, Name=@"message", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string message
        {
            get { return _message; }
            set { _message = value; }
        }
        /// <summary>
        /// Each ProtoEnum Value matches the member's C# value, so the integer on the wire is that
        /// number. Renumbering or reordering members changes what the other peer decodes.
        /// </summary>
        [ProtoContract(Name="ErrorType")]
        public enum ErrorType
        {
            [ProtoEnum(Name=@"eSessionError", Value=0)]
            eSessionError = 0,
            [ProtoEnum(Name=@"eSessionTerminatedError", Value=1)]
            eSessionTerminatedError = 1,
            [ProtoEnum(Name=@"eServerInternalError", Value=2)]
            eServerInternalError = 2,
            [ProtoEnum(Name=@"eSaleForceOperationError", Value=3)]
            eSaleForceOperationError = 3,
            [ProtoEnum(Name=@"eSaleForceAccessError", Value=4)]
            eSaleForceAccessError = 4,
            [ProtoEnum(Name=@"eSaleForceError", Value=5)]
            eSaleForceError = 5,
            [ProtoEnum(Name=@"eParameterError", Value=6)]
            eParameterError = 6,
            [ProtoEnum(Name=@"eRoleError", Value=7)]
            eRoleError = 7,
            [ProtoEnum(Name=@"eServerError", Value=8)]
            eServerError = 8,
            [ProtoEnum(Name=@"eNotLoggedError", Value=9)]
            eNotLoggedError = 9,
            [ProtoEnum(Name=@"eInternetConnectionError", Value=10)]
            eInternetConnectionError = 10,
            [ProtoEnum(Name=@"eUndefinedError", Value=11)]
            eUndefinedError = 11,
            [ProtoEnum(Name=@"eRPCError", Value=12)]
            eRPCError = 12
        }
        /// <summary>
        /// Backing store for fields whose tags this contract does not declare.
        /// Extensible.GetExtensionObject creates it lazily when createIfMissing is true, and
        /// protobuf-net writes its contents back out on re-serialization. The same pair appears in
        /// every class below.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Login payload. Only username is required. service, mode and status start at Field, Full and
    /// DISCONNECTED, and user_info and error stay null unless set.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroLogin")]
    public class ZaldaroLogin : ProtoBuf.IExtensible
    {
        /// <summary>
        /// The only required member of this contract. It has no initializer, so it is null until
        /// assigned.
        /// </summary>
        private string _username;
        [ProtoMember(1, IsRequired = true, Name=@"username", DataFormat = ProtoBuf.DataFormat.Default)]
        public string username
        {
            get { return _username; }
            set { _username = value; }
        }
        private string _password = "";
        [ProtoMember(2, IsRequired = false, Name=@"password", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }
        /// <summary>
        /// The initializer and [DefaultValue] must name the same member. protobuf-net omits tag 3
        /// when the value equals the DefaultValue, and the reader relies on the initializer to
        /// restore it. If the two differed, a sent Field would read back as the other value.
        /// </summary>
        private ZaldaroServiceType _service = ZaldaroServiceType.Field;
        [ProtoMember(3, IsRequired = false, Name=@"service", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(ZaldaroServiceType.Field)]
        public ZaldaroServiceType service
        {
            get { return _service; }
            set { _service = value; }
        }
        private ZaldaroServiceMode _mode = ZaldaroServiceMode.Full;
        [ProtoMember(4, IsRequired = false, Name=@"mode", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(ZaldaroServiceMode.Full)]
        public ZaldaroServiceMode mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        /// <summary>
        /// The same default pattern: a sender that leaves status at DISCONNECTED writes nothing
        /// under tag 5.
        /// </summary>
        private ZaldaroConnectionStatus _status = ZaldaroConnectionStatus.DISCONNECTED;
        [ProtoMember(5, IsRequired = false, Name=@"status", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(ZaldaroConnectionStatus.DISCONNECTED)]
        public ZaldaroConnectionStatus status
        {
            get { return _status; }
            set { _status = value; }
        }
        /// <summary>
        /// Nested message under tag 6. When null nothing is written, and a reader that finds no tag
        /// 6 leaves it null.
        /// </summary>
        private ZaldaroUserInfo _user_info = null;
        [ProtoMember(6, IsRequired = false, Name=@"user_info", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroUserInfo user_info
        {
            get { return _user_info; }
            set { _user_info = value; }
        }
        /// <summary>
        /// Null means no error was reported. The nested ZaldaroErrorDescribtion is written only
        /// when one has been assigned.
        /// </summary>
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(7, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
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
    /// Describes one user. It appears as ZaldaroLogin.user_info and as each element of
    /// ZaldaroContact.users. Only username is required, and the remaining strings default to empty.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroUserInfo")]
    public class ZaldaroUserInfo : ProtoBuf.IExtensible
    {
        private string _username;
        [ProtoMember(1, IsRequired = true, Name=@"username", DataFormat = ProtoBuf.DataFormat.Default)]
        public string username
        {
            get { return _username; }
            set { _username = value; }
        }
        /// <summary>
        /// Starts at DISCONNECTED, which is also the DefaultValue, so that status is never written.
        /// </summary>
        private ZaldaroConnectionStatus _status = ZaldaroConnectionStatus.DISCONNECTED;
        [ProtoMember(2, IsRequired = false, Name=@"status", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(ZaldaroConnectionStatus.DISCONNECTED)]
        public ZaldaroConnectionStatus status
        {
            get { return _status; }
            set { _status = value; }
        }
        private string _name = "";
        [ProtoMember(3, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _surname = "";
        [ProtoMember(4, IsRequired = false, Name=@"surname", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string surname
        {
            get { return _surname; }
            set { _surname = value; }
        }
        /// <summary>
        /// role and company are free-form strings; nothing in this class checks their values.
        /// </summary>
        private string _role = "";
        [ProtoMember(5, IsRequired = false, Name=@"role", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string role
        {
            get { return _role; }
            set { _role = value; }
        }
        private string _company = "";
        [ProtoMember(6, IsRequired = false, Name=@"company", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string company
        {
            get { return _company; }
            set { _company = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// A list of users plus an optional error.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroContact")]
    public class ZaldaroContact : ProtoBuf.IExtensible
    {
        /// <summary>
        /// Readonly with a getter only, so protobuf-net adds decoded elements to this existing list
        /// rather than assigning a new one. The list is never null. Each element is written as its
        /// own tag-1 nested message, so an empty list writes nothing.
        /// </summary>
        private readonly List<ZaldaroUserInfo> _users = new List<ZaldaroUserInfo>();
        [ProtoMember(1, Name=@"users", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<ZaldaroUserInfo> users
        {
            get { return _users; }
        }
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
  
    /// <summary>
    /// Groups ZaldaroProjectInfo entries under an optional id and name. Each entry in projects
    /// requires its own id, name and inbox_id.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroProject")]
    public class ZaldaroProject : ProtoBuf.IExtensible
    {
        /// <summary>
        /// An id of 0 equals the default and is not written, so a reader cannot tell 0 apart from
        /// absent.
        /// </summary>
        private ulong _id = default(ulong);
        [ProtoMember(1, IsRequired = false, Name=@"id", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(ulong))]
        public ulong id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _name = "";
        [ProtoMember(2, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Readonly list filled in place on deserialization. Order follows the order of the tag-3
        /// entries on the wire.
        /// </summary>
        private readonly List<ZaldaroProjectInfo> _projects = new List<ZaldaroProjectInfo>();
        [ProtoMember(3, Name=@"projects", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<ZaldaroProjectInfo> projects
        {
            get { return _projects; }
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
    /// Every member is required, so each is written even when it is 0 or empty.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroProjectInfo")]
    public class ZaldaroProjectInfo : ProtoBuf.IExtensible
    {
        /// <summary>
        /// For a ulong, TwosComplement is the plain unsigned varint. 127 fits in one byte, 128
        /// needs two, and values near ulong.MaxValue take ten.
        /// </summary>
        private ulong _id;
        [ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public ulong id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Required with no initializer, so it is null until assigned.
        /// </summary>
        private string _name;
        [ProtoMember(2, IsRequired = true, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private ulong _inbox_id;
        [ProtoMember(3, IsRequired = true, Name=@"inbox_id", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public ulong inbox_id
        {
            get { return _inbox_id; }
            set { _inbox_id = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Names one project member by display name, login and inbox id. All three are required, and
    /// neither string has an initializer, so both start null.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroProjectMember")]
    public class ZaldaroProjectMember : ProtoBuf.IExtensible
    {
        private string _name;
        [ProtoMember(1, IsRequired = true, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _login;
        [ProtoMember(2, IsRequired = true, Name=@"login", DataFormat = ProtoBuf.DataFormat.Default)]
        public string login
        {
            get { return _login; }
            set { _login = value; }
        }
        private ulong _inbox_id;
        [ProtoMember(3, IsRequired = true, Name=@"inbox_id", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public ulong inbox_id
        {
            get { return _inbox_id; }
            set { _inbox_id = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// One chat message. chatID is required. datetime, messageID, message, from and error are
    /// optional and left off while they hold their defaults of 0, 0, "", "" and null.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroMessage")]
    public class ZaldaroMessage : ProtoBuf.IExtensible
    {
        /// <summary>
        /// A 32-bit unsigned id, the same type as ZaldaroChat.chatID, so it ranges over
        /// 0..4294967295. messageID below is 64-bit.
        /// </summary>
        private uint _chatID;
        [ProtoMember(1, IsRequired = true, Name=@"chatID", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public uint chatID
        {
            get { return _chatID; }
            set { _chatID = value; }
        }
        /// <summary>
        /// A value of 0 matches the default and is not written. Because it is sent as
        /// TwosComplement rather than ZigZag, any negative value costs ten bytes.
        /// </summary>
        private long _datetime = default(long);
        [ProtoMember(2, IsRequired = false, Name=@"datetime", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(long))]
        public long datetime
        {
            get { return _datetime; }
            set { _datetime = value; }
        }
        /// <summary>
        /// 0 is the default and is omitted, so a message without an assigned id is
        /// indistinguishable on the wire from one with id 0.
        /// </summary>
        private ulong _messageID = default(ulong);
        [ProtoMember(3, IsRequired = false, Name=@"messageID", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(ulong))]
        public ulong messageID
        {
            get { return _messageID; }
            set { _messageID = value; }
        }
        private string _message = "";
        [ProtoMember(4, IsRequired = false, Name=@"message", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string message
        {
            get { return _message; }
            set { _message = value; }
        }
        /// <summary>
        /// Free-form sender string, empty when absent.
        /// </summary>
        private string _from = "";
        [ProtoMember(5, IsRequired = false, Name=@"from", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string from
        {
            get { return _from; }
            set { _from = value; }
        }
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(6, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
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
    /// Reports membership changes of one chat. newRecipients and leftRecipients are independent
    /// name lists, and either may be empty.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroChat")]
    public class ZaldaroChat : ProtoBuf.IExtensible
    {
        private uint _chatID;
        [ProtoMember(1, IsRequired = true, Name=@"chatID", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public uint chatID
        {
            get { return _chatID; }
            set { _chatID = value; }
        }
        /// <summary>
        /// Each string goes out as its own tag-2 entry in list order. A reader appends them to this
        /// readonly list.
        /// </summary>
        private readonly List<string> _newRecipients = new List<string>();
        [ProtoMember(2, Name=@"newRecipients", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<string> newRecipients
        {
            get { return _newRecipients; }
        }
        /// <summary>
        /// Same handling as newRecipients under tag 3; one name may appear in both lists, since
        /// nothing here prevents it.
        /// </summary>
        private readonly List<string> _leftRecipients = new List<string>();
        [ProtoMember(3, Name=@"leftRecipients", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<string> leftRecipients
        {
            get { return _leftRecipients; }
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
    /// Holds only an optional error. A logout with no error and no kept extension fields serializes
    /// to zero bytes.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroLogout")]
    public class ZaldaroLogout : ProtoBuf.IExtensible
    {
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(1, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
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
    /// A tree node. subInboxes holds children of this same type, so one message can describe a
    /// whole hierarchy. This contract places no limit on nesting depth.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroInbox")]
    public class ZaldaroInbox : ProtoBuf.IExtensible
    {
        /// <summary>
        /// 0 is the default and is not written.
        /// </summary>
        private ulong _id = default(ulong);
        [ProtoMember(1, IsRequired = false, Name=@"id", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(ulong))]
        public ulong id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _name = "";
        [ProtoMember(2, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Free-form type label; it defaults to empty and no values are defined here.
        /// </summary>
        private string _inbox_type = "";
        [ProtoMember(3, IsRequired = false, Name=@"inbox_type", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string inbox_type
        {
            get { return _inbox_type; }
            set { _inbox_type = value; }
        }
        /// <summary>
        /// Each child is written as a nested tag-4 message containing its own subInboxes, so a
        /// reader rebuilds the tree by filling each node's readonly list.
        /// </summary>
        private readonly List<ZaldaroInbox> _subInboxes = new List<ZaldaroInbox>();
        [ProtoMember(4, Name=@"subInboxes", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<ZaldaroInbox> subInboxes
        {
            get { return _subInboxes; }
        }
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(5, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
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
    /// Carries a list of inbox ids and a list of files side by side, plus an optional error. Both
    /// lists are readonly and never null.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroSendFiles")]
    public class ZaldaroSendFiles : ProtoBuf.IExtensible
    {
        /// <summary>
        /// Repeated ulong without IsPacked, so each id is written with its own tag-1 key followed
        /// by its varint. Three ids cost three keys.
        /// </summary>
        private readonly List<ulong> _inboxes = new List<ulong>();
        [ProtoMember(1, Name=@"inboxes", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public List<ulong> inboxes
        {
            get { return _inboxes; }
        }
        /// <summary>
        /// Each FileToSend is a separate nested tag-2 message.
        /// </summary>
        private readonly List<FileToSend> _files = new List<FileToSend>();
        [ProtoMember(2, Name=@"files", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<FileToSend> files
        {
            get { return _files; }
        }
        private ZaldaroErrorDescribtion _error = null;
        [ProtoMember(3, IsRequired = false, Name=@"error", DataFormat = ProtoBuf.DataFormat.Default)]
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
    /// Names one file with a flag for removing it after success. filename is required and has no
    /// initializer, so it starts null.
    /// </summary>
    [Serializable, ProtoContract(Name="FileToSend")]
    public class FileToSend : ProtoBuf.IExtensible
    {
        private string _filename;
        [ProtoMember(1, IsRequired = true, Name=@"filename", DataFormat = ProtoBuf.DataFormat.Default)]
        public string filename
        {
            get { return _filename; }
            set { _filename = value; }
        }
        /// <summary>
        /// With DataFormat.Default a bool is a varint of 0 or 1. false matches the default and is
        /// left off, so only true appears on the wire.
        /// </summary>
        private bool _remove_after_success = false;
        [ProtoMember(2, IsRequired = false, Name=@"remove_after_success", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(false)]
        public bool remove_after_success
        {
            get { return _remove_after_success; }
            set { _remove_after_success = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Describes a caster endpoint. identifier, host and port are required. fallbackHost and
    /// fallbackPort are optional and read back as "" and 0 when absent. The readonly mountpoints
    /// list holds the entries served there.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroNTRIPCaster")]
    public class ZaldaroNTRIPCaster : ProtoBuf.IExtensible
    {
        private string _identifier;
        [ProtoMember(1, IsRequired = true, Name=@"identifier", DataFormat = ProtoBuf.DataFormat.Default)]
        public string identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }
        private string _host;
        [ProtoMember(2, IsRequired = true, Name=@"host", DataFormat = ProtoBuf.DataFormat.Default)]
        public string host
        {
            get { return _host; }
            set { _host = value; }
        }
        /// <summary>
        /// A required uint varint. A port such as 8080 takes two bytes, and 0 is still written
        /// because the member is required.
        /// </summary>
        private uint _port;
        [ProtoMember(3, IsRequired = true, Name=@"port", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        public uint port
        {
            get { return _port; }
            set { _port = value; }
        }
        private string _fallbackHost = "";
        [ProtoMember(4, IsRequired = false, Name=@"fallbackHost", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string fallbackHost
        {
            get { return _fallbackHost; }
            set { _fallbackHost = value; }
        }
        /// <summary>
        /// Left off when 0, so an empty fallbackHost with port 0 is what a reader sees when no
        /// fallback was sent.
        /// </summary>
        private uint _fallbackPort = default(uint);
        [ProtoMember(5, IsRequired = false, Name=@"fallbackPort", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint fallbackPort
        {
            get { return _fallbackPort; }
            set { _fallbackPort = value; }
        }
        private readonly List<ZaldaroMountPoint> _mountpoints = new List<ZaldaroMountPoint>();
        [ProtoMember(6, Name=@"mountpoints", DataFormat = ProtoBuf.DataFormat.Default)]
        public List<ZaldaroMountPoint> mountpoints
        {
            get { return _mountpoints; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// Describes one mount point. id and name are required strings that start null. The ten members
    /// from tag 3 to tag 12 are optional and default to "", 0 or null.
    /// </summary>
    [Serializable, ProtoContract(Name="ZaldaroMountPoint")]
    public class ZaldaroMountPoint : ProtoBuf.IExtensible
    {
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
        private string _format = "";
        [ProtoMember(3, IsRequired = false, Name=@"format", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string format
        {
            get { return _format; }
            set { _format = value; }
        }
        /// <summary>
        /// Nmea and carrier are bare numbers whose meaning this contract does not fix. 0 is their
        /// default and is not written.
        /// </summary>
        private uint _Nmea = default(uint);
        [ProtoMember(4, IsRequired = false, Name=@"Nmea", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint Nmea
        {
            get { return _Nmea; }
            set { _Nmea = value; }
        }
        private string _user = "";
        [ProtoMember(5, IsRequired = false, Name=@"user", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string user
        {
            get { return _user; }
            set { _user = value; }
        }
        private string _password = "";
        [ProtoMember(6, IsRequired = false, Name=@"password", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }
        private uint _carrier = default(uint);
        [ProtoMember(7, IsRequired = false, Name=@"carrier", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint carrier
        {
            get { return _carrier; }
            set { _carrier = value; }
        }
        private string _formatDetails = "";
        [ProtoMember(8, IsRequired = false, Name=@"formatDetails", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string formatDetails
        {
            get { return _formatDetails; }
            set { _formatDetails = value; }
        }
        private string _navSystem = "";
        [ProtoMember(9, IsRequired = false, Name=@"navSystem", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string navSystem
        {
            get { return _navSystem; }
            set { _navSystem = value; }
        }
        private string _country = "";
        [ProtoMember(10, IsRequired = false, Name=@"country", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string country
        {
            get { return _country; }
            set { _country = value; }
        }
        /// <summary>
        /// A signed 64-bit varint without ZigZag. 0 is omitted, and a negative value takes ten
        /// bytes.
        /// </summary>
        private long _correctionDataAge = default(long);
        [ProtoMember(11, IsRequired = false, Name=@"correctionDataAge", DataFormat = ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(long))]
        public long correctionDataAge
        {
            get { return _correctionDataAge; }
            set { _correctionDataAge = value; }
        }
        /// <summary>
        /// Nested ZaldaroPosition under tag 12. It stays null when absent.
        /// </summary>
        private ZaldaroPosition _position = null;
        [ProtoMember(12, IsRequired = false, Name=@"position", DataFormat = ProtoBuf.DataFormat.Default)]
        [DefaultValue(null)]
        public ZaldaroPosition position
        {
            get { return _position; }
            set { _position = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
          { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
}
