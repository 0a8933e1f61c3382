/*
 * Client entry point for the survey services, extending the basic service with project, real-time,
 * device position and relay operations. The constructor loads a project proxy and a survey proxy
 * and subscribes to both. Incoming notifications are turned into model objects such as ProjectImpl
 * and ProjectMemberImpl and raised as this class's events. Each public operation follows one
 * pattern: read the session ID under the session lock, call the proxy, then restart the session
 * timer in a finally block whether the call succeeded or failed. Reading the session ID throws
 * NotLoggedException when no session is open.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Zaldaro.BasicServices.Access;
using Zaldaro.BasicServices.Proxy;
using Zaldaro.SurveyServicesModel;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.Proxy;
using System.IO;
using System.Reflection;

namespace Zaldaro.SurveyServices.Access
{
    public class ZaldaroSurveyService : ZaldaroBasicService
    {
        /// <summary>
        /// Raised from OnSurveyNotification when a RealTimeStartRequestNotification arrives,
        /// passing the sender's session info.
        /// </summary>
        public delegate void RealTimeStartRequestDelegate(SessionInfo SenderSessionInfo);
        public event RealTimeStartRequestDelegate OnRealTimeStartRequest;

        public delegate void RealTimeStopRequestDelegate();
        public event RealTimeStopRequestDelegate OnRealTimeStopRequest;

        /// <summary>
        /// Raised for each DeviceStatusNotification with a ProjectConnection whose project is null
        /// when the server reports no connected project.
        /// </summary>
        public delegate void DeviceStatusChangeDelegate(ProjectConnection Connection);
        public event DeviceStatusChangeDelegate OnDeviceStatusChange;

        public delegate void ProjectCreatedDelegate(Project Project);
        public event ProjectCreatedDelegate OnProjectCreated;

        public delegate void ProjectDeletedDelegate(Project Project);
        public event ProjectDeletedDelegate OnProjectDeleted;

        /// <summary>
        /// The user added/removed events carry newly built ProjectImpl and ProjectMemberImpl
        /// objects, not instances returned earlier by GetProjects.
        /// </summary>
        public delegate void UserAddedToProjectDelegate(Project Project, ProjectMember Member);
        public event UserAddedToProjectDelegate UserAddedToProject;

        public delegate void UserRemovedFromProjectDelegate(Project Project, ProjectMember Member);
        public event UserRemovedFromProjectDelegate UserRemovedFromProject;

        /// <summary>
        /// Relay session events pass the RelayCaster from the notification on unchanged, and
        /// exceptions from their handlers are swallowed.
        /// </summary>
        public delegate void RelayServerSessionEndedDelegate(RelayCaster relayCaster);
        public event RelayServerSessionEndedDelegate RelayServerSessionEnded;

        public delegate void RelayServerSessionStartedDelegate(RelayCaster relayCaster);
        public event RelayServerSessionStartedDelegate RelayServerSessionStarted;

        private IProjectProxy _ProjectProxy = null;
        internal IProjectProxy ProjectProxy
        {
            get { return _ProjectProxy; }
        }

        private ISurveyServiceProxy _SurveyProxy = null;
        internal ISurveyServiceProxy SurveyProxy
        {
            get { return _SurveyProxy; }
        }

        public ZaldaroSurveyService():
            base()
        {
            // Both proxies must be loaded before the subscriptions below; ProjectImpl,
            // RealTimeSessionImpl and the inboxes reach them later through the internal
            // properties.
            _ProjectProxy = LoadProxy<IProjectProxy>();
            _SurveyProxy = LoadProxy<ISurveyServiceProxy>();

            _SurveyProxy.OnSurveyNotification += new SurveyNotificationDelegate(OnSurveyNotification);
            // ProjectImpl instances subscribe to this same project event, so a user added/removed
            // notification reaches both this handler and the matching project's own handler.
            _ProjectProxy.OnProjectNotification += new ProjectNotificationDelegate(_ProjectProxy_OnProjectNotification);
        }

        /// <summary>
        /// Maps each project notification type to its event and ignores other types. For created
        /// and deleted projects, the handlers run first with their exceptions swallowed, and the
        /// sub-object added/removed event is raised afterwards, so a throwing handler cannot skip
        /// it.
        /// </summary>
        void _ProjectProxy_OnProjectNotification(ProjectNotification Notification)
        {
            if (Notification is ProjectCreatedNotification)
            {
                ProjectCreatedNotification notif = (ProjectCreatedNotification)Notification;
                // The ProjectImpl built from the notification also subscribes itself to the
                // project proxy event in its constructor.
                ProjectImpl proj = new ProjectImpl(this, notif.Project.ProjectID, notif.Project.ProjectInboxID, notif.Project.Name);
                try
                {
                    if (OnProjectCreated != null)
                    {
                        OnProjectCreated(proj);
                    }
                }
                catch { }
                base.FireSubObjectAdded(proj);
            }
            else if (Notification is ProjectDeletedNotification)
            {
                ProjectDeletedNotification notif = (ProjectDeletedNotification)Notification;
                ProjectImpl proj = new ProjectImpl(this, notif.Project.ProjectID, notif.Project.ProjectInboxID, notif.Project.Name);
                try
                {
                    if (OnProjectDeleted != null)
                    {
                        OnProjectDeleted(proj);
                    }
                }
                catch { }
                base.FireSubObjectRemoved(proj);
            }
            else if (Notification is UserAddedToProjectNotification)
            {
                ProxyProjectMember user = ((UserAddedToProjectNotification)Notification).ProjectMember;
                // Unlike the created/deleted branches, the user branches raise no sub-object event
                // at this level; ProjectImpl raises those for its own members.
                ProjectImpl proj = new ProjectImpl(this, Notification.Project.ProjectID, Notification.Project.ProjectInboxID, Notification.Project.Name);
                ProjectMemberImpl member = new ProjectMemberImpl(user.UserLogin, this, user.InboxID);
                try
                {
                    if (UserAddedToProject != null)
                    {
                        UserAddedToProject(proj, member);
                    }
                }
                catch { }

            }
            else if (Notification is UserRemovedFromProjectNotification)
            {
                ProxyProjectMember user = ((UserRemovedFromProjectNotification)Notification).ProjectMember;
                ProjectImpl proj = new ProjectImpl(this, Notification.Project.ProjectID, Notification.Project.ProjectInboxID, Notification.Project.Name);
                ProjectMemberImpl member = new ProjectMemberImpl(user.UserLogin, this, user.InboxID);
                try
                {
                    if (UserRemovedFromProject != null)
                    {
                        UserRemovedFromProject(proj, member);
                    }
                }
                catch { }

            }
        }

        /// <summary>
        /// Dispatches survey notifications to events and ignores notification types not listed
        /// here. The real-time request and device status events are raised outside any try, so an
        /// exception from one of their handlers propagates out of this method. The relay events
        /// swallow handler exceptions.
        /// </summary>
        private void OnSurveyNotification(SurveyNotification notif)
        {
            // Real-time notifications are checked first; a RealTimeNotification that is neither a
            // start nor a stop request raises nothing.
            if (notif is RealTimeNotification)
            {
                if (notif is RealTimeStartRequestNotification)
                {
                    RealTimeStartRequestNotification req = (RealTimeStartRequestNotification)notif;
                    if (OnRealTimeStartRequest != null)
                    {
                        OnRealTimeStartRequest(req.SenderSessionInfo);
                    }
                }
                else if (notif is RealTimeStopRequestNotification)
                {
                    if (OnRealTimeStopRequest != null)
                    {
                        OnRealTimeStopRequest();
                    }
                }
            }
            else if (notif is DeviceStatusNotification)
            {
                DeviceStatusNotification req = (DeviceStatusNotification)notif;
                if (OnDeviceStatusChange != null)
                {
                    OnDeviceStatusChange(GetProjectConnection(req.ProjectConnectionData));
                }
            }
            else if (notif is RelayServerSessionEndedNotification)
            {
                RelayServerSessionEndedNotification req = (RelayServerSessionEndedNotification)notif;
                try
                {
                    if (RelayServerSessionEnded != null)
                    {
                        RelayServerSessionEnded(req.RelayCaster);
                    }
                }
                catch { }
            }
            else if (notif is RelayServerSessionStartedNotification)
            {
                RelayServerSessionStartedNotification req = (RelayServerSessionStartedNotification)notif;
                try
                {
                    if (RelayServerSessionStarted != null)
                    {
                        RelayServerSessionStarted(req.RelayCaster);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Converts a proxy connection into the model type; when ConnectedProject is null, the
        /// connection carries a null project instead of a ProjectImpl.
        /// </summary>
        private ProjectConnection GetProjectConnection(ProxyProjectConnection PrjConn)
        {
            return new ProjectConnection(PrjConn.UserSession, PrjConn.ConnectedDevice,PrjConn.ConnectedProject!=null? new ProjectImpl(this, PrjConn.ConnectedProject.ProjectID, PrjConn.ConnectedProject.ProjectInboxID, PrjConn.ConnectedProject.Name): null);  
        }
        
        public override string GetConfigFile()
        {
            // The config file sits next to this assembly and is named after it with ".config"
            // added, so an assembly at C:\app\Survey.dll yields C:\app\Survey.dll.config.
            string ConfigPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string Filename = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(ConfigPath, Filename) + ".config";
        }

        /// <summary>
        /// Called in the finally block of every proxy call in this class, in ProjectImpl.GetMembers
        /// and in RealTimeSessionImpl.Close, so each server round trip restarts the base class
        /// session timer.
        /// </summary>
        internal void NotifySessionTimer()
        {
            RestartSessionTimer();
        }

        /// <summary>
        /// Reads the session ID under _SessionLocker so it stays consistent with other code holding
        /// that lock, and throws NotLoggedException when it equals InvalidSessionID. Callers
        /// evaluate it inside their try, so the timer restart still runs on that failure.
        /// </summary>
        internal ulong GetSessionIDIfLogged()
        {
            ulong id = InvalidSessionID;
            lock (_SessionLocker)
            {
                if (_SessionID == InvalidSessionID)
                {
                    throw new NotLoggedException();
                }
                id = _SessionID;
            }
            return id;
        }

        /// <summary>
        /// Inboxes reach the base class's file transfer proxy through this property to list files.
        /// </summary>
        internal IFileTransferProxy FileTransferProxy
        {
            get { return _FileTransferProxy; }
        }

        /// <summary>
        /// If the proxy call throws, the exception propagates after the timer restart and no
        /// projects are built; each returned ProjectImpl subscribes to project notifications when
        /// it is constructed.
        /// </summary>
        public Project[] GetProjects()
        {
            ProxyProject[] projects;
            try
            {
                projects = _ProjectProxy.GetProjects(GetSessionIDIfLogged());
            }
            finally
            {
                NotifySessionTimer();
            }
            List<Project> prjs = new List<Project>();
            foreach (ProxyProject prj in projects)
            {
                prjs.Add(new ProjectImpl(this, prj.ProjectID, prj.ProjectInboxID, prj.Name));
            }
            return prjs.ToArray();
        }

        /// <summary>
        /// The new project is announced locally at once through OnProjectCreated and the sub-object
        /// added event, separately from any ProjectCreatedNotification handled by the notification
        /// handler.
        /// </summary>
        public Project CreateProject(string ProjectName)
        {
            ProxyProject project;
            try
            {
                project = _ProjectProxy.CreateProject(GetSessionIDIfLogged(), ProjectName);
            }
            finally
            {
                NotifySessionTimer();
            }
            ProjectImpl prj = new ProjectImpl(this, project.ProjectID, project.ProjectInboxID, project.Name);
            // Both calls sit inside one try: if an OnProjectCreated handler throws, the sub-object
            // added event is not raised, but the project is still returned.
            try
            {
                if (OnProjectCreated != null)
                {
                    OnProjectCreated(prj);
                }
                base.FireSubObjectAdded(prj);
            }
            catch { }
            return prj;
        }

        public Project ConnectToProject(ulong ProjectID)
        {
            ProxyProject project;
            try
            {
                project = _ProjectProxy.OpenProject(GetSessionIDIfLogged(), ProjectID);
            }
            finally
            {
                NotifySessionTimer();
            }
            // A null reply from OpenProject is passed on as null rather than raised as an error.
            if (project == null)
            {
                return null;
            }
            return new ProjectImpl(this, project.ProjectID, project.ProjectInboxID, project.Name);
        }

        /// <summary>
        /// Projects are this service's sub-objects with inboxes, so this makes the same server call
        /// as GetProjects.
        /// </summary>
        public override IObjectWithInbox[] GetSubObjects()
        {
            return GetProjects();
        }

        public void SetSessionInfo(DeviceInfo deviceInfo, ComputerInfo computerInfo, ApplicationInfo applicationInfo)
        {
            try
            {
                _SurveyProxy.SetSessionInfo(GetSessionIDIfLogged(), deviceInfo, computerInfo, applicationInfo);
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        /// <summary>
        /// Same as the three-argument overload, but it also sends OS version information to the
        /// proxy.
        /// </summary>
        public void SetSessionInfo(DeviceInfo deviceInfo, ComputerInfo computerInfo, ApplicationInfo applicationInfo, OSVersionInfo osVersionInfo)
        {
            try
            {
                _SurveyProxy.SetSessionInfo(GetSessionIDIfLogged(), deviceInfo, computerInfo, applicationInfo, osVersionInfo);
            }
            finally
            {
                NotifySessionTimer();
            }
        }
        

        public void AckRealTimeDataStartRequest()
        {
            try
            {
                _SurveyProxy.AckRealTimeDataStartRequest(GetSessionIDIfLogged());
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        public void AckRealTimeDataStopRequest()
        {
            try
            {
                _SurveyProxy.AckRealTimeDataStopRequest(GetSessionIDIfLogged());
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        /// <summary>
        /// The data string is sent unchanged, tagged with the current session ID.
        /// </summary>
        public void SendRTData(string RealTimeData)
        {
            try
            {
                _SurveyProxy.SendRTData(GetSessionIDIfLogged(), RealTimeData);
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        /// <summary>
        /// The session object is built only after the request call returns, so a failed request
        /// creates no subscription; the returned session then filters survey notifications by
        /// DeviceGUID.
        /// </summary>
        public RealTimeSession RequestRTSession(string DeviceGUID)
        {
            try
            {
                _SurveyProxy.RequestRTSession(GetSessionIDIfLogged(), DeviceGUID);
            }
            finally
            {
                NotifySessionTimer();
            }
            return new RealTimeSessionImpl(this, DeviceGUID);
        }

        public ProjectConnection[] GetProjectConnections()
        {
            ProxyProjectConnection[] pcs;
            try
            {
                pcs = _SurveyProxy.GetProjectConnections(GetSessionIDIfLogged());
            }
            finally
            {
                NotifySessionTimer();
            }
            // The result array has one entry per proxy connection, in the same order, so an empty
            // reply gives an empty array.
            ProjectConnection[] connections = new ProjectConnection[pcs.Length];
            for (int i = 0; i < pcs.Length; i++)
            {
                connections[i] = GetProjectConnection(pcs[i]);
            }
            return connections;
        }

        /// <summary>
        /// The position and its acquisition time, named as UTC, go to the proxy's
        /// SetDeviceCurrentPos unchanged.
        /// </summary>
        public void SetDeviceCurrentPosition(Wgs84Position Position, DateTime AcquisitionTimestampUTC)
        {
            try
            {
                _SurveyProxy.SetDeviceCurrentPos(GetSessionIDIfLogged(), Position, AcquisitionTimestampUTC);
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        public void AttachLocalizationDevice(DeviceInfo deviceInfo)
        {
            // Sets integrated to false by default.
            AttachLocalizationDevice(deviceInfo, false);
        }

        public void AttachLocalizationDevice(DeviceInfo deviceInfo, bool integrated)
        {
            try
            {
                _SurveyProxy.AttachLocalizationDevice(GetSessionIDIfLogged(), deviceInfo, integrated);
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        public void DetachLocalizationDevice(DeviceInfo deviceInfo)
        {
            try
            {
                _SurveyProxy.DetachLocalizationDevice(GetSessionIDIfLogged(), deviceInfo);
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        /// <summary>
        /// Returns the proxy's reply as it is; if the call throws, the exception propagates and
        /// nothing is returned.
        /// </summary>
        public RelayCaster[] StartRelayClientSession(Wgs84Position Position)
        {
            RelayCaster[] relayCasters = null;
            try
            {
                relayCasters = _SurveyProxy.StartRelayClientSession(GetSessionIDIfLogged(), Position);
            }
            finally
            {
                NotifySessionTimer();
            }
            return relayCasters;
        }

        public RelayCaster StartRelayServerSession(Wgs84Position position, RelayDataStream relayDataStream)
        {
            RelayCaster relayCaster = null;
            try
            {
                relayCaster = _SurveyProxy.StartRelayServerSession(GetSessionIDIfLogged(), position, relayDataStream);
            }
            finally
            {
                NotifySessionTimer();
            }
            return relayCaster;
        }

        public RelayDataStream[] GetRelayDataStreams(string casterIdentifier)
        {
            RelayDataStream[] relayDataStreams = null;
            try
            {
                relayDataStreams = _SurveyProxy.GetRelayStreams(GetSessionIDIfLogged(), casterIdentifier);
            }
            finally
            {
                NotifySessionTimer();
            }
            return relayDataStreams;
        }

        public void StopRelayClientSession()
        {
            try
            {
                _SurveyProxy.StopRelayClientSession(GetSessionIDIfLogged());
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        public void StopRelayServerSession()
        {
            try
            {
                _SurveyProxy.StopRelayServerSession(GetSessionIDIfLogged());
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        /// <summary>
        /// Takes the same parameters as StartRelayServerSession but calls the proxy's
        /// InitRelayServerSession, and passes the caster it returns on unchanged.
        /// </summary>
        public RelayCaster InitRelayServerSession(Wgs84Position position, RelayDataStream relayDataStream)
        {
            RelayCaster relayCaster = null;
            try
            {
                relayCaster = _SurveyProxy.InitRelayServerSession(GetSessionIDIfLogged(), position, relayDataStream);
            }
            finally
            {
                NotifySessionTimer();
            }
            return relayCaster;
        }

        /// <summary>
        /// The mountpoint name is passed to the proxy unchanged.
        /// </summary>
        public void ActivateRelayServerSession(string mountpointName)
        {
            try
            {
                _SurveyProxy.ActivateRelayServerSession(GetSessionIDIfLogged(), mountpointName);
            }
            finally
            {
                NotifySessionTimer();
            }
        }
    }
}
