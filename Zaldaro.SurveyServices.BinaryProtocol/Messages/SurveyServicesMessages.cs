/*
 * Defines the survey service's binary wire messages: in-session requests, responses and
 * notifications. Each one writes its own fields to a Stream in Encode and reads them back in the
 * same order in Decode. Overrides that call base.Encode or base.Decode always call it first, so
 * inherited fields such as the session or reference ID come ahead of the subclass fields. Chained
 * types like RTSessionRequest, DetachLocalizationDeviceRequest and RealTimePushNotificationMsg
 * stack their fields the same way. Each concrete class names itself through MessageType, a
 * SurveyServiceMessageFactory.MessageType value cast to Int16. Lists go out as a 16-bit count
 * followed by the items, while flags, enum values and status codes are written as single raw
 * bytes.
 */
using System;
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    ////////////////////////////////////////////////////////////////////////
    public class StopRelayServerSessionRequest : InSessionRequest
    {
        #region Contructors
        protected StopRelayServerSessionRequest()
        {
        }

        internal StopRelayServerSessionRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public StopRelayServerSessionRequest(UInt64 SessionID)
            : base(SessionID)
        {
        }
        #endregion

        #region Base Class Overrides
        /// <summary>
        /// Decode and Encode only delegate to the base, so this request's payload is exactly the
        /// InSessionRequest fields. The message is told apart from other session-only requests
        /// solely by its MessageType.
        /// </summary>
        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
        }

        #region Properties
        public override Int16 MessageType
        {
            // The enum member is cast to Int16. This number is the only thing on the wire that
            // separates this request from other InSessionRequest types that carry the same bare
            // payload.
            get { return (Int16) SurveyServiceMessageFactory.MessageType.StopRelayServerSession; }
        }
        #endregion



        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class GetProjectsResponse : ZaldaroResponse
    {
        /// <summary>
        /// The list is created by its field initializer, which C# runs before any base constructor
        /// body. So it already exists whenever Decode runs, including during construction from a
        /// stream.
        /// </summary>
        private System.Collections.Generic.List<ProjectInfo> _Projects = new System.Collections.Generic.List<ProjectInfo>();

        #region Contructors
        protected GetProjectsResponse()
        {
        }

        internal GetProjectsResponse(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// Starts with an empty project list. Projects are added afterwards through AddProject, and
        /// Encode writes whatever has been added by then.
        /// </summary>
        public GetProjectsResponse(UInt16 ReferenceMsgID)
            : base(ReferenceMsgID)
        {
        }

        #endregion


        /// <summary>
        /// Appends in call order, and Encode writes projects in this same order, so the receiver's
        /// Projects array keeps it. No check is made for duplicates or null entries.
        /// </summary>
        public void AddProject(ProjectInfo PI)
        {
            _Projects.Add(PI);
        }

        #region Base Class Overrides
        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // Reads the 16-bit count that Encode wrote, then decodes that many ProjectInfo records
            // back to back. A count of 0 leaves the list empty. Items are appended after anything
            // the list already holds.
            UInt16 Count = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            for (int i = 0; i < Count; ++i)
            {
                ProjectInfo pInfo = new ProjectInfo();
                pInfo.Decode(ByteStream);
                _Projects.Add(pInfo);
            }
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // The count is narrowed to UInt16 to match the ReadUShort in Decode. It must come
            // before the items so the reader knows how many ProjectInfo records follow.
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_Projects.Count);
            foreach (ProjectInfo pInfo in _Projects)
            {
                pInfo.Encode(ByteStream);
            }
        }

        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.GetProjectsResponse; }
        }

        /// <summary>
        /// Builds a new array from the list on each call, so callers cannot add or remove projects
        /// through it. The ProjectInfo objects inside are the same instances the list holds.
        /// </summary>
        public ProjectInfo [] Projects
        {
            get { return _Projects.ToArray(); }
        }
        #endregion
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class SetSessionInfoRequest : InSessionRequest
    {
        /// <summary>
        /// All four parts start null and are filled either by a constructor or by Decode. Encode
        /// reads the device, computer and application properties directly, so those three must be
        /// non-null before encoding.
        /// </summary>
        private Zaldaro.SurveyServicesModel.DeviceInfo _deviceInfo = null;
        private Zaldaro.SurveyServicesModel.ComputerInfo _computerInfo = null;
        private Zaldaro.SurveyServicesModel.ApplicationInfo _applicationInfo = null;
        private Zaldaro.SurveyServicesModel.OSVersionInfo _osVersionInfo = null;
        

        #region Properties

        public Zaldaro.SurveyServicesModel.DeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
        }

        public Zaldaro.SurveyServicesModel.ComputerInfo ComputerInfo
        {
            get { return _computerInfo; }
        }

        public Zaldaro.SurveyServicesModel.ApplicationInfo ApplicationInfo
        {
            get { return _applicationInfo; }
        }

        public Zaldaro.SurveyServicesModel.OSVersionInfo OSVersionInfo
        {
            get { return _osVersionInfo; }
        }

        #endregion

        #region Constructors
        protected SetSessionInfoRequest()
        {
        }

        internal SetSessionInfoRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// Stores a default-constructed OSVersionInfo, so Encode still writes the OS block. Its
        /// numbers and string are whatever that OSVersionInfo constructor leaves in them.
        /// </summary>
        public SetSessionInfoRequest(UInt64 SessionID,
                                     Zaldaro.SurveyServicesModel.DeviceInfo deviceInfo,
                                     Zaldaro.SurveyServicesModel.ComputerInfo computerInfo,
                                     Zaldaro.SurveyServicesModel.ApplicationInfo applicationInfo)
            : base(SessionID)
        {
            _deviceInfo = deviceInfo;
            _computerInfo = computerInfo;
            _applicationInfo = applicationInfo;
            _osVersionInfo = new Zaldaro.SurveyServicesModel.OSVersionInfo();
        }

        /// <summary>
        /// Stores osVersionInfo as given. Passing null makes Encode leave out the OS block
        /// entirely, and Decode then fills in the defaults when the stream ends right after the
        /// application info.
        /// </summary>
        public SetSessionInfoRequest(UInt64 SessionID,
                                     Zaldaro.SurveyServicesModel.DeviceInfo deviceInfo,
                                     Zaldaro.SurveyServicesModel.ComputerInfo computerInfo,
                                     Zaldaro.SurveyServicesModel.ApplicationInfo applicationInfo,
                                     Zaldaro.SurveyServicesModel.OSVersionInfo osVersionInfo)
            : base(SessionID)
        {
            _deviceInfo = deviceInfo;
            _computerInfo = computerInfo;
            _applicationInfo = applicationInfo;
            _osVersionInfo = osVersionInfo;
        }
        #endregion

        #region Base Class Overrides
        protected override void Encode(Stream ByteStream)
        {
            // Field order here is the wire layout: seven device strings, three computer strings,
            // two application strings, then the optional OS block. Decode reads in exactly this
            // order, so reordering either side breaks the other.
            base.Encode(ByteStream);
            // _deviceInfo
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.DeviceID);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.Name);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.SN);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.DeviceModel);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.DeviceType);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.FWVersion);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.HWRevision);
            // _computerInfo
            ZaldaroMessageEncoder.Write(ByteStream, _computerInfo.MachineID);
            ZaldaroMessageEncoder.Write(ByteStream, _computerInfo.Type);
            ZaldaroMessageEncoder.Write(ByteStream, _computerInfo.SN);
            // _applicationInfo
            ZaldaroMessageEncoder.Write(ByteStream, _applicationInfo.Name);
            ZaldaroMessageEncoder.Write(ByteStream, _applicationInfo.Software);
            // _osVersionInfo
            if (_osVersionInfo != null)
            {
                // Written only when an OSVersionInfo is present, and placed last so Decode can
                // detect its absence by reaching the end of the stream. Each number is narrowed to
                // 16 bits to match the ReadUShort calls in Decode, and szCSDVersion follows as a
                // string.
                ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_osVersionInfo.dwBuildNumber);
                ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_osVersionInfo.dwMajorVersion);
                ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_osVersionInfo.dwMinorVersion);
                ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_osVersionInfo.dwOSVersionInfoSize);
                ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_osVersionInfo.dwPlatformId);
                ZaldaroMessageEncoder.Write(ByteStream, _osVersionInfo.szCSDVersion);
            }
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // _deviceInfo
            _deviceInfo = new Zaldaro.SurveyServicesModel.DeviceInfo();
            // A fresh DeviceInfo replaces any earlier one. Its seven strings are read in the same
            // order Encode wrote them: DeviceID, Name, SN, DeviceModel, DeviceType, FWVersion,
            // HWRevision.
            _deviceInfo.DeviceID = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.Name = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.SN = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.DeviceModel = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.DeviceType = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.FWVersion = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.HWRevision = ZaldaroMessageDecoder.ReadString(ByteStream);

            // _computerInfo
            _computerInfo = new Zaldaro.SurveyServicesModel.ComputerInfo();
            // Computer info is three consecutive strings, MachineID, Type and SN, matching the
            // encoder's order.
            _computerInfo.MachineID = ZaldaroMessageDecoder.ReadString(ByteStream);
            _computerInfo.Type = ZaldaroMessageDecoder.ReadString(ByteStream);
            _computerInfo.SN = ZaldaroMessageDecoder.ReadString(ByteStream);

            // _applicationInfo
            _applicationInfo = new Zaldaro.SurveyServicesModel.ApplicationInfo();
            // Application info is two strings, Name then Software.
            _applicationInfo.Name = ZaldaroMessageDecoder.ReadString(ByteStream);
            _applicationInfo.Software = ZaldaroMessageDecoder.ReadString(ByteStream);

            // if OSVersionInfo is present deserialize it
            _osVersionInfo = new Zaldaro.SurveyServicesModel.OSVersionInfo();
            // Whether the OS block is present is inferred from bytes left in the stream. This
            // needs a stream that reports Length and whose data ends with this message, because
            // any trailing bytes would be read as OS fields.
            if (ByteStream.Position < ByteStream.Length)
            {
                _osVersionInfo.dwBuildNumber = ZaldaroMessageDecoder.ReadUShort(ByteStream);
                _osVersionInfo.dwMajorVersion = ZaldaroMessageDecoder.ReadUShort(ByteStream);
                _osVersionInfo.dwMinorVersion = ZaldaroMessageDecoder.ReadUShort(ByteStream);
                _osVersionInfo.dwOSVersionInfoSize = ZaldaroMessageDecoder.ReadUShort(ByteStream);
                _osVersionInfo.dwPlatformId = ZaldaroMessageDecoder.ReadUShort(ByteStream);
                _osVersionInfo.szCSDVersion = ZaldaroMessageDecoder.ReadString(ByteStream);
            }
            else
            {
                // With no OS block, the numbers default to 0 and szCSDVersion to the marker "NOT
                // SET". Because OSVersionInfo is created before this branch, it is never null
                // after Decode.
                _osVersionInfo.dwBuildNumber = 0;
                _osVersionInfo.dwMajorVersion = 0;
                _osVersionInfo.dwMinorVersion = 0;
                _osVersionInfo.dwOSVersionInfoSize = 0;
                _osVersionInfo.dwPlatformId = 0;
                _osVersionInfo.szCSDVersion = "NOT SET";
            }
        }

        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16)SurveyServiceMessageFactory.MessageType.SetSessionInfo; }
        }
        #endregion



        #endregion
    }
    ////////////////////////////////////////////////////////////////////////
    public abstract class RTSessionRequest : InSessionRequest
    {
        /// <summary>
        /// Set by the public constructor or by Decode, and written after the inherited session
        /// fields.
        /// </summary>
        private string _DeviceGUID;

        #region Properties
        public string DeviceGUID
        {
            get { return _DeviceGUID; }
        }
        #endregion

        #region Contructors
        protected RTSessionRequest()
        {
        }

        protected RTSessionRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// This constructor is public, but the type is abstract, so it can only run through
        /// subclass constructors such as those of StartRTSessionRequest and StopRTSessionRequest.
        /// </summary>
        public RTSessionRequest(UInt64 SessionID, string DeviceGUID)
            : base(SessionID)
        {
            _DeviceGUID = DeviceGUID;
        }
        #endregion

        #region Base Class Overrides
        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // Reads the device GUID string after the base fields, mirroring the order in Encode.
            _DeviceGUID = ZaldaroMessageDecoder.ReadString(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // The GUID is the last field of every real-time session request. Subclasses add no
            // payload after it.
            ZaldaroMessageEncoder.Write(ByteStream, _DeviceGUID);
        }
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class StartRTSessionRequest : RTSessionRequest
    {
        #region Contructors
        protected StartRTSessionRequest()
        {
        }

        protected StartRTSessionRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public StartRTSessionRequest(UInt64 SessionID, string DeviceGUID)
            : base(SessionID, DeviceGUID)
        {
        }
        #endregion



        #region Base Class Overrides
        #region Properties
        /// <summary>
        /// Start and stop real-time requests carry identical payloads (session fields plus
        /// DeviceGUID). They differ only in this MessageType value.
        /// </summary>
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.StartRealTimeSession; }
        }
        #endregion



        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class StopRTSessionRequest : RTSessionRequest
    {
        #region Contructors
        protected StopRTSessionRequest()
        {
        }

        protected StopRTSessionRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public StopRTSessionRequest(UInt64 SessionID, string DeviceGUID)
            : base(SessionID, DeviceGUID)
        {
        }
        #endregion



        #region Base Class Overrides
        #region Properties
        /// <summary>
        /// Same payload as StartRTSessionRequest; only this type value marks the request as a stop.
        /// </summary>
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.StopRealTimeSession; }
        }
        #endregion



        #endregion
    }
    ////////////////////////////////////////////////////////////////////////
    public class GetRelayStreamsResponse : ZaldaroResponse
    {
        /// <summary>
        /// Created by its field initializer before any base constructor runs, so Decode can append
        /// to it during construction from a stream.
        /// </summary>
        private System.Collections.Generic.List<Zaldaro.SurveyServicesModel.RelayDataStream> _RelayDataStreams = new System.Collections.Generic.List<Zaldaro.SurveyServicesModel.RelayDataStream>();

        #region Contructors
        protected GetRelayStreamsResponse()
        {
        }

        internal GetRelayStreamsResponse(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// Copies the given streams into the list in order. A null array makes List.AddRange throw
        /// ArgumentNullException.
        /// </summary>
        public GetRelayStreamsResponse(UInt16 ReferenceMsgID, Zaldaro.SurveyServicesModel.RelayDataStream[] relayDataStreams)
            : base(ReferenceMsgID)
        {
            _RelayDataStreams.AddRange(relayDataStreams);
        }
        #endregion

        #region Base Class Overrides
        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // Reads the 16-bit count, then decodes that many relay data streams. A count of 0
            // yields an empty list.
            UInt16 Count = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            for (int i = 0; i < Count; ++i)
            {
                // Each stream is rebuilt by ZaldaroMessageDecoderEx.DecodeRelayDataStream, which
                // must agree on layout with ZaldaroMessageEncoderEx.EncodeRelayDataStream used in
                // Encode.
                _RelayDataStreams.Add(ZaldaroMessageDecoderEx.DecodeRelayDataStream(ByteStream));
            }
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // The list count goes out as UInt16 ahead of the items, matching the ReadUShort in
            // Decode.
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_RelayDataStreams.Count);
            foreach (Zaldaro.SurveyServicesModel.RelayDataStream relDataStream in _RelayDataStreams)
            {
                ZaldaroMessageEncoderEx.EncodeRelayDataStream(ByteStream, relDataStream);
            }
        }

        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16)SurveyServiceMessageFactory.MessageType.GetRelayStreamsResponse; }
        }

        /// <summary>
        /// Returns a new array copy on each call. The RelayDataStream objects are the ones held in
        /// the list.
        /// </summary>
        public Zaldaro.SurveyServicesModel.RelayDataStream[] RelayDataStreams
        {
            get { return _RelayDataStreams.ToArray(); }
        }
        #endregion
        #endregion
    }
    ////////////////////////////////////////////////////////////////////////
    public class GetProjectConnectionsRequest : InSessionRequest
    {
        #region Contructors
        protected GetProjectConnectionsRequest()
        {
        }

        protected GetProjectConnectionsRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public GetProjectConnectionsRequest(UInt64 SessionID)
            : base(SessionID)
        {
        }
        #endregion


        #region Base Class Overrides
        #region Properties
        /// <summary>
        /// Carries no fields of its own. The request consists of its base session fields plus this
        /// type value.
        /// </summary>
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.GetProjectConnections; }
        }
        #endregion
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class AttachLocalizationDeviceRequest : DetachLocalizationDeviceRequest
    {
        /// <summary>
        /// Sent as one byte after all the fields of DetachLocalizationDeviceRequest.
        /// </summary>
        private bool _integrated;

        #region Properties
        public bool Integrated
        {
            get { return _integrated; }
        }

        /// <summary>
        /// Replaces the base's DetachLocalizationDevice value. An attach request differs from a
        /// detach request only by this type and the trailing integrated byte.
        /// </summary>
        public override Int16 MessageType
        {
            get { return (Int16)SurveyServiceMessageFactory.MessageType.AttachLocalizationDevice; }
        }
        #endregion

        #region Constructors
        protected AttachLocalizationDeviceRequest()
        {
        }

        protected AttachLocalizationDeviceRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// Hands the device to the detach base, which holds the DeviceInfo and encodes its seven
        /// strings.
        /// </summary>
        public AttachLocalizationDeviceRequest(UInt64 SessionID,
                                     Zaldaro.SurveyServicesModel.DeviceInfo deviceInfo,
                                     bool integrated)
            : base(SessionID, deviceInfo)
        {
            _integrated = integrated;
        }
        #endregion

        #region Base Class Overrides

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // Only a byte equal to 1 gives true. A 0, any other value, and the -1 that
            // Stream.ReadByte returns at end of stream all give false.
            _integrated = (ByteStream.ReadByte() == 1);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // Writes 1 for true and 0 for false, the values Decode's comparison expects. The flag
            // comes after the base device strings.
            ByteStream.WriteByte((Byte)(_integrated ? 1 : 0));
        }

        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class DetachLocalizationDeviceRequest : InSessionRequest
    {
        /// <summary>
        /// Exposed as Device and reused by AttachLocalizationDeviceRequest. It is null until set by
        /// the public constructor or by Decode.
        /// </summary>
        private Zaldaro.SurveyServicesModel.DeviceInfo _deviceInfo = null;

        #region Properties
        public Zaldaro.SurveyServicesModel.DeviceInfo Device
        {
            get { return _deviceInfo; }
        }

        #endregion

        #region Constructors
        protected DetachLocalizationDeviceRequest()
        {
        }

        protected DetachLocalizationDeviceRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public DetachLocalizationDeviceRequest(UInt64 SessionID,
                                     Zaldaro.SurveyServicesModel.DeviceInfo deviceInfo)
            : base(SessionID)
        {
            _deviceInfo = deviceInfo;
        }
        #endregion

        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16)SurveyServiceMessageFactory.MessageType.DetachLocalizationDevice; }
        }
        #endregion

        #region Base Class Overrides

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // _deviceInfo
            _deviceInfo = new Zaldaro.SurveyServicesModel.DeviceInfo();
            // The seven DeviceInfo strings use the same order as the device block in
            // SetSessionInfoRequest: DeviceID, Name, SN, DeviceModel, DeviceType, FWVersion,
            // HWRevision.
            _deviceInfo.DeviceID = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.Name = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.SN = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.DeviceModel = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.DeviceType = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.FWVersion = ZaldaroMessageDecoder.ReadString(ByteStream);
            _deviceInfo.HWRevision = ZaldaroMessageDecoder.ReadString(ByteStream);

        }

        protected override void Encode(Stream ByteStream)
        {
            // Base fields come first, then the device strings. The device must be non-null here,
            // since each of its properties is read directly.
            base.Encode(ByteStream);
            // _deviceInfo
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.DeviceID);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.Name);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.SN);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.DeviceModel);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.DeviceType);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.FWVersion);
            ZaldaroMessageEncoder.Write(ByteStream, _deviceInfo.HWRevision); 
        }

        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class CreateProjectRequest : InSessionRequest
    {
        private string _ProjectName;

        #region Contructors
        protected CreateProjectRequest()
        {
        }

        internal CreateProjectRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public CreateProjectRequest(UInt64 SessionID, string ProjectName)
            : base(SessionID)
        {
            // Stored as given. Encode passes it straight to the string encoder after the base
            // fields.
            _ProjectName = ProjectName;
        }
        #endregion


        #region Base Class Overrides
        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.CreateProject; }
        }

        public string ProjectName
        {
            get { return _ProjectName; }
        }
        #endregion



        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // The project name is read after the base fields, mirroring the order in Encode.
            _ProjectName = ZaldaroMessageDecoder.ReadString(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, _ProjectName);
        }
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public abstract class SurveyNotificationMsg : ZaldaroNotification
    {
        #region Contructors
        /// <summary>
        /// Shared base for survey notifications. It holds only constructors, adding a grouping
        /// level between ZaldaroNotification and the relay and real-time notification families.
        /// </summary>
        protected SurveyNotificationMsg()
        {
        }

        internal SurveyNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public abstract class RelayNotificationMsg : SurveyNotificationMsg
    {
        #region Contructors
        /// <summary>
        /// Groups the relay server session started and ended notifications, which carry the same
        /// RelayCaster payload.
        /// </summary>
        protected RelayNotificationMsg()
        {
        }

        internal RelayNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class RelayServerSessionEndedNotificationMsg : RelayNotificationMsg
    {
        /// <summary>
        /// Filled by the public constructor or by Decode, and the only field this message puts on
        /// the wire.
        /// </summary>
        private Zaldaro.SurveyServicesModel.RelayCaster _RelayCaster;

        #region Contructors
        protected RelayServerSessionEndedNotificationMsg()
        {
        }

        internal RelayServerSessionEndedNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// Uses the parameterless base constructor and stores the caster as given. Encode later
        /// hands it to the shared relay caster encoder.
        /// </summary>
        public RelayServerSessionEndedNotificationMsg(Zaldaro.SurveyServicesModel.RelayCaster relayCaster)
        {
            _RelayCaster = relayCaster;
        }
        #endregion

        #region Properties
        public Zaldaro.SurveyServicesModel.RelayCaster RelayCaster
        {
            get { return _RelayCaster; }
        }
        #endregion

        #region Base Class Overrides
        /// <summary>
        /// The body writes only the relay caster through ZaldaroMessageEncoderEx. It makes no call
        /// to base.Encode, so this override adds no inherited fields to the stream.
        /// </summary>
        protected override void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoderEx.EncodeRelayCaster(ByteStream, _RelayCaster);
        }

        protected override void Decode(Stream ByteStream)
        {
            // Replaces the caster with one built by ZaldaroMessageDecoderEx.DecodeRelayCaster,
            // which must mirror EncodeRelayCaster. Like Encode, it makes no base call.
            _RelayCaster = ZaldaroMessageDecoderEx.DecodeRelayCaster(ByteStream);
        }

        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.RelayServerSessionEndedNoti; }
        }
        #endregion
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class RelayServerSessionStartedNotificationMsg : RelayNotificationMsg
    {
        private Zaldaro.SurveyServicesModel.RelayCaster _RelayCaster;

        #region Contructors
        protected RelayServerSessionStartedNotificationMsg()
        {
        }

        internal RelayServerSessionStartedNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// Same payload and encoding as the ended notification. The two messages differ only in
        /// MessageType.
        /// </summary>
        public RelayServerSessionStartedNotificationMsg(Zaldaro.SurveyServicesModel.RelayCaster relayCaster)
        {
            _RelayCaster = relayCaster;
        }
        #endregion


        #region Properties
        public Zaldaro.SurveyServicesModel.RelayCaster RelayCaster
        {
            get { return _RelayCaster; }
        }
        #endregion

        #region Base Class Overrides
        protected override void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoderEx.EncodeRelayCaster(ByteStream, _RelayCaster);
        }

        protected override void Decode(Stream ByteStream)
        {
            _RelayCaster = ZaldaroMessageDecoderEx.DecodeRelayCaster(ByteStream);
        }

        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.RelayServerSessionStartedNoti; }
        }
        #endregion



        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public abstract class RealTimeNotificationMsg : SurveyNotificationMsg
    {
        #region Contructors
        /// <summary>
        /// Groups the real-time start, stop and push notifications under the survey notification
        /// base.
        /// </summary>
        protected RealTimeNotificationMsg()
        {
        }

        internal RealTimeNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class RealTimeStartRequestNotificationMsg : RealTimeNotificationMsg
    {
        /// <summary>
        /// Holds the user name and service type of the session that sent the start request.
        /// </summary>
        private Zaldaro.BasicServicesModel.SessionInfo _SenderSessionInfo;

        #region Contructors
        protected RealTimeStartRequestNotificationMsg()
        {
        }

        internal RealTimeStartRequestNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public RealTimeStartRequestNotificationMsg(Zaldaro.BasicServicesModel.SessionInfo SenderSessionInfo)
        {
            _SenderSessionInfo = SenderSessionInfo;
        }
        #endregion

        #region Base Class Overrides
        /// <summary>
        /// The sender is flattened to two fields: the user name as an encoded string, then the
        /// service type as one raw byte. No base fields are written.
        /// </summary>
        protected override void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoder.Write(ByteStream, _SenderSessionInfo.Username);
            // The ServiceType value is cast to a single byte, so only values within byte range fit
            // in this field.
            ByteStream.WriteByte((Byte)_SenderSessionInfo.ServiceType);
        }

        protected override void Decode(Stream ByteStream)
        {
            string user = ZaldaroMessageDecoder.ReadString(ByteStream);
            // Reads the byte back as a ServiceType and builds a new SessionInfo from it and the
            // user name, in the order Encode wrote them.
            Zaldaro.BasicServicesModel.ServiceType serviceType = (Zaldaro.BasicServicesModel.ServiceType) ByteStream.ReadByte();
            _SenderSessionInfo = new Zaldaro.BasicServicesModel.SessionInfo(user, serviceType);
        }

        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.RealTimeStartRequestNoti; }
        }
        #endregion



        #region Properties
        public Zaldaro.BasicServicesModel.SessionInfo SenderSessionInfo
        {
            get { return _SenderSessionInfo; }
        }
        #endregion

        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class RealTimeStopRequestNotificationMsg : RealTimeNotificationMsg
    {
        #region Contructors
        /// <summary>
        /// This parameterless constructor is public, unlike those of the sibling notifications. The
        /// message carries no fields to set.
        /// </summary>
        public RealTimeStopRequestNotificationMsg()
        {
        }

        internal RealTimeStopRequestNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }
        #endregion



        #region Base Class Overrides
        /// <summary>
        /// Empty: the stop request notification has no payload, so it is identified only by its
        /// MessageType.
        /// </summary>
        protected override void Encode(Stream ByteStream)
        {
        }

        /// <summary>
        /// Nothing is read, matching the empty Encode.
        /// </summary>
        protected override void Decode(Stream ByteStream)
        {
        }

        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.RealTimeStopRequestNoti; }
        }
        #endregion



        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public abstract class RealTimePushNotificationMsg : RealTimeNotificationMsg
    {
        /// <summary>
        /// Set by the public constructor or by Decode, and always the first field of every push
        /// notification's payload.
        /// </summary>
        private string _DeviceGUID;

        #region Properties
        public string DeviceGUID
        {
            get { return _DeviceGUID; }
        }
        #endregion

        #region Contructors
        protected RealTimePushNotificationMsg()
        {
        }

        internal RealTimePushNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public RealTimePushNotificationMsg(string DeviceGUID)
        {
            _DeviceGUID = DeviceGUID;
        }
        #endregion

        #region Base Class Overrides
        /// <summary>
        /// The GUID is written with no base fields ahead of it. RealTimeDataNotificationMsg and
        /// RealTimeStatusNotificationMsg call this before writing their own field, so each push
        /// payload starts with the GUID.
        /// </summary>
        protected override void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoder.Write(ByteStream, _DeviceGUID);
        }

        protected override void Decode(Stream ByteStream)
        {
            // Reads the GUID first. Subclasses call this before reading their own field, which
            // keeps the order aligned with Encode.
            _DeviceGUID = ZaldaroMessageDecoder.ReadString(ByteStream);
        }
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class RealTimeDataNotificationMsg : RealTimePushNotificationMsg
    {
        /// <summary>
        /// A single encoded string following the device GUID.
        /// </summary>
        private string _Data;

        #region Properties
        public string Data
        {
            get { return _Data; }
        }
        #endregion

        #region Contructors
        protected RealTimeDataNotificationMsg()
        {
        }

        internal RealTimeDataNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public RealTimeDataNotificationMsg(string DeviceGUID, string Data)
            : base(DeviceGUID)
        {
            _Data = Data;
        }
        #endregion



        #region Base Class Overrides
        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.RealTimeDataNoti; }
        }
        #endregion

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // The data string is written after the GUID that base.Encode has already put on the
            // stream.
            ZaldaroMessageEncoder.Write(ByteStream, _Data);
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // The GUID is read by the base first, then the data string.
            _Data = ZaldaroMessageDecoder.ReadString(ByteStream);
        }
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////
    public class RealTimeStatusNotificationMsg : RealTimePushNotificationMsg
    {
        /// <summary>
        /// Travels as one raw byte after the device GUID.
        /// </summary>
        private Zaldaro.SurveyServices.Access.RealTimeSession.SessionStatus _Status;

        #region Properties
        public Zaldaro.SurveyServices.Access.RealTimeSession.SessionStatus Status
        {
            get { return _Status; }
        }
        #endregion

        #region Contructors
        protected RealTimeStatusNotificationMsg()
        {
        }

        internal RealTimeStatusNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public RealTimeStatusNotificationMsg(string DeviceGUID, Zaldaro.SurveyServices.Access.RealTimeSession.SessionStatus Status)
            : base(DeviceGUID)
        {
            _Status = Status;
        }
        #endregion



        #region Base Class Overrides
        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.RealTimeStatusNoti; }
        }
        #endregion

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // The status is written as a single byte, so SessionStatus values must fit in 0-255.
            // Decode casts the byte straight back to the enum.
            ByteStream.WriteByte((byte) _Status);
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // Reads the status byte after the GUID that base.Decode consumed.
            _Status = (Zaldaro.SurveyServices.Access.RealTimeSession.SessionStatus) ByteStream.ReadByte();
        }
        #endregion
    }
    ////////////////////////////////////////////////////////////////////////
    public class DeviceStatusNotificationMsg : SurveyNotificationMsg
    {
        /// <summary>
        /// Set only by the public constructor or by Decode. The whole wire payload is this object's
        /// own encoding.
        /// </summary>
        private ProjectConnectionInfo _ProjectConnection;

        #region Contructors
        protected DeviceStatusNotificationMsg()
        {
        }

        protected DeviceStatusNotificationMsg(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// Uses the parameterless base constructor and keeps the given connection as the payload.
        /// </summary>
        public DeviceStatusNotificationMsg(ProjectConnectionInfo ProjectConnection)
        {
            _ProjectConnection = ProjectConnection;
        }
        #endregion



        #region Base Class Overrides
        #region Properties
        public override Int16 MessageType
        {
            get { return (Int16) SurveyServiceMessageFactory.MessageType.DeviceStatusNoti; }
        }

        public ProjectConnectionInfo ProjectConnection
        {
            get { return _ProjectConnection; }
        }
        #endregion

        protected override void Decode(Stream ByteStream)
        {
            // Builds a new ProjectConnectionInfo and lets it decode itself. Nothing from the base
            // notification is read first.
            _ProjectConnection = new ProjectConnectionInfo();
            _ProjectConnection.Decode(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            // The connection must be set before encoding, since Encode is called on it directly.
            // No base fields are written ahead of it.
            _ProjectConnection.Encode(ByteStream);
        }
        #endregion
    }
}
