/*
 * A socket client proxy for the survey and project services. Each public call packs its arguments
 * into a request message and sends it through the base class's Sendmessage<T>, with T as the
 * expected response type. Where a result is returned, it copies the protocol info objects into
 * proxy model objects. Incoming server notifications arrive in ManageNotification, which turns
 * each recognised message into a notification object and raises either the project event or the
 * survey event; anything else goes to the base class. Error codes in two reserved ranges are
 * mapped to typed exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;

using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.BasicServices.Proxy;
using Zaldaro.SurveyServicesModel;

using Zaldaro.SurveyServices.Proxy;

using Zaldaro.SurveyServices.BinaryProtocol;
using Zaldaro.SurveyServices.BinaryProtocol.Messages;

using MemberInfo = Zaldaro.SurveyServices.BinaryProtocol.MemberInfo;

namespace Zaldaro.BasicServices.Proxy.Socket
{
    public class SurveySocketServiceProxy : ZaldaroSocketServiceProxy, ISurveyServiceProxy, IProjectProxy
    {
        #region --- Constructors -----------------------------------------------------

		/// <summary>
		/// A static constructor runs once, before the first instance is created or any static
		/// member is used, so the survey binary protocol is initialised before this class sends or
		/// receives any message.
		/// </summary>
		static SurveySocketServiceProxy()
		{
			Zaldaro.SurveyServices.BinaryProtocol.Initializer.Initialize();
		}
        #endregion

        #region --- ZaldaroServiceProxy abstract methods implementation ---------------

        /// <summary>
        /// The path comes from where the executing assembly is loaded, not from the host
        /// executable. Nothing here checks that the file exists.
        /// </summary>
        public override string GetConfigFile()
		{
            // config file = assemblyname.dll.config : attention, le network prend * EXE.config *
			string sModulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string sModuleName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
			// Combining the directory and file name rebuilds the full assembly path, so an
			// assembly at C:\App\Survey.dll gives C:\App\Survey.dll.config.
			string sConfigPath = Path.Combine(sModulePath, sModuleName) + ".config";
            return sConfigPath;
		}

        /// <summary>
        /// Both ranges are inclusive. For example, code 30999 gives a DataManagerException, 31000
        /// gives a DeviceManagerException and 32000 is handed to the base mapping. The code,
        /// message and detailed message are carried over unchanged.
        /// </summary>
        protected override ZaldaroException GetTypedZaldaroException(ZaldaroException ex)
        {
            if ((ex.Code >= 30000) && (ex.Code <= 30999))
            {
                return new DataManagerException(ex.Code, ex.Message, ex.DetailedMessage);
            }
            else if ((ex.Code >= 31000) && (ex.Code <= 31999))
            {
                return new DeviceManagerException(ex.Code, ex.Message, ex.DetailedMessage);
            }
            else
            {
                return base.GetTypedZaldaroException(ex);
            }
        }

        #endregion

        #region --- IProjectServiceProxy implementation ------------------------------

        /// <summary>
        /// A null input gives a null result, so a member notification without member data still
        /// gets raised, with a null ProjectMember.
        /// </summary>
        private ProxyProjectMember GetProxyProjectMember( MemberInfo memberInfo )
        {
            if (memberInfo == null)
                return null;
            ProxyProjectMember member = new ProxyProjectMember();
            member.UserLogin = memberInfo.UserLogin;
            member.InboxID = memberInfo.InboxID;
            return member;
        }

        /// <summary>
        /// Explicit accessors over the private delegate field. Synchronized on an instance accessor
        /// locks the proxy instance, so concurrent subscribe and unsubscribe calls cannot lose a
        /// handler.
        /// </summary>
        public event ProjectNotificationDelegate OnProjectNotification
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _ProjectNotification += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _ProjectNotification -= value; }
        }
        #endregion

        #region --- IProjectProxy implementation -------------------------------------

        /// <summary>
        /// Each ProjectInfo in the reply becomes a ProxyProject with its name, ID and inbox ID, in
        /// the order the server sent them. An empty list gives an empty array.
        /// </summary>
        public ProxyProject[] GetProjects(UInt64 SessionID)
        {
            GetProjectsResponse response = base.Sendmessage<GetProjectsResponse>(new GetProjectsRequest(SessionID));
            List<ProxyProject> summitProjects = new List<ProxyProject>();
            foreach (ProjectInfo info in response.Projects)
            {
                ProxyProject summitProject = new ProxyProject();
                summitProject.Name = info.Name;
                summitProject.ProjectID = info.ProjectID;
                summitProject.ProjectInboxID = info.ProjectInboxID;
                summitProjects.Add(summitProject);
            }

            return summitProjects.ToArray();
        }

        /// <summary>
        /// The new project's three fields are copied from the response straight into a fresh
        /// ProxyProject.
        /// </summary>
        public ProxyProject CreateProject(UInt64 SessionID, String ProjectName)
        {
            CreateProjectResponse response = base.Sendmessage<CreateProjectResponse>(new CreateProjectRequest(SessionID, ProjectName));
            ProxyProject soProject = new ProxyProject();
            soProject.Name = response.Project.Name;
            soProject.ProjectID = response.Project.ProjectID;
            soProject.ProjectInboxID = response.Project.ProjectInboxID;
            return soProject;
        }

        /// <summary>
        /// Does the same mapping as GetProxyProjectMember, written inline: login and inbox ID per
        /// member, in server order.
        /// </summary>
        public ProxyProjectMember[] GetProjectUsers( UInt64 SessionID, UInt64 ProjectID )
        {
            GetProjectUsersResponse response = base.Sendmessage<GetProjectUsersResponse>(new GetProjectUsersRequest(SessionID, ProjectID));
            List<ProxyProjectMember> summitProjectMembers = new List<ProxyProjectMember>();
            foreach (MemberInfo projectMember in response.Members)
            {
                ProxyProjectMember member = new ProxyProjectMember();
                member.UserLogin = projectMember.UserLogin;
                member.InboxID = projectMember.InboxID;
                summitProjectMembers.Add(member);
            }

            return summitProjectMembers.ToArray();
        }

        /// <summary>
        /// A reply without a project is passed on as null rather than as an empty ProxyProject.
        /// </summary>
        public ProxyProject OpenProject(UInt64 SessionID, UInt64 ProjectID)
        {
            OpenProjectResponse response = base.Sendmessage<OpenProjectResponse>(new OpenProjectRequest(SessionID, ProjectID));
            if (response.Project == null)
                return null;
            ProxyProject soProject = new ProxyProject();
            soProject.Name = response.Project.Name;
            soProject.ProjectID = response.Project.ProjectID;
            soProject.ProjectInboxID = response.Project.ProjectInboxID;
            return soProject;
        }
        #endregion

        #region --- ISurveyServiceProxy implementation -------------------------------

        /// <summary>
        /// Same locking pattern as OnProjectNotification, backed by _SurveyNotification.
        /// </summary>
        public event SurveyNotificationDelegate OnSurveyNotification
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _SurveyNotification += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _SurveyNotification -= value; }
        }

        /// <summary>
        /// The empty response is only a type for Sendmessage and is discarded. This overload sends
        /// no OS version information.
        /// </summary>
        public void SetSessionInfo(UInt64 SessionID, DeviceInfo deviceInfo, ComputerInfo computerInfo, ApplicationInfo applicationInfo)
        {
           base.Sendmessage<EmptyResponse>(new SetSessionInfoRequest(SessionID, deviceInfo, computerInfo, applicationInfo));
        }

        /// <summary>
        /// Same as the overload above, but the request also carries the OS version information.
        /// </summary>
        public void SetSessionInfo(UInt64 SessionID, DeviceInfo deviceInfo, ComputerInfo computerInfo, ApplicationInfo applicationInfo, OSVersionInfo osVersionInfo)
        {
            base.Sendmessage<EmptyResponse>(new SetSessionInfoRequest(SessionID, deviceInfo, computerInfo, applicationInfo, osVersionInfo));
        }

        /// <summary>
        /// Sends the acknowledgement for a real-time data start; nothing from the reply is kept.
        /// </summary>
        public void AckRealTimeDataStartRequest(UInt64 SessionID)
        {
            base.Sendmessage<EmptyResponse>(new AckRealTimeDataStartRequest(SessionID));
        }
        /// <summary>
        /// Counterpart of AckRealTimeDataStartRequest for the stop request.
        /// </summary>
        public void AckRealTimeDataStopRequest(UInt64 SessionID)
        {
            base.Sendmessage<EmptyResponse>(new AckRealTimeDataStopRequest(SessionID));
        }

        /// <summary>
        /// The real-time data goes out as a single string in a SendRealTimeData message, tagged
        /// with the session.
        /// </summary>
        public void SendRTData(UInt64 SessionID, String RealTimeData)
        {
            base.Sendmessage<EmptyResponse>(new SendRealTimeData(SessionID, RealTimeData));
        }

        public ProxyProjectConnection[] GetProjectConnections(UInt64 SessionID)
        {
            GetProjectConnectionsResponse response = base.Sendmessage<GetProjectConnectionsResponse>(new GetProjectConnectionsRequest(SessionID));
            
            // The result array is sized from the response and filled index for index, so entry i
            // matches the server's entry i.
            ProxyProjectConnection[] PrjCon = new ProxyProjectConnection[response.ProjectConnections.Length];


            for (int i = 0; i < response.ProjectConnections.Length; i++)
            {
                //Convert ProjectConnection struct to ProxyProject class
                ProxyProject prjProject = GetProxyProject(response.ProjectConnections[i].ConnectedProject);
                // The user session and connected device are passed through as received; only the
                // project is converted. A connection with no project gets a null project.
                PrjCon[i] = new ProxyProjectConnection(response.ProjectConnections[i].UserSession, response.ProjectConnections[i].ConnectedDevice, prjProject);
            }

            return PrjCon;
        }

        /// <summary>
        /// A null-tolerant converter used for connections and notifications, where a project may be
        /// absent.
        /// </summary>
        private ProxyProject GetProxyProject(ProjectInfo PrjInfo)
        {
            ProxyProject result = null;
            if (PrjInfo != null)
            {
                result = new ProxyProject();
                result.Name = PrjInfo.Name;
                result.ProjectID = PrjInfo.ProjectID;
                result.ProjectInboxID = PrjInfo.ProjectInboxID;
            }
            return result;
        }
        
        /// <summary>
        /// The request sent is StartRTSessionRequest, identified by session and device GUID.
        /// </summary>
        public void RequestRTSession(UInt64 SessionID, String DeviceGUID)
        {
            base.Sendmessage<EmptyResponse>(new StartRTSessionRequest(SessionID, DeviceGUID));
        }

        /// <summary>
        /// Mirrors RequestRTSession with a StopRTSessionRequest for the same session and device
        /// GUID.
        /// </summary>
        public void StopRTSession(UInt64 SessionID, String DeviceGUID)
        {
            base.Sendmessage<EmptyResponse>(new StopRTSessionRequest(SessionID, DeviceGUID));
        }

        /// <summary>
        /// The position and its acquisition time are sent together in one request.
        /// </summary>
        public void SetDeviceCurrentPos(ulong SessionID, Wgs84Position Position, DateTime AcquisitionDateTime)
        {
            base.Sendmessage<EmptyResponse>(new SetDeviceCurrentPosRequest(SessionID, Position, AcquisitionDateTime));
        }

        /// <summary>
        /// The integrated flag goes with the device description to the server unchanged.
        /// </summary>
        public void AttachLocalizationDevice(ulong SessionID, DeviceInfo deviceInfo, bool integrated)
        {
            base.Sendmessage<EmptyResponse>(new AttachLocalizationDeviceRequest(SessionID, deviceInfo, integrated));
        }

        public void DetachLocalizationDevice(ulong SessionID, DeviceInfo deviceInfo)
        {
            base.Sendmessage<EmptyResponse>(new DetachLocalizationDeviceRequest(SessionID, deviceInfo));
        }

        #endregion

        #region --- ZaldaroServiceProxy abstract methods implementation ---------------
        /// <summary>
        /// A fixed label for this proxy kind, returned to the base class.
        /// </summary>
        public override string GetProxyType()
        {
            return "Socket Survey";
        }

        #endregion

        #region --- Notifications ----------------------------------------------------

        /// <summary>
        /// Returns true when the notification was handled here. Unknown message types go to the
        /// base class, whose result is returned. Handlers run synchronously, inside this call.
        /// </summary>
        protected override bool ManageNotification(ZaldaroNotification notif)
        {
            // Project messages are tested first. A project message of an unlisted subtype still
            // falls through to the base class, and neither event is raised.
            if (notif is ProjectNotificationMsg)
            {
                ProjectNotificationMsg msg = (ProjectNotificationMsg)notif;
                ProjectNotification notification;
                if (notif is ProjectCreatedNotificationMsg)
                    notification = new ProjectCreatedNotification();
                else if (notif is ProjectDeletedNotificationMsg)
                    notification = new ProjectDeletedNotification();
                else if (notif is UserAddedToProjectNotificationMsg)
                    notification = new UserAddedToProjectNotification { ProjectMember = GetProxyProjectMember(((UserAddedToProjectNotificationMsg)notif).ProjectMember) };
                else if (notif is UserRemovedFromProjectNotificationMsg)
                    notification = new UserRemovedFromProjectNotification { ProjectMember = GetProxyProjectMember(((UserRemovedFromProjectNotificationMsg)notif).ProjectMember) };
                else
                    return base.ManageNotification(notif);
                // Every recognised project notification gets its project set here, after its
                // subtype is chosen. It can be null if the message has no project information.
                notification.Project = GetProxyProject(msg.ProjectInformation);

                // True is returned even with no subscriber, so the notification counts as consumed
                // either way.
                if (_ProjectNotification != null)
                    _ProjectNotification(notification);
                return true;
            }

            // Only reached for messages that are not project notifications. Each branch copies the
            // message payload into the matching survey notification type.
            SurveyNotification surveyNotification;
            if (notif is RealTimeStartRequestNotificationMsg)
                surveyNotification = new RealTimeStartRequestNotification { SenderSessionInfo = ((RealTimeStartRequestNotificationMsg)notif).SenderSessionInfo };
            else if (notif is RealTimeStopRequestNotificationMsg)
                surveyNotification = new RealTimeStopRequestNotification();
            else if (notif is RealTimeDataNotificationMsg)
            {
                RealTimeDataNotificationMsg msg = (RealTimeDataNotificationMsg)notif;
                surveyNotification = new RealTimeDataNotification { DeviceGUID = msg.DeviceGUID, RealTimeData = msg.Data };
            }
            else if (notif is RealTimeStatusNotificationMsg)
            {
                RealTimeStatusNotificationMsg msg = (RealTimeStatusNotificationMsg)notif;
                surveyNotification = new RealTimeStatusNotification { DeviceGUID = msg.DeviceGUID, Status = msg.Status };
            }
            else if (notif is RelayServerSessionStartedNotificationMsg)
                surveyNotification = new RelayServerSessionStartedNotification { RelayCaster = ((RelayServerSessionStartedNotificationMsg)notif).RelayCaster };
            else if (notif is RelayServerSessionEndedNotificationMsg)
                surveyNotification = new RelayServerSessionEndedNotification { RelayCaster = ((RelayServerSessionEndedNotificationMsg)notif).RelayCaster };
            else if (notif is DeviceStatusNotificationMsg)
            {
                // The connection is converted in the same way as in GetProjectConnections, so a
                // connection with no project gets a null project.
                ProjectConnectionInfo pc = ((DeviceStatusNotificationMsg)notif).ProjectConnection;
                surveyNotification = new DeviceStatusNotification { ProjectConnectionData = new ProxyProjectConnection(pc.UserSession, pc.ConnectedDevice, GetProxyProject(pc.ConnectedProject)) };
            }
            else
                return base.ManageNotification(notif);

            // As on the project side, a missing subscriber still counts as handled.
            if (_SurveyNotification != null)
                _SurveyNotification(surveyNotification);
            return true;
        }

        #endregion

        #region --- Delegates --------------------------------------------------------

        /// <summary>
        /// Backing delegate for OnProjectNotification. It is changed only through the synchronised
        /// accessors.
        /// </summary>
        ProjectNotificationDelegate _ProjectNotification;

        /// <summary>
        /// Backing delegate for OnSurveyNotification. It is read without the lock when a
        /// notification is raised.
        /// </summary>
        SurveyNotificationDelegate _SurveyNotification; 
        #endregion

        #region --- fRelayServer -----------------------------------------------------

        /// <summary>
        /// Returns the caster object from the response as received, without converting it.
        /// </summary>
        public RelayCaster InitRelayServerSession(UInt64 SessionID, Wgs84Position Position, RelayDataStream relayDataStream)
        {
            InitRelayServerSessionResponse response = base.Sendmessage<InitRelayServerSessionResponse>(new InitRelayServerSessionRequest(SessionID, Position, relayDataStream));
            return response.RelayCaster;
        }

        /// <summary>
        /// Waits for a typed activation response but keeps nothing from it.
        /// </summary>
        public void ActivateRelayServerSession(UInt64 SessionID, String mountpointName)
        {
            base.Sendmessage<ActivateRelayServerSessionResponse>(new ActivateRelayServerSessionRequest(SessionID, mountpointName));
        }

        /// <summary>
        /// Returns the response's caster array directly, without copying it.
        /// </summary>
        public RelayCaster[] StartRelayClientSession(UInt64 SessionID, Wgs84Position Position)
        {
            StartRelayClientSessionResponse response = base.Sendmessage<StartRelayClientSessionResponse>(new StartRelayClientSessionRequest(SessionID, Position));
            return response.RelayCasters;
        }

        public RelayCaster StartRelayServerSession(UInt64 SessionID, Wgs84Position Position, RelayDataStream relayDataStream)
        {
            StartRelayServerSessionResponse response = base.Sendmessage<StartRelayServerSessionResponse>(new StartRelayServerSessionRequest(SessionID, Position, relayDataStream));
            return response.RelayCaster;
        }

        /// <summary>
        /// The streams for the given caster identifier are passed through from the response
        /// unchanged.
        /// </summary>
        public RelayDataStream[] GetRelayStreams(ulong SessionID, string casterIdentifier)
        {
            GetRelayStreamsResponse response = base.Sendmessage<GetRelayStreamsResponse>(new GetRelayStreamsRequest(SessionID, casterIdentifier));
            return response.RelayDataStreams;
        }

        /// <summary>
        /// Ends the client-side relay session; only the session ID is sent.
        /// </summary>
        public void StopRelayClientSession(UInt64 SessionID)
        {
            base.Sendmessage<EmptyResponse>(new StopRelayClientSessionRequest(SessionID));
        }

        /// <summary>
        /// Ends the server-side relay session; only the session ID is sent.
        /// </summary>
        public void StopRelayServerSession(UInt64 SessionID)
        {
            base.Sendmessage<EmptyResponse>(new StopRelayServerSessionRequest(SessionID));
        }

        #endregion
    }
}
