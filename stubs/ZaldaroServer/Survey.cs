// Stands in for the Zaldaro server: its answers to the survey requests of 010 (projects,
// localization devices, real-time sessions, NTRIP relay casters).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.Access;
using Zaldaro.SurveyServices.BinaryProtocol;
using Zaldaro.SurveyServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace ZaldaroServer
{
    class SurveyProject
    {
        public ulong Id, InboxId;
        public string Name;
        public Company Company;
        public readonly List<User> Members = new List<User>();

        public ProjectInfo Info { get { return new ProjectInfo { Name = Name, ProjectID = Id, ProjectInboxID = InboxId }; } }
    }

    /// <summary>A session asking a device's session for real-time data.</summary>
    class RtLink
    {
        public Session Asker;
        public string DeviceGuid;
        public RealTimeSession.SessionStatus Status;   // Starting, Started, Closing
    }

    /// <summary>A relay server session: the caster handed out, one mountpoint, one data stream.</summary>
    class Caster
    {
        public string Identifier;
        public MountPoint Mountpoint;
        public RelayDataStream Stream;
        public bool Active;
        public DateTime ActivatedUtc;

        /// <summary>What the clients get: host/port from the settings, the stream's correction data age (-1 until active).</summary>
        public RelayCaster ToRelayCaster(Settings settings)
        {
            RelayDataStream stream = Copy(Stream);
            stream.CorrectionDataAge = Active ? (long)(DateTime.UtcNow - ActivatedUtc).TotalSeconds : -1;
            return new RelayCaster
            {
                Identifier = Identifier, Host = settings.CasterHost, Port = settings.CasterPort, FallbackHost = "", FallbackPort = 0,
                Mountpoints = new[] { new MountPoint { Identifier = Mountpoint.Identifier, Name = Mountpoint.Name, Format = Mountpoint.Format,
                    Nmea = Mountpoint.Nmea, User = Mountpoint.User, Password = Mountpoint.Password } },
                DataStreams = new[] { stream },
            };
        }

        public static RelayDataStream Copy(RelayDataStream stream)
        {
            var buffer = new MemoryStream();
            ZaldaroMessageEncoderEx.EncodeRelayDataStream(buffer, stream);
            buffer.Position = 0;
            return ZaldaroMessageDecoderEx.DecodeRelayDataStream(buffer);
        }
    }

    partial class State
    {
        readonly List<SurveyProject> _Projects = new List<SurveyProject>();
        readonly List<Caster> _Casters = new List<Caster>();

        ZaldaroMessage DispatchSurvey(Session s, InSessionRequest r)
        {
            ushort id = r.MsgID;
            switch (r)
            {
                case GetProjectsRequest _:
                    var projects = new GetProjectsResponse(id);
                    foreach (SurveyProject p in _Projects.Where(p => p.Company == s.Company))
                        projects.AddProject(p.Info);
                    return projects;
                case CreateProjectRequest q: return new CreateProjectResponse(id, CreateProject(s, q.ProjectName).Info);
                case OpenProjectRequest q:
                    SurveyProject opened = _Projects.FirstOrDefault(p => p.Company == s.Company && p.Id == q.ProjectID);
                    if (opened != null)
                    {
                        s.Project = opened;
                        if (!opened.Members.Contains(s.User)) opened.Members.Add(s.User);
                    }
                    return new OpenProjectResponse(id, opened == null ? null : opened.Info);
                case GetProjectUsersRequest q:
                    SurveyProject project = _Projects.FirstOrDefault(p => p.Company == s.Company && p.Id == q.ProjectID)
                        ?? throw Error(1006, "Unknown project " + q.ProjectID);
                    var users = new GetProjectUsersResponse(id);
                    foreach (User u in project.Members)
                        users.AddMember(new Zaldaro.SurveyServices.BinaryProtocol.MemberInfo { UserLogin = u.Login, InboxID = u.InboxId });
                    return users;
                case SetSessionInfoRequest q:
                    s.InfoDevice = q.DeviceInfo; s.Computer = q.ComputerInfo; s.Application = q.ApplicationInfo; s.OSVersion = q.OSVersionInfo;
                    return new EmptyResponse(id);
                case SetDeviceCurrentPosRequest q: s.Position = q.Position; s.PositionTime = q.AcquisitionDateTime; return new EmptyResponse(id);
                case AttachLocalizationDeviceRequest q: SetDevice(s, q.Device, q.Integrated); return new EmptyResponse(id);
                case DetachLocalizationDeviceRequest q:
                    if (s.Device == null || s.Device.DeviceID != q.Device.DeviceID)
                        throw Error(31002, "Device not attached: " + q.Device.DeviceID);
                    SetDevice(s, null, false);
                    return new EmptyResponse(id);
                case GetProjectConnectionsRequest _:
                    return new GetProjectConnectionsResponse(id, s.Project == null ? new ProjectConnectionInfo[0]
                        : SessionsOf(s.Company).Where(o => o.Project == s.Project).Select(ConnectionOf).ToArray());
                case StartRTSessionRequest q: AskRealTime(s, q.DeviceGUID, true); return new EmptyResponse(id);
                case StopRTSessionRequest q: AskRealTime(s, q.DeviceGUID, false); return new EmptyResponse(id);
                case AckRealTimeDataStartRequest _: AckRealTime(s, RealTimeSession.SessionStatus.Starting, RealTimeSession.SessionStatus.Started); return new EmptyResponse(id);
                case AckRealTimeDataStopRequest _: AckRealTime(s, RealTimeSession.SessionStatus.Closing, RealTimeSession.SessionStatus.Closed); return new EmptyResponse(id);
                case SendRealTimeData q:
                    List<RtLink> started = s.RtAskers.Where(l => l.Status != RealTimeSession.SessionStatus.Starting).ToList();
                    if (started.Count == 0) throw Error(31004, "No real-time session started on this device.");
                    foreach (RtLink l in started)
                        Push(l.Asker, new RealTimeDataNotificationMsg(l.DeviceGuid, q.RealTimeData));
                    return new EmptyResponse(id);
                case InitRelayServerSessionRequest q: return new InitRelayServerSessionResponse(id, NewCaster(s, q.Position, q.RelayDataStream).ToRelayCaster(_Settings));
                case ActivateRelayServerSessionRequest q: Activate(s, q.Mountpoint); return new ActivateRelayServerSessionResponse(id);
                case StartRelayServerSessionRequest q:
                    NewCaster(s, q.Position, q.RelayDataStream);
                    Activate(s, null);
                    return new StartRelayServerSessionResponse(id, s.Caster.ToRelayCaster(_Settings));
                case StopRelayServerSessionRequest _:
                    if (s.Caster == null) throw Error(30003, "No relay server session.");
                    RemoveCaster(s);
                    return new EmptyResponse(id);
                case StartRelayClientSessionRequest q:
                    s.RelayClient = true;
                    return new StartRelayClientSessionResponse(id, _Casters.Where(c => c.Active)
                        .OrderBy(c => Distance(q.Position, c.Stream.Position)).Select(c => c.ToRelayCaster(_Settings)).ToArray());
                case GetRelayStreamsRequest q:
                    // an ended caster has no streams: the RPC asks for them when it hears that one ended
                    Caster caster = _Casters.FirstOrDefault(c => c.Identifier == q.CasterIdentifier);
                    return new GetRelayStreamsResponse(id, caster == null ? new RelayDataStream[0] : caster.ToRelayCaster(_Settings).DataStreams);
                case StopRelayClientSessionRequest _: s.RelayClient = false; return new EmptyResponse(id);
                default: throw Error(1001, "Unsupported request " + r.GetType().Name);
            }
        }

        SurveyProject CreateProject(Session s, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw Error(1005, "Empty project name.");
            if (_Projects.Any(p => p.Company == s.Company && string.Equals(p.Name.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase)))
                throw Error(1005, "Project name already taken: " + name);
            var project = new SurveyProject { Id = NextId(), InboxId = NextId(), Name = name, Company = s.Company };
            project.Members.Add(s.User);
            _Projects.Add(project);
            foreach (Session other in SessionsOf(s.Company).Where(o => o != s))
                Push(other, new ProjectCreatedNotificationMsg(project.Info));
            return project;
        }

        #region Devices and real time

        ProjectConnectionInfo ConnectionOf(Session s)
        {
            return new ProjectConnectionInfo
            {
                UserSession = s.Info,
                ConnectedDevice = s.Device ?? new DeviceInfo(),
                ConnectedProject = s.Project == null ? null : s.Project.Info,
            };
        }

        void SetDevice(Session s, DeviceInfo device, bool integrated)
        {
            s.Device = device;
            s.Integrated = integrated;
            if (s.Project == null)
                return;
            var status = new DeviceStatusNotificationMsg(ConnectionOf(s));
            foreach (Session other in SessionsOf(s.Company).Where(o => o != s && o.Project == s.Project))
                Push(other, status);
        }

        /// <summary>Asks the session whose attached device is deviceGuid to start (or stop) sending real-time data.</summary>
        void AskRealTime(Session asker, string deviceGuid, bool start)
        {
            Session device = SessionsOf(asker.Company).FirstOrDefault(o => o.Device != null && o.Device.DeviceID == deviceGuid)
                ?? throw Error(31001, "No session has the device " + deviceGuid);
            RtLink link = device.RtAskers.FirstOrDefault(l => l.Asker == asker);
            if (start)
            {
                if (link == null)
                    device.RtAskers.Add(link = new RtLink { Asker = asker, DeviceGuid = deviceGuid });
                link.Status = RealTimeSession.SessionStatus.Starting;
                Push(device, new RealTimeStartRequestNotificationMsg(asker.Info));
            }
            else
            {
                if (link == null)
                    throw Error(31003, "No real-time session with the device " + deviceGuid);
                link.Status = RealTimeSession.SessionStatus.Closing;
                Push(device, new RealTimeStopRequestNotificationMsg());
            }
        }

        /// <summary>The device's session acknowledges the start (or stop) requests: the askers learn the new status.</summary>
        void AckRealTime(Session device, RealTimeSession.SessionStatus from, RealTimeSession.SessionStatus to)
        {
            List<RtLink> links = device.RtAskers.Where(l => l.Status == from).ToList();
            if (links.Count == 0)
                throw Error(31003, "No real-time request to acknowledge.");
            foreach (RtLink l in links)
            {
                l.Status = to;
                Push(l.Asker, new RealTimeStatusNotificationMsg(l.DeviceGuid, to));
            }
            device.RtAskers.RemoveAll(l => l.Status == RealTimeSession.SessionStatus.Closed);
        }

        #endregion

        #region Relay casters

        /// <summary>A pending caster for the session (replacing its previous one): one mountpoint named from the stream.</summary>
        Caster NewCaster(Session s, Wgs84Position position, RelayDataStream requested)
        {
            if (s.Caster != null)
                RemoveCaster(s);
            var c = new Caster { Identifier = string.Format("{0}-{1}", s.User.Login, NextId()), Stream = Caster.Copy(requested) };
            c.Stream.Position = new Wgs84Position(position.Latitude, position.Longitude);
            string name = !string.IsNullOrEmpty(c.Stream.Mountpoint) ? c.Stream.Mountpoint
                : !string.IsNullOrEmpty(c.Stream.Identifier) ? c.Stream.Identifier : c.Identifier;
            c.Stream.Mountpoint = name;
            if (string.IsNullOrEmpty(c.Stream.Identifier))
                c.Stream.Identifier = name;
            c.Mountpoint = new MountPoint
            {
                Identifier = c.Stream.Identifier, Name = name, Format = c.Stream.Format, Nmea = c.Stream.Nmea,
                User = s.User.Login, Password = c.Identifier,
            };
            _Casters.Add(c);
            s.Caster = c;
            return c;
        }

        void Activate(Session s, string mountpointName)
        {
            Caster c = s.Caster ?? throw Error(30003, "No relay server session initialised.");
            if (!string.IsNullOrEmpty(mountpointName))
                c.Mountpoint.Name = c.Stream.Mountpoint = mountpointName;
            c.Active = true;
            c.ActivatedUtc = DateTime.UtcNow;
            foreach (Session client in _Sessions.Values.Where(o => o.RelayClient && o != s))
                Push(client, new RelayServerSessionStartedNotificationMsg(c.ToRelayCaster(_Settings)));
        }

        void RemoveCaster(Session s)
        {
            Caster c = s.Caster;
            s.Caster = null;
            _Casters.Remove(c);
            if (c.Active)
                foreach (Session client in _Sessions.Values.Where(o => o.RelayClient && o != s))
                    Push(client, new RelayServerSessionEndedNotificationMsg(c.ToRelayCaster(_Settings)));
        }

        /// <summary>Great-circle distance in radians, enough to order casters.</summary>
        static double Distance(Wgs84Position a, Wgs84Position b)
        {
            Func<double, double> rad = d => d * Math.PI / 180;
            double h = Math.Pow(Math.Sin(rad(b.Latitude - a.Latitude) / 2), 2)
                + Math.Cos(rad(a.Latitude)) * Math.Cos(rad(b.Latitude)) * Math.Pow(Math.Sin(rad(b.Longitude - a.Longitude) / 2), 2);
            return 2 * Math.Asin(Math.Sqrt(Math.Min(1, h)));
        }

        #endregion
    }
}
