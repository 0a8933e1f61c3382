/*
 * Bridges one TCP client to the survey service. Job reads length-prefixed protobuf ProtoCommand
 * frames from the socket, and ProcessCommand routes the first non-null field of each request to a
 * Process handler whose result is written back as a response. Service events and background work,
 * such as uploads, downloads, position and real-time data, push unsolicited frames through the
 * same WriteToClient, which locks the network stream. Each login replaces the service instance,
 * rewires its events and clears per-session caches. The last login, environment and project are
 * kept so that a dropped session can be set up again.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using zaldaro_enterprise;
using Zaldaro.BasicServicesModel;
using System.Threading;
using ProtoBuf;

namespace zaldaro_service
{
    using zaldaro_enterprise;
    using Zaldaro.BasicServices.Access;
    using Zaldaro.SurveyServicesModel;
    using Zaldaro.SurveyServices.Access;
    using Zaldaro.BasicServicesModel;
    using System.IO;

    /// <summary>
    /// Runs one client connection on the thread machinery of TCPServerThread. Each instance owns
    /// its socket, one service session and the caches tied to that session.
    /// </summary>
    public class BaseServiceProxy : TCPServerThread
    {
        /// <summary>
        /// Client socket. When it is null, Job returns at once and both WriteToClient and
        /// ClientExists report false.
        /// </summary>
        private TcpClient m_client;
        /// <summary>
        /// Last login that succeeded, with its service mode filled in. OnSessionAliveNotification
        /// replays it, and the relay helpers read its mode, so they need a login first.
        /// </summary>
        private ZaldaroLogin m_currentlogin;
        /// <summary>
        /// Last general environment applied, holding the application and machine; it is replayed
        /// after the session is set up again.
        /// </summary>
        private ZaldaroEnvironment m_currentEnvironment;
        /// <summary>
        /// Device environment, kept only while its first device is reported Connected and set to
        /// null on a disconnect report.
        /// </summary>
        private ZaldaroEnvironment m_currentEnvironmentDevice;
        /// <summary>
        /// Project last connected by id; it is connected again after session revalidation.
        /// </summary>
        private ZaldaroProject m_currentProject;
        /// <summary>
        /// Service session. ResetEvents replaces it with a new instance on every login, so work
        /// queued earlier may still hold the previous instance.
        /// </summary>
        protected ZaldaroSurveyService m_service;
        /// <summary>
        /// Session that asked for real-time data. A non-null value is what ProcessRealTime reports
        /// as turned_on.
        /// </summary>
        private SessionInfo m_realTimeInitiator;
        /// <summary>
        /// One-shot flag. Each login sets it and SendUnreadMessages consumes it.
        /// </summary>
        private bool m_bSendUnreadMessages;
        /// <summary>
        /// Incoming messages waiting for a read receipt, keyed by message id. Access is guarded by
        /// locking the dictionary itself.
        /// </summary>
        private Dictionary<ulong, InChatMessage> m_chatMessages;
        /// <summary>
        /// Open chat handlers keyed by chat hash.
        /// </summary>
        protected Dictionary<uint, ChatHandler> m_chatCache;
        /// <summary>
        /// Last known connection status per username, filled by contact queries and status events.
        /// Access is guarded by locking the dictionary itself.
        /// </summary>
        protected Dictionary<string, ZaldaroConnectionStatus> m_userStatuses;
        /// <summary>
        /// Relay server session prepared by a single-stream mountpoints request and kept until it
        /// is activated. It is cleared after activation and whenever relay sessions are stopped.
        /// </summary>
        protected RelayCaster relayServerSessionData;
        /// <summary>
        /// Maps a parent inbox id to the ids of its sub-inboxes.
        /// </summary>
        private Dictionary<ulong, List<ulong>> _InboxSubInboxes = new Dictionary<ulong, List<ulong>>();
        /// <summary>
        /// Inboxes met so far, keyed by id, so that lookups need not walk the service tree again.
        /// Access is guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<ulong, Inbox> _Inboxes = new Dictionary<ulong, Inbox>();
        /// <summary>
        /// Open transfer streams mapped to their file. In the progress code, the lock on this
        /// dictionary also guards the two maps below.
        /// </summary>
        private Dictionary<StreamWithProgress, ZaldaroFile> _Streams = new Dictionary<StreamWithProgress, ZaldaroFile>();
        /// <summary>
        /// Local target path for each download stream; it is sent with the final progress report.
        /// </summary>
        private Dictionary<StreamWithProgress, string> _StreamPaths = new Dictionary<StreamWithProgress, string>();
        /// <summary>
        /// Time of the last progress report for each stream, used to limit reports to one per
        /// second.
        /// </summary>
        private Dictionary<StreamWithProgress, DateTime> _StreamsProgressTime = new Dictionary<StreamWithProgress, DateTime>();

        /// <summary>
        /// Creates a fresh service and subscribes the ten handlers. It assumes SignOut has already
        /// detached the handlers from the old instance. Chat handlers are dropped because they
        /// belong to the old session.
        /// </summary>
        private void ResetEvents()
        {
            m_service = new Zaldaro.SurveyServices.Access.ZaldaroSurveyService();

            // Service
            m_service.OnUserStathusChanged += new ZaldaroBasicService.OnUserStathusChangedDelegate(Service_OnUserStathusChanged);
            m_service.OnNewChat += new ZaldaroBasicService.OnNewChatDelegate(Service_OnNewChat);
            m_service.OnSessionAliveNotification += new ZaldaroBasicService.OnSessionAliveNotificationDelegate(OnSessionAliveNotification);

            // Survey service
            m_service.OnDeviceStatusChange += new ZaldaroSurveyService.DeviceStatusChangeDelegate(OnDeviceStatusChange);
            m_service.OnRealTimeStartRequest += new ZaldaroSurveyService.RealTimeStartRequestDelegate(OnRealTimeStart);
            m_service.OnRealTimeStopRequest += new ZaldaroSurveyService.RealTimeStopRequestDelegate(OnRealTimeStop);
            m_service.OnProjectCreated += new ZaldaroSurveyService.ProjectCreatedDelegate(OnProjectSetChanged);
            m_service.OnProjectDeleted += new ZaldaroSurveyService.ProjectDeletedDelegate(OnProjectSetChanged);
            m_service.RelayServerSessionEnded += new ZaldaroSurveyService.RelayServerSessionEndedDelegate(OnRelayServerSessionEnded);
            m_service.RelayServerSessionStarted += new ZaldaroSurveyService.RelayServerSessionStartedDelegate(OnRelayServerSessionStarted);

            m_chatCache.Clear();
        }

        /// <summary>
        /// Pushes an empty ZaldaroProject as an unsolicited request whenever a project is created
        /// or deleted. The message carries no project data, so it only signals that the project set
        /// changed. Failures are logged and go no further.
        /// </summary>
        void OnProjectSetChanged(Project project)
        {
            try
            {
                ProtoCommand responce = InitProtoRequest();
                responce.request.project = new ZaldaroProject();

                // Send response to client
                if (!WriteToClient(responce))
                {
                    LogPolicy.Report("OnProjectSetChanged client notification failed.");
                }
            }
            catch (Exception ex)
            {
                LogPolicy.Report("OnProjectSetChanged failed exception:" + ex.Message);
            }
        }
        /// <summary>
        /// Pushes the newly started caster to the client. Only mountpoints that have a matching
        /// relay data stream are listed; the streams are fetched from the service by caster
        /// identifier.
        /// </summary>
        public void OnRelayServerSessionStarted(RelayCaster caster)
        {
            try
            {
                ProtoCommand responce = InitProtoRequest();

                ZaldaroMountPoints mps = new ZaldaroMountPoints();
                mps.casters.Add(createRelayCasterToZaldaroMountPoints(caster, 
                                m_service.GetRelayDataStreams(caster.Identifier)));
                responce.request.mountpoints = mps;

                // Send response to client
                if (!WriteToClient(responce))
                {
                    LogPolicy.Report("OnRelayServerSessionStarted client notification failed.");
                }
            }
            catch (Exception ex)
            {
                LogPolicy.Report("OnRelayServerSessionStarted failed exception:" + ex.Message);
            }
        } 
        /// <summary>
        /// Tells the client that a relay session ended. Every non-null mountpoint name goes into
        /// inactiveMountpoints, and the caster description is sent with its mountpoint list
        /// emptied, so no mountpoint shows as live. A null caster is logged and ignored.
        /// </summary>
        public void OnRelayServerSessionEnded(RelayCaster caster)
        {

            if (caster == null)
            {
                LogPolicy.Report("OnRelayServerSessionEnded raised with null caster raised.");
                return;
            }
            try
            {
                ProtoCommand responce = InitProtoRequest();

                ZaldaroMountPoints mps = new ZaldaroMountPoints();
                foreach (MountPoint mpt in caster.Mountpoints)
                {
                    if (mpt != null)
                        mps.inactiveMountpoints.Add(mpt.Name);
                }
                mps.casters.Add(createRelayCasterToZaldaroMountPoints(caster, 
                                m_service.GetRelayDataStreams(caster.Identifier)));

                // clear _Mountpoints for this client.
                mps.casters[0].mountpoints.Clear();
                responce.request.mountpoints = mps;

                // Send response to client
                if (!WriteToClient(responce))
                {
                    LogPolicy.Report("OnRelayServerSessionEnded client notification failed.");
                }
            }
            catch (Exception ex)
            {
                LogPolicy.Report("OnRelayServerSessionEnded failed exception:" + ex.Message);
            }
        }


        /// <summary>
        /// Close chat and remove it from the cache.
        /// </summary>
        /// <param name="chat_hash">Hash of the chat</param>
        public void CloseChat(uint chat_hash)
        {
            ChatHandler chat = null;
            // A cached null entry is left in place. Only a live handler is signed out and removed.
            if (m_chatCache.TryGetValue(chat_hash, out chat))
            {
                if (chat != null)
                {
                    chat.SignOut();
                    m_chatCache.Remove(chat_hash);
                }
            }
        }

        /// <summary>
        /// Remembers the initiating session, then pushes a real-time start to the client tagged
        /// with the hash code of the session info. The service is acknowledged only if that push
        /// was written.
        /// </summary>
        private void OnRealTimeStart(SessionInfo SenderSessionInfo)
        {
            m_realTimeInitiator = SenderSessionInfo;

            try
            {
                if (SendRealTimeRequest(true, SenderSessionInfo.GetHashCode()))
                    m_service.AckRealTimeDataStartRequest();
            }
            catch (Exception ex)
            {
                LogPolicy.Report(" OnRealTimeStart failed exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Builds a real_time push and returns the result of WriteToClient. A uid is set only when
        /// turning on with a non-zero id, so a stop, or a start whose hash code is 0, carries no
        /// uid.
        /// </summary>
        private bool SendRealTimeRequest(bool isRealTimeOn, int SessionUID)
        {
            ProtoCommand responce = InitProtoRequest();
            ZaldaroRealTime realTime = new ZaldaroRealTime();
            realTime.turned_on = isRealTimeOn;
            if (isRealTimeOn && SessionUID != 0)
            {
                realTime.uid = SessionUID.ToString();
            }
            responce.request.real_time = realTime;
            return WriteToClient(responce);
        }

        /// <summary>
        /// Clears the initiator before notifying, so ProcessRealTime reports turned_on as false
        /// from then on. The stop is acknowledged only if the push was written.
        /// </summary>
        private void OnRealTimeStop()
        {
            try
            {
                m_realTimeInitiator = null;

                if (SendRealTimeRequest(false, 0))
                    m_service.AckRealTimeDataStopRequest();
            }
            catch (Exception ex)
            {
                LogPolicy.Report(" OnRealTimeStop failed exception:" + ex.Message);
            }
        }


        /// <summary>
        /// Pushes membership changes for one chat, treating null arrays as empty. Returns false
        /// when the write fails or when building the message throws.
        /// </summary>
        public bool NotifyChatChanges(uint chatID, string[] LeavedAttendants, string[] JoinedAttendants)
        {
            try
            {
                ProtoCommand responce = InitProtoRequest();
                responce.request.chat = new ZaldaroChat();
                responce.request.chat.chatID = chatID;
                if (JoinedAttendants != null)
                {
                    foreach (String attendee in JoinedAttendants)
                    {
                        responce.request.chat.newRecipients.Add(attendee);
                    }
                }
                if (LeavedAttendants != null)
                {
                    foreach (String attendee in LeavedAttendants)
                    {
                        responce.request.chat.leftRecipients.Add(attendee);
                    }
                }
                return WriteToClient(responce);
            }
            catch (Exception ex)
            {
                LogPolicy.Report(" OnRealTimeStop failed exception:" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// SignOut from previous session if we have them.
        /// </summary>
        private void SignOut()
        {
            // Each cached chat is signed out before the cache is cleared.
            if (m_chatCache != null)
            {
                //chats
                foreach (KeyValuePair<uint,ChatHandler> val in m_chatCache)
                {
                    val.Value.SignOut();
                }
                m_chatCache.Clear();
            }

            //status cache
            lock (m_userStatuses)
            {
                m_userStatuses.Clear();
            }

            //inboxes
            lock (_Inboxes)
            {
                _Inboxes.Clear();
            }
            if (_StreamPaths != null)
                _StreamPaths.Clear();
            
            //events
            if (m_service != null)
            {
                // A new delegate over the same target and method compares equal to the one added
                // in ResetEvents, so these removals detach those handlers. Removing a handler that
                // is not attached, as after filterEventsBySDKMode, has no effect.
                m_service.OnUserStathusChanged -= new ZaldaroBasicService.OnUserStathusChangedDelegate(Service_OnUserStathusChanged);
                m_service.OnNewChat -= new ZaldaroBasicService.OnNewChatDelegate(Service_OnNewChat);
                m_service.OnSessionAliveNotification -= new ZaldaroBasicService.OnSessionAliveNotificationDelegate(OnSessionAliveNotification);
                // Survey service
                m_service.OnDeviceStatusChange -= new ZaldaroSurveyService.DeviceStatusChangeDelegate(OnDeviceStatusChange);
                m_service.OnRealTimeStartRequest -= new ZaldaroSurveyService.RealTimeStartRequestDelegate(OnRealTimeStart);
                m_service.OnRealTimeStopRequest -= new ZaldaroSurveyService.RealTimeStopRequestDelegate(OnRealTimeStop);
                m_service.OnProjectCreated -= new ZaldaroSurveyService.ProjectCreatedDelegate(OnProjectSetChanged);
                m_service.OnProjectDeleted -= new ZaldaroSurveyService.ProjectDeletedDelegate(OnProjectSetChanged);
                m_service.RelayServerSessionEnded -= new ZaldaroSurveyService.RelayServerSessionEndedDelegate(OnRelayServerSessionEnded);
                m_service.RelayServerSessionStarted -= new ZaldaroSurveyService.RelayServerSessionStartedDelegate(OnRelayServerSessionStarted);
            }
        }


        /// <summary>
        /// Keeps an incoming message until the client reports it read. Dictionary.Add throws if the
        /// message id is already stored.
        /// </summary>
        public void StoreIncomeMessage(InChatMessage message)
        {
            lock (m_chatMessages)
            {
                m_chatMessages.Add(message.MessageID, message);
            }
        }

        #region Survey Services variables & events

        /// <summary>
        /// Device status changes are subscribed but send nothing to the client.
        /// </summary>
        public void OnDeviceStatusChange(ProjectConnection Connection)
        {
        }

        #endregion

        #region Services Event Handlers

        /// <summary>
        /// Event Handler For Survey Services Session problems
        /// </summary>
        /// <param name="conn_ex">Exception</param>
        public void OnSessionAliveNotification(System.Exception conn_ex)
        {
            // Acts only after a successful login and while a service exists. It rebuilds the
            // session from the remembered login, environments and project.
            if ((m_currentlogin != null) && (m_service != null))
            {
                try
                {
                    // If the socket is gone there is no one left to serve, so the proxy stops
                    // instead of logging in again.
                    if (ClientExists())
                    {
                        // Tracks whether the first login attempt worked. A failure waits 30
                        // seconds and tries once more; a second failure falls to the outer catch,
                        // which stops the proxy.
                        bool res1 = false;
                        try
                        {
                            //Try First time. internet connection can be broken for short time
                            internalLogin(m_currentlogin, false);
                            res1 = true;
                        }
                        catch (Exception ex1)
                        {
                            LogPolicy.Report("Session 1st time revalidation Login exception:" + ex1.Message);

                            //try to login after retry
                            Thread.Sleep(30000);
                        }
                        if (!res1)
                        {
                            internalLogin(m_currentlogin, false);
                        }

                        // login Base Environment into service
                        if (m_currentEnvironment != null)
                        {
                            // Each login creates a new service instance, so the environment and
                            // project have to be applied to it again.
                            ProcessEnvironment(m_currentEnvironment);

                            if (m_currentEnvironmentDevice != null)
                            {
                                ProcessEnvironment(m_currentEnvironmentDevice);
                            }
                        }

                        if (m_currentProject != null)
                        {
                            ProcessProject(m_currentProject);
                        }
                    }
                    else
                    {
                        Stop();
                    }
                }
                catch (Exception ex)
                {
                    LogPolicy.Report("Session revalidation Login exception:" + ex.Message);
                    Stop();
                }
            }
        }

        #endregion


        /// <summary>
        /// Reports whether the peer is still connected. Poll with SelectRead and a 10 microsecond
        /// wait is true when data can be read or the connection has closed. Readable with zero
        /// bytes available therefore means closed, and that case returns false.
        /// </summary>
        public bool ClientExists()
        {
            if (m_client == null)
                return false;
            return !(m_client.Client.Poll(10, SelectMode.SelectRead) && (m_client.Client.Available == 0));
        }

        #region Request Dispatcher

        /// <summary>
        /// Sets the device position on the service from a worker thread and returns an empty reply
        /// at once. An error thrown while building the position fills the reply's error.
        /// </summary>
        protected ZaldaroPosition ProcessPosition(ZaldaroPosition command)
        {
            if (command == null) return null;

            ZaldaroPosition ret = new ZaldaroPosition();
            try
            {
                Wgs84Position pos = new Wgs84Position(command.latitude, command.longitude);
                DateTime gpsTime = DateTime.UtcNow;
                // timeUTC is read as seconds into the current UTC day, and zero means the current
                // time is used. For example, 3725 gives 01:02:05 today. Whole days in the value
                // are dropped by TimeSpan.Hours, so 90000 gives 01:00:00.
                if (command.timeUTC != 0)
                {
                    TimeSpan timeSpan = TimeSpan.FromSeconds(command.timeUTC);
                    gpsTime = new DateTime(gpsTime.Year, gpsTime.Month, gpsTime.Day, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, DateTimeKind.Utc);
                }

                ThreadPool.QueueUserWorkItem(
                       new WaitCallback((object _) =>
                       {
                           try
                           {
                               m_service.SetDeviceCurrentPosition(pos, gpsTime);
                           }
                           catch (Exception ex2)
                           {
                               ret.error = ErrorFromException(ex2);
                           }
                       })
                    );

            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Returns every user the service knows, with their profile fields. A user is marked
        /// CONNECTED when any service is logged in for them. On failure the list is emptied, so
        /// only the error is returned.
        /// </summary>
        protected ZaldaroContact ProcessContacts(ZaldaroContact command)
        {
            if (command == null) return null;

            ZaldaroContact ret = new ZaldaroContact();
            try
            {
                //prepare user info
                UserInfo[] users = m_service.GetUsersInfo();
                ZaldaroUserInfo user = null;
                foreach (UserInfo user_info in users)
                {
                    user = new ZaldaroUserInfo();
                    user.username = user_info.Login;
                    if (user_info.LoggedServices != (byte)ServiceType.eStNone)
                    {
                        user.status = zaldaro_enterprise.ZaldaroConnectionStatus.CONNECTED;
                    }
                    else
                    {
                        user.status = ZaldaroConnectionStatus.DISCONNECTED;
                    }
                    user.name = user_info.Name;
                    user.surname = user_info.Surname;
                    user.role = user_info.Role;
                    user.company = user_info.Company;

                    ret.users.Add(user);
                }

                //cache statuses
                lock (m_userStatuses)
                {
                    // Statuses are cached so GetUserConnectionStatus can answer without a service
                    // call. Entries are only overwritten until SignOut clears them.
                    foreach (ZaldaroUserInfo info in ret.users)
                    {
                        m_userStatuses[info.username] = info.status;
                    }
                }

            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
                ret.users.Clear();
            }

            return ret;
        }

        /// <summary>
        /// Returns the cached handler for a chat hash, or null when none is cached.
        /// </summary>
        public ChatHandler GetChat(uint chatHash)
        {
            if (!m_chatCache.ContainsKey(chatHash))
            {
                return null;
            }
            return m_chatCache[chatHash];
        }

        /// <summary>
        /// On a worker thread, marks each listed stored message as read and drops it from
        /// m_chatMessages; ids that are not stored are skipped. The empty reply is returned before
        /// this work runs.
        /// </summary>
        protected ZaldaroReadMessages ProcessReadMessages(ZaldaroReadMessages command)
        {
            if (command == null) return null;
            ThreadPool.QueueUserWorkItem(
                  new WaitCallback((object _) =>
                  {
                      try
                      {
                          lock (m_chatMessages)
                          {
                              foreach (ulong msgId in command.ids)
                              {
                                  if (m_chatMessages.ContainsKey(msgId))
                                  {
                                      m_chatMessages[msgId].MarkAsRead();
                                      m_chatMessages.Remove(msgId);
                                  }
                              }
                          }
                      
                      }
                      catch (Exception ex2)
                      {
                          LogPolicy.Report("Exception at ProcessReadMessages:" + ex2.Message);
                      }
                  })
            );

            return new ZaldaroReadMessages();
        }

        /// <summary>
        /// A chatID of 0 creates a chat with newRecipients and returns its hash. Otherwise the id
        /// is echoed back. The chat is left and closed only when the request adds nobody and the
        /// first left recipient is the logged-in user; other membership changes make no service
        /// call.
        /// </summary>
        protected ZaldaroChat ProcessChat(ZaldaroChat command)
        {
            if (command == null) return null;

            ZaldaroChat ret = new ZaldaroChat();

            try
            {
                if (command.chatID == 0)
                {
                    ret.chatID = internalCreateChat(command.newRecipients).GetHash();
                }
                else
                {
                    ret.chatID = command.chatID;

                    ChatHandler chat = GetChat(command.chatID);
                    if (chat != null && 
                        command.newRecipients.Count <= 0 && command.leftRecipients.Count > 0 && 
                        command.leftRecipients[0] == m_currentlogin.username)
                    {
                        chat.m_chat.Leave();
                        CloseChat(chat.GetHash());
                    }
                }
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Sends text to a cached chat. An unknown chat yields a null reply rather than an error.
        /// </summary>
        protected ZaldaroMessage ProcessMessage(ZaldaroMessage command)
        {
            if (command == null) return null;
            ZaldaroMessage ret = new ZaldaroMessage();

            try
            {
                ChatHandler chat = GetChat(command.chatID);
                if (chat == null)
                {
                    return null;
                }

                LogPolicy.Report("Chat.Say started.");
                // Text over 4096 characters is cut at the last space found by searching back from
                // index 4096, and the space stays with the piece; with no space, 4096 characters
                // are sent. For 5000 characters whose last such space is at 4000, the pieces are
                // 4001 and 999 characters. messageID ends up as the id of the last piece.
                while (command.message.Length > 4096)
                {
                    int pos = command.message.LastIndexOf(' ', 4096);
                    if (pos == -1) pos = 4095;
                    ret.messageID = chat.Say(command.message.Substring(0, pos + 1)).MessageID;
                    command.message = command.message.Substring(pos + 1);
                }
                ret.messageID = chat.Say(command.message).MessageID;
                LogPolicy.Report("Chat.Say finished.");
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Maps a project member, taking inbox_id from its user inbox.
        /// </summary>
        protected ZaldaroProjectMember CreateProjectMember(ProjectMember m)
        {
            return new ZaldaroProjectMember() { name = m.Name, inbox_id = m.UserInbox.ID, login = m.UserLogin };
        }

        /// <summary>
        /// Maps a project to its wire summary, taking inbox_id from the project inbox.
        /// </summary>
        protected ZaldaroProjectInfo CreateProjectInfo(Project prj)
        {
            return new ZaldaroProjectInfo() { name = prj.Name, inbox_id = prj.ProjectInbox.ID, id = prj.ProjectID };
        }

        /// <summary>
        /// Chooses by field. A non-zero id connects to that project and remembers the request for
        /// session revalidation. Otherwise a non-empty name creates a project, and failing both,
        /// all projects are listed. Each case fills ret.projects.
        /// </summary>
        protected ZaldaroProject ProcessProject(ZaldaroProject command)
        {
            if (command == null) return null;

            ZaldaroProject ret = new ZaldaroProject();
            try
            {
                ZaldaroProjectInfo info = null;
                if (command.id != 0)
                {
                    info = CreateProjectInfo(m_service.ConnectToProject(command.id));
                    m_currentProject = command;
                    ret.projects.Add(info);
                }
                else
                    if (command.name.Length > 0)
                    {
                        info = CreateProjectInfo(m_service.CreateProject(command.name));
                        ret.projects.Add(info);
                    }
                    else
                    {
                        Project[] prjs = m_service.GetProjects();
                        foreach (Project p in prjs)
                        {
                            info = CreateProjectInfo(p);
                            ret.projects.Add(info);
                        }
                    }
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Looks the id up in the cache under lock. On a miss it searches the inbox tree reachable
        /// from the service and caches any hit. Returns null when nothing matches.
        /// </summary>
        private Inbox GetInboxByID(UInt64 id)
        {
            Inbox i = null;
            lock (_Inboxes)
            {
                _Inboxes.TryGetValue(id, out i);
            }
            if (i == null)
            {
                i = FindInboxByID(id, m_service);
                if (i != null)
                    CacheInbox(i);
            }
            return i;
        }

        /// <summary>
        /// Adds an inbox by id, or replaces the one already cached under that id.
        /// </summary>
        private void CacheInbox(Inbox inbox)
        {
            lock (_Inboxes)
            {
                _Inboxes[inbox.ID] = inbox;
            }
        }

        /// <summary>
        /// Appends the sub-inbox id to its parent's list, creating the list on first use. An id
        /// already in the list is appended again.
        /// </summary>
        private void CacheSubInbox(Inbox inbox, Inbox subInbox)
        {
            List<ulong> subInboxes;
            lock (_InboxSubInboxes)
            {
                subInboxes = null;
                if (_InboxSubInboxes.TryGetValue(inbox.ID, out subInboxes))
                {
                    subInboxes.Add(subInbox.ID);
                }
                else
                {
                    subInboxes = new List<ulong>();
                    subInboxes.Add(subInbox.ID);
                    _InboxSubInboxes.Add(inbox.ID, subInboxes);
                }
            }
        }

        /// <summary>
        /// Depth-first search that checks the cache first, then the object's own inbox, then each
        /// sub-object in order. The first match wins, null means not found, and a null object ends
        /// that branch.
        /// </summary>
        private Inbox FindInboxByID(UInt64 id, IObjectWithInbox initInbox)
        {
            Inbox i = null;
            if (_Inboxes.TryGetValue(id, out i))
            {
                return i;
            }
            if (initInbox == null)
            {
                return null;
            }
            if (initInbox.ObjectInbox.ID == id)
            {
                return initInbox.ObjectInbox;
            }
            foreach (IObjectWithInbox subObject in initInbox.GetSubObjects())
            {
                Inbox f = FindInboxByID(id, subObject);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens every requested file and uploads them from a worker thread to each inbox that
        /// could be resolved; unresolved inbox ids are dropped. The reply returns before the
        /// upload, and upload failures are pushed as file_transfer_progress messages.
        /// </summary>
        protected ZaldaroSendFiles ProcessSendFiles(ZaldaroSendFiles command)
        {
            if (command == null) return null;
            ZaldaroSendFiles ret = new ZaldaroSendFiles();
            // Files to delete after the upload: user files flagged remove_after_success, plus any
            // temporary copies made below.
            List<string> tempFileList = new List<string>();
            ZaldaroFile file;
            string filename;
            int sep;
            int attempt;
            string path;
            try
            {
                List<Inbox> inboxes = new List<Inbox>();
                foreach (UInt64 inb in command.inboxes)
                {
                    Inbox i = GetInboxByID(inb);
                    if (i != null)
                    {
                        inboxes.Add(i);
                    }
                }

                List<ZaldaroFile> files = new List<ZaldaroFile>();
                try
                {
                    foreach (FileToSend file2send in command.files)
                    {
                        //Build path to file
                        filename = file2send.filename;
                        if (file2send.remove_after_success)
                        {
                            tempFileList.Add(filename);
                        }

                        try
                        {
                            file = new ZaldaroFile(filename);
                            // A stream that opens but cannot be read is handled like a failure to
                            // open, by falling back to a copy.
                            if (!file.FileStream.CanRead)
                            {
                                throw new Exception();
                            }
                        }
                        catch (Exception ex)
                        {
                            file = null;
                            // A file that does not exist aborts the whole request. Any other
                            // failure to open tries reading through a copy instead.
                            if (!File.Exists(filename))
                            {
                                throw new ZaldaroException(0, "Can't upload file " + filename + ": file does not exist.", ex);
                            }
                            // Copies need a backslash-separated path. Without a backslash no copy
                            // is made, and the file is left out of the upload.
                            sep = filename.LastIndexOf('\\');
                            if (sep >= 0)
                            {
                                // For C:\data\a.txt the first copy goes to
                                // C:\data\_TempCopy\a.txt. Failures to create the folder are
                                // ignored here, because the copy below then fails and moves to the
                                // next attempt.
                                path = filename.Substring(0, sep + 1) + "_TempCopy";
                                try
                                {
                                    if (!Directory.Exists(path))
                                    {
                                        Directory.CreateDirectory(path);
                                    }
                                }
                                catch (Exception )
                                {
                                }
                                // Each attempt above 0 uses a numbered subfolder, so attempt 1
                                // copies to C:\data\_TempCopy\001\a.txt. Attempts 0 through 100
                                // are tried, 101 in all, and if every one fails the file is left
                                // out.
                                attempt = 0;
                                do
                                {
                                    string temp_path = path;
                                    if ( attempt > 0)
                                    {
                                        temp_path += String.Format("\\{0:D3}", attempt);
                                        try
                                        {
                                            if (!Directory.Exists(temp_path))
                                            {
                                                Directory.CreateDirectory(temp_path);
                                            }
                                        }
                                        catch (Exception )
                                        {
                                        }
                                    }
                                    temp_path += filename.Substring(sep);
                                    try
                                    {
                                        File.Copy(filename, temp_path, true);
                                        file = new ZaldaroFile(temp_path);
                                        tempFileList.Add(temp_path);
                                        break;
                                    }
                                    catch (Exception )
                                    {
                                        ++attempt;
                                    }
                                } while (attempt <= 100);
                            }
                        }
                        // Each opened stream is registered so that its progress events can be
                        // matched to its file name.
                        if (file != null)
                        {
                            files.Add(file);
                            lock (_Streams)
                            {
                                _Streams[file.FileStream] = file;
                            }
                            file.FileStream.ProgressChanged += new EventHandler<StreamWithProgress.ProgressChangedEventArgs>(FileUpload_ProgressChanged);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // If any file fails, the files already opened are disposed and the error goes
                    // into the reply, so nothing is uploaded.
                    foreach (ZaldaroFile f in files)
                    { 
                        f.Dispose();
                    }
                    files.Clear();
                    throw ex;
                }

                ThreadPool.QueueUserWorkItem(
                       new WaitCallback((object _) =>
                       {
                           try
                           {
                               try
                               {
                                   m_service.UploadFiles(files.ToArray(), inboxes.ToArray());
                               }
                               catch (Exception ex2)
                               {
                                   tempFileList.RemoveAll(name => command.files.Exists(sent => sent.filename == name)); // not sent: keep the user's files, remove only the copies
                                   ret.error = ErrorFromException(ex2);
                                   ProtoCommand responce2 = InitProtoRequest();
                                   responce2.request.file_transfer_progress = CreateZaldaroProgress(null, ex2); 
                                   WriteToClient(responce2);
                               }
                    
                           }
                           finally
                           {
                               // Runs whether or not the upload succeeded. Files are disposed
                               // before deletion so that their streams no longer hold them.
                               foreach (ZaldaroFile f in files)
                               {
                                   f.Dispose();
                               }
                               files.Clear();
                               
                               foreach (string f in tempFileList)
                               {
                                   try
                                   {
                                       File.Delete(f);
                                       // For a copy such as C:\data\_TempCopy\001\a.txt, pos plus
                                       // marker.Length minus 1 cuts just before the trailing
                                       // backslash. That gives C:\data\_TempCopy, which is removed
                                       // together with all its numbered subfolders.
                                       string marker = "\\_TempCopy\\";
                                       int pos = f.LastIndexOf(marker);
                                       if (pos >= 0)
                                       {
                                           Directory.Delete(f.Substring(0,pos + marker.Length - 1),true);
                                       }
                                   }
                                   catch (Exception ex)
                                   {
                                       // Cleanup errors are only logged through ErrorFromException
                                       // and do not stop the remaining deletions.
                                       ErrorFromException(ex);
                                   }
                               }
                           }
                       })
                    );
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Forwards upload progress for a registered stream as an unsolicited
        /// file_transfer_progress. Throttled reports come back as null and send nothing.
        /// </summary>
        void FileUpload_ProgressChanged(object sender, StreamWithProgress.ProgressChangedEventArgs e)
        {
            try
            {
                ZaldaroProgress ZaldaroProgressInfo = CreateZaldaroProgress((StreamWithProgress)sender, e);
                if (ZaldaroProgressInfo != null)
                {
                    ProtoCommand responce = InitProtoRequest();

                    responce.request.file_transfer_progress = ZaldaroProgressInfo;

                    // // Send response to client
                    WriteToClient(responce);
                }
            }
            catch (Exception ex)
            {
                LogPolicy.Report("Exception at FileUpload_ProgressChanged:" + ex.Message);
            }
        }

        /// <summary>
        /// Works like the upload handler but fills file_import_progress, for downloads started by
        /// ProcessRecvFile.
        /// </summary>
        void FileDownload_ProgressChanged(object sender, StreamWithProgress.ProgressChangedEventArgs e)
        {
            try
            {
                ZaldaroProgress ZaldaroProgressInfo = CreateZaldaroProgress((StreamWithProgress)sender, e);
                if (ZaldaroProgressInfo != null)
                {
                    ProtoCommand responce = InitProtoRequest();

                    responce.request.file_import_progress = ZaldaroProgressInfo;
                    WriteToClient(responce);
                }
            }
            catch (Exception ex)
            {
                LogPolicy.Report("Exception at FileDownload_ProgressChanged:" + ex.Message);
            }
        }

        /// <summary>
        /// Builds an unsolicited message: the payload goes in request, and time is the current
        /// local time in ticks. Replies built in ProcessCommand use response instead and echo the
        /// client's time.
        /// </summary>
        public static ProtoCommand InitProtoRequest()
        {
            ProtoCommand responce = new ProtoCommand();
            responce.time = DateTime.Now.Ticks;
            responce.request = new ZaldaroCommand();
            return responce;
        }


        /// <summary>
        /// Writes one frame: a fixed 4-byte length prefix, then the protobuf body. Locking the
        /// stream keeps frames from worker threads, service events and the command loop from
        /// interleaving. Returns false when there is no client, the stream cannot be written, or
        /// anything throws; such errors are not logged.
        /// </summary>
        public bool WriteToClient(ProtoCommand command)
        {
            if (m_client == null) return false;
            try
            {
                NetworkStream networkStream = m_client.GetStream();
                if (networkStream.CanWrite)
                {
                    lock (networkStream)
                    {
                        Serializer.SerializeWithLengthPrefix<ProtoCommand>(networkStream, command, PrefixStyle.Fixed32);
                        networkStream.Flush();
                    }

                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Scales aValue from the range 0 to aMaxVal into 0 to aLimit using integer division, so
        /// 512 of 2048 with a limit of 1000 gives 250. A zero maximum with a zero value counts as
        /// complete and returns aLimit. A zero maximum with a non-zero value divides by 1 instead.
        /// </summary>
        private int Normalize(long aValue, long aMaxVal, int aLimit)
        {
            if (aMaxVal == 0)
            {
                if (aValue == 0)
                    return aLimit;
                else
                    aMaxVal = 1;
            }
            int val = (int)(aValue * (long)aLimit / aMaxVal);
            return val;
        }   //function Normalize

        /// <summary>
        /// Turns a stream progress event into a report in thousandths. Returns null when the stream
        /// is not registered, or when a report for it went out less than a second ago. The
        /// completing report, where BytesRead equals Length, is not throttled, carries the download
        /// path if one exists, and unregisters the stream.
        /// </summary>
        private ZaldaroProgress CreateZaldaroProgress(StreamWithProgress sender, StreamWithProgress.ProgressChangedEventArgs e)
        {
            ZaldaroProgress zaldaro=null;
            try
            {
                const int total = 1000;
                ZaldaroFile file = null;
                lock (_Streams)
                {
                    if (_Streams.TryGetValue(sender, out file))
                    {
                        if (file != null)
                        {
                            DateTime last_time = DateTime.Now;
                            // Before a stream's first report TryGetValue fails, so the first event
                            // for each stream always produces a report.
                            if (_StreamsProgressTime.TryGetValue(sender, out last_time) && e.BytesRead < e.Length)
                            {
                                if ((DateTime.Now - last_time).TotalMilliseconds < 1000)
                                {
                                    return zaldaro;
                                }
                            }
                            _StreamsProgressTime[sender] = DateTime.Now;
                            zaldaro = new ZaldaroProgress();
                            zaldaro.file = file.Name;
                            zaldaro.value = Normalize(e.BytesRead, e.Length, total);
                            zaldaro.total = total;
                            // After this point, later events for the same stream find no
                            // registration and return null.
                            if (e.BytesRead == e.Length)
                            {
                                string path;
                                if (_StreamPaths.TryGetValue(sender, out path))
                                {
                                    zaldaro.path = path;
                                }
                                _Streams.Remove(sender);
                                _StreamsProgressTime.Remove(sender);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogPolicy.Report("Exception at CreateZaldaroProgress:" + ex.Message);
            }
            return zaldaro;
        }
        /// <summary>
        /// Builds a failure report in which a value and total of -1 mark the transfer as failed.
        /// The error always comes from ex, replacing any error caught here. The file's stream is
        /// unregistered; a null file gives a report with no name.
        /// </summary>
        private ZaldaroProgress CreateZaldaroProgress(ZaldaroFile file, Exception ex)
        {
            ZaldaroProgress zaldaro = new ZaldaroProgress();
            try
            {
                if (file != null)
                {
                    zaldaro.file = file.Name;
                    lock (_Streams)
                    {
                        foreach (KeyValuePair<StreamWithProgress, ZaldaroFile> kvp in _Streams)
                        {
                            if (kvp.Value == file)
                            {
                                _Streams.Remove(kvp.Key);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                zaldaro.error = ErrorFromException(e);
            }
            zaldaro.value = -1;
            zaldaro.total = -1;
            zaldaro.error = ErrorFromException(ex);
            return zaldaro;
        }

        /// <summary>
        /// Lists the files of the requested inbox, falling back to the service's own inbox when the
        /// id is not known. Entries with id 0 and an empty name are skipped. The time is the
        /// transfer date as a short date and short time in the current culture.
        /// </summary>
        protected ZaldaroInboxFiles ProcessInboxFiles(ZaldaroInboxFiles command)
        {
            if (command == null) return null;
            ZaldaroInboxFiles ret = new ZaldaroInboxFiles();
            try
            {
                Inbox i = GetInboxByID(command.inbox_id);
                if (i == null)
                {
                    i = m_service.ObjectInbox;
                }
                if (i != null)
                {
                    ret.inbox_id = i.ID;
                    foreach (Zaldaro.BasicServicesModel.ZaldaroFileInfo file in i.ListFiles())
                    {
                        if (file.Id != 0 || file.Name.Length != 0)
                        {
                            zaldaro_enterprise.ZaldaroFileInfo fileInfo = new zaldaro_enterprise.ZaldaroFileInfo();
                            fileInfo.id = file.Id;
                            fileInfo.name = file.Name;
                            fileInfo.descr = file.Description;
                            fileInfo.ext = file.Extension;
                            fileInfo.time = file.TransferDate.ToShortDateString() + ' ' + file.TransferDate.ToShortTimeString();
                            fileInfo.type = file.Type;
                            ret.files.Add(fileInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Creates the local target first, so a bad path fails in the reply itself. The download
        /// then runs on a worker thread, copying 1 KB at a time. Progress is pushed as
        /// file_import_progress, and a failure is pushed as a -1 progress report.
        /// </summary>
        protected ZaldaroRecvFile ProcessRecvFile(ZaldaroRecvFile command)
        {
            if (command == null) return null;
            ZaldaroRecvFile ret = new ZaldaroRecvFile();
            try
            {
                FileStream fs = File.Create(command.path, 1024);
                ThreadPool.QueueUserWorkItem(
                       new WaitCallback((object _) =>
                       {
                           ZaldaroFile file = null;
                           try {
                                file = m_service.DownloadFile(command.file_id);
                                lock (_Streams)
                                {
                                    _Streams[file.FileStream] = file;
                                    _StreamPaths[file.FileStream] = command.path;
                                }
                                StreamWithProgress.ProgressChangedEventArgs read = null; // reported once written: the push with the path comes when the file is whole and closed
                                file.FileStream.ProgressChanged += (sender, e) => read = e;
                                byte[] buffer = new byte[1024];
                                int len;
                                while ((len = file.FileStream.Read(buffer, 0, buffer.Length)) > 0 )
                                {
                                    fs.Write(buffer,0,len);
                                    // Only events short of the full length are forwarded inside
                                    // the loop, so the completing report, which unregisters the
                                    // stream, is held back until after the close.
                                    if (read.BytesRead < read.Length) FileDownload_ProgressChanged(file.FileStream, read);
                                }
                                fs.Close();
                                FileDownload_ProgressChanged(file.FileStream, read);
                           }
                           catch (Exception ex2)
                           {
                               ret.error = ErrorFromException(ex2);
                               ProtoCommand responce2 = InitProtoRequest();
                               responce2.request.file_import_progress = CreateZaldaroProgress(file, ex2);
                               WriteToClient(responce2);
                           }
                           finally
                           {
                               // Closing again after success is harmless, since a FileStream may
                               // be closed more than once.
                               fs.Close();
                           }
                       })
                    );
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Builds the inbox tree recursively from the service object and caches every inbox it
        /// meets. Children of an inbox whose type is User are not visited, so user inboxes appear
        /// as leaves. Null sub-objects are skipped.
        /// </summary>
        private ZaldaroInbox BuildInbox(IObjectWithInbox obj)
        {
            ZaldaroInbox inbox = new ZaldaroInbox();
            inbox.id = obj.ObjectInbox.ID;
            inbox.name = obj.Name;
            inbox.inbox_type = obj.ObjectInbox.InboxType;
            
            CacheInbox(obj.ObjectInbox);

            if (inbox.inbox_type.CompareTo("User") != 0)
            {
                foreach (IObjectWithInbox subObj in obj.GetSubObjects())
                {
                    if (subObj != null)
                    {
                        ZaldaroInbox subInbox = BuildInbox(subObj);
                        inbox.subInboxes.Add(subInbox);                        
                    }
                }
            }
            return inbox;
        }

        /// <summary>
        /// Returns the full inbox tree. A SessionException with code 10010 gives an inbox with id
        /// 0, an empty name and an empty type, and no error. Other failures return the error.
        /// </summary>
        protected ZaldaroInbox ProcessInbox(ZaldaroInbox command)
        {
            if (command == null) return null;
            ZaldaroInbox ret;
            try
            {
                ret = BuildInbox(m_service);
            }
            catch (Exception ex)
            {
                ret = new ZaldaroInbox();
                if (ex is SessionException && (ex as SessionException).Code == 10010)
                {
                    ret.id = 0;
                    ret.name = "";
                    ret.inbox_type = "";
                }
                else
                {
                    ret.error = ErrorFromException(ex);
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps an exception to the wire error type, checking the more specific Zaldaro types
        /// inside their base branches. For Zaldaro exceptions, error_code is the exception's own
        /// code. Other exceptions become eRPCError, with the hash code of the exception object as
        /// error_code. Every mapping is logged, and the D format prints the type as its numeric
        /// value.
        /// </summary>
        protected ZaldaroErrorDescribtion ErrorFromException(Exception ex)
        {
            ZaldaroErrorDescribtion err = new ZaldaroErrorDescribtion();
            if (ex is ZaldaroException)
            {
                if (ex is ZaldaroServerException)
                {
                    if (ex is SessionException)
                        err.errorType = ZaldaroErrorDescribtion.ErrorType.eSessionError;
                    else if (ex is SessionTerminatedException)
                        err.errorType = ZaldaroErrorDescribtion.ErrorType.eSessionTerminatedError;
                    else if (ex is ServerInternalErrorException)
                        err.errorType = ZaldaroErrorDescribtion.ErrorType.eServerInternalError;
                    else if (ex is SaleForceException)
                    {
                        if (ex is SaleForceOperationException)
                            err.errorType = ZaldaroErrorDescribtion.ErrorType.eSaleForceOperationError;
                        else if (ex is SaleForceAccessException)
                            err.errorType = ZaldaroErrorDescribtion.ErrorType.eSaleForceAccessError;
                        else
                            err.errorType = ZaldaroErrorDescribtion.ErrorType.eSaleForceError;
                    }
                    else if (ex is ParameterException)
                        err.errorType = ZaldaroErrorDescribtion.ErrorType.eParameterError;
                    else if (ex is RoleException)
                        err.errorType = ZaldaroErrorDescribtion.ErrorType.eRoleError;
                    else
                        err.errorType = ZaldaroErrorDescribtion.ErrorType.eServerError;
                }
                else if (ex is ZaldaroCommunicationTimeoutException)
                    err.errorType = ZaldaroErrorDescribtion.ErrorType.eServerError;
                else if (ex is NotLoggedException)
                    err.errorType = ZaldaroErrorDescribtion.ErrorType.eNotLoggedError;
                else if (ex is ZaldaroClientException)
                    err.errorType = ZaldaroErrorDescribtion.ErrorType.eInternetConnectionError;
                else
                    err.errorType = ZaldaroErrorDescribtion.ErrorType.eUndefinedError;
                err.error_code = (int)((ZaldaroException)ex).Code;
                err.message = ex.Message;
            }
            else
            {
                err.errorType = ZaldaroErrorDescribtion.ErrorType.eRPCError;
                err.message = ex.Message;
                err.error_code = ex.GetHashCode();
            }
            LogPolicy.Report(string.Format("error {0:D}[type {1:D}]: ", err.error_code, err.errorType) + err.message);
            
            return err;
        }

        /// <summary>
        /// Only the RelayOnly SDK mode is told apart; every other mode is reported as Full.
        /// </summary>
        private zaldaro_enterprise.ZaldaroServiceMode GetZaldaroServiceMode()
        {
            string info = "";
            SDKMode mode = m_service.GetSDKMode(info);

            if (mode == SDKMode.eSDKModeRelayOnly)
                return zaldaro_enterprise.ZaldaroServiceMode.RelayOnly;
            else
                return zaldaro_enterprise.ZaldaroServiceMode.Full;
        }

        /// <summary>
        /// Logs in, then fills the reply with the mode and the logged-in user's profile. The mode
        /// is also written into command before command becomes m_currentlogin, because
        /// filterEventsBySDKMode and the relay helpers read the mode from there. On failure,
        /// m_currentlogin keeps its previous value and the reply says DISCONNECTED.
        /// </summary>
        protected ZaldaroLogin ProcessLogin(ZaldaroLogin command, bool disconnectExisting)
        {
            if (command == null) return null;

            ZaldaroLogin ret = new ZaldaroLogin();
            ret.username = command.username;
            ret.service = command.service;
            try
            {
                internalLogin(command, disconnectExisting);

                command.mode = ret.mode = GetZaldaroServiceMode();

                ZaldaroUserInfo user = new ZaldaroUserInfo();
                user.company = m_service.LoggedUserInfo.Company;
                user.name = m_service.LoggedUserInfo.Name;
                user.role = m_service.LoggedUserInfo.Role;
                user.surname = m_service.LoggedUserInfo.Surname;
                user.username = m_service.LoggedUserInfo.Login;
                ret.status = user.status = zaldaro_enterprise.ZaldaroConnectionStatus.CONNECTED;
                ret.user_info = user;

                m_currentlogin = command;
                // internalLogin already filtered events, but with the previous login's mode or
                // with none. This call applies the mode just obtained.
                filterEventsBySDKMode();
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
                ret.status = zaldaro_enterprise.ZaldaroConnectionStatus.DISCONNECTED;
            }

            return ret;
        }

        /// <summary>
        /// Runs once per login, after the client first gets an inbox reply. Unread history is
        /// collected on a worker thread, and each message is handed to its chat handler.
        /// </summary>
        private void SendUnreadMessages()
        {
            if (!m_bSendUnreadMessages) return;
            m_bSendUnreadMessages = false;
            if (m_service.GetUnreadChatMsgCount() > 0)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(
                   new WaitCallback((object _) => {
                       try
                       {
                           List<KeyValuePair<ChatHandler, InChatMessage>> unread_msgs = GetUnreadMessageList();
                           foreach (KeyValuePair<ChatHandler, InChatMessage> k in unread_msgs)
                           {
                               if (k.Key != null)
                               {
                                   k.Key.Chat_OnMessage(k.Value);
                               }
                           }
                       }
                       catch (Exception ex)
                       {
                           LogPolicy.Report("Exception at SendUnreadMessages:" + ex.Message);
                       }
                   }));
            }
        }

        /// <summary>
        /// Collects unread messages chat by chat, walking each history from last to first and
        /// inserting at the front, so each chat's messages keep history order. The whole list is
        /// then sorted with ByDateTimeComparer. A chat missing from the cache is created from its
        /// attendants, minus the logged-in user, plus the sender of its last message, and the
        /// client is told who joined.
        /// </summary>
        protected List<KeyValuePair<ChatHandler, InChatMessage>> GetUnreadMessageList()
        {
            List<KeyValuePair<ChatHandler, InChatMessage>> queuedMessages = new List<KeyValuePair<ChatHandler, InChatMessage>>();
            foreach (KeyValuePair<Chat, ChatHistoryEvent[]> kvp in m_service.GetUnreadChatMessageHistory())
            {
                ChatHandler chat = null;
                for (int i = kvp.Value.Length - 1; i >= 0; i--)
                {
                    ChatHistoryEvent chatEvent = kvp.Value[i];
                    if (chatEvent is ChatHistoryEventMessage)
                    {
                        try
                        {
                            InChatMessage message = (chatEvent as ChatHistoryEventMessage).Message;
                            if (chat == null)
                            {
                                List<string> atts = new List<string>(kvp.Key.Attendants);
                                int idx = atts.IndexOf(m_service.LoggedUserInfo.Login);
                                if (idx != -1) atts.RemoveAt(idx);
                                atts.Add(message.Message.Sender.Username);
                                // The chat cache key is the service chat id cast to uint.
                                uint hash = (uint)kvp.Key.ID;
                                chat = GetChat(hash);
                                if (chat == null)
                                {
                                    chat = internalCreateChat(atts);
                                    if (chat != null)
                                    {
                                        NotifyChatChanges(chat.GetHash(), null, atts.ToArray());
                                    }
                                }
                            }
                            // A message whose handling throws is logged and left out, and the
                            // other messages of that history are still queued.
                            queuedMessages.Insert(0, new KeyValuePair<ChatHandler, InChatMessage>(chat, message));
                        }
                        catch (Exception ex)
                        {
                            LogPolicy.Report("Exception at GetUnreadMessageList:" + ex.Message);
                        }
                    }
                }
            }
            if (queuedMessages.Count > 0)
            {
                queuedMessages.Sort(new ByDateTimeComparer());
            }
            return queuedMessages;
        }

        /// <summary>
        /// Creates a service chat for the recipients and caches its handler. Dictionary.Add throws
        /// if a handler with the same hash is already cached.
        /// </summary>
        protected ChatHandler internalCreateChat(List<string> recipients)
        {
            LogPolicy.Report("Zaldaro.CreateChat started.");
            ChatHandler ret = new ChatHandler(this, m_service.CreateChat(recipients.ToArray()), m_service.SessionInfo);
            LogPolicy.Report("Zaldaro.CreateChat finished.");
 
            m_chatCache.Add(ret.GetHash(), ret);
            return ret;
        }

        /// <summary>
        /// In RelayOnly mode, detaches the chat, user status, device, real-time and project
        /// handlers. Session-alive and relay session events stay attached. Nothing is attached back
        /// here, because the next login builds a new service.
        /// </summary>
        private void filterEventsBySDKMode()
        {
            if (m_currentlogin != null)
            {
                zaldaro_enterprise.ZaldaroServiceMode mode = m_currentlogin.mode;
                if (mode == zaldaro_enterprise.ZaldaroServiceMode.RelayOnly)
                {
                    m_service.OnUserStathusChanged -= new ZaldaroBasicService.OnUserStathusChangedDelegate(Service_OnUserStathusChanged);
                    m_service.OnNewChat -= new ZaldaroBasicService.OnNewChatDelegate(Service_OnNewChat);
                    m_service.OnDeviceStatusChange -= new ZaldaroSurveyService.DeviceStatusChangeDelegate(OnDeviceStatusChange);
                    m_service.OnRealTimeStartRequest -= new ZaldaroSurveyService.RealTimeStartRequestDelegate(OnRealTimeStart);
                    m_service.OnRealTimeStopRequest -= new ZaldaroSurveyService.RealTimeStopRequestDelegate(OnRealTimeStop);
                    m_service.OnProjectCreated -= new ZaldaroSurveyService.ProjectCreatedDelegate(OnProjectSetChanged);
                    m_service.OnProjectDeleted -= new ZaldaroSurveyService.ProjectDeletedDelegate(OnProjectSetChanged);
                }
            }
        }

        /// <summary>
        /// Order matters here. SignOut detaches from the old service and clears the caches,
        /// ResetEvents then creates and wires a new service, and only then is Login called. Because
        /// every login makes a new instance, anything applied to the previous service must be
        /// applied again.
        /// </summary>
        protected void internalLogin(ZaldaroLogin aLogin, bool disconnectExisting)
        {
            SignOut();
            ResetEvents();

            m_service.Login(aLogin.username, aLogin.password, GetServiceType(aLogin.service), disconnectExisting);

            filterEventsBySDKMode();
            // Arms the one-shot unread push for this login.
            m_bSendUnreadMessages = true;
        }    
        
        /// <summary>
        /// Unknown client service types map to eStNone.
        /// </summary>
        public Zaldaro.BasicServicesModel.ServiceType GetServiceType(ZaldaroServiceType zaldaroType)
        {
            switch (zaldaroType)
            {
                case ZaldaroServiceType.Field:
                    return Zaldaro.BasicServicesModel.ServiceType.eStField;                    
                case ZaldaroServiceType.Office:
                    return Zaldaro.BasicServicesModel.ServiceType.eStOffice;
                case ZaldaroServiceType.Enterprise:
                    return Zaldaro.BasicServicesModel.ServiceType.eStEnterprise; 
                default:
                    return Zaldaro.BasicServicesModel.ServiceType.eStNone;                    
            }
        }

        /// <summary>
        /// Entry point for logging out on a pool thread. The state must be the service to log out;
        /// a null service is ignored, and failures are only logged.
        /// </summary>
        static private void ThreadZaldaroLogout(Object stateInfo)
        {
            try
            {
                ZaldaroBasicService service = (ZaldaroBasicService)stateInfo;
                if (service != null)
                    service.Logout();
            }
            catch (Exception ex)
            {
                LogPolicy.Report("ThreadZaldaroLogout exception: " + ex.Message);
            }
        }


        /// <summary>
        /// Clears local session state at once and logs the current service out on a pool thread, so
        /// the reply does not wait for the server.
        /// </summary>
        protected ZaldaroLogout ProcessLogout(ZaldaroLogout command)
        {
            if (command == null) return null;
            ZaldaroLogout ret = new ZaldaroLogout();
            try
            {
                // SignOut from previous session if we have them.
                SignOut();
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadZaldaroLogout), m_service);
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Uploads the given file to the service as a logs dump, waiting for the upload to end
        /// before replying.
        /// </summary>
        protected ZaldaroSupportInfo ProcessSupportInfo(ZaldaroSupportInfo command)
        {
            if (command == null) return null;
            ZaldaroSupportInfo ret = new ZaldaroSupportInfo();

            try
            {
                ZaldaroFile dump = new ZaldaroFile(command.filename);
                m_service.UploadTechInfo(dump, DumpType.eLogsDump);
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }


        /// <summary>
        /// Forwards a real-time data package on a worker thread. The reply is returned before
        /// sending, with turned_on reflecting whether a remote session currently has real time on.
        /// </summary>
        protected ZaldaroRealTime ProcessRealTime(ZaldaroRealTime command)
        {
            if (command == null) return null;
            ZaldaroRealTime ret = new ZaldaroRealTime();
            ret.turned_on = (m_realTimeInitiator != null);

            ThreadPool.QueueUserWorkItem(
                   new WaitCallback((object _) =>
                   {
                       try
                       {
                           m_service.SendRTData(command.package);
                       }
                       catch (Exception ex)
                       {
                           ret.error = ErrorFromException(ex);
                       }
                   })
                );
            return ret;
        }

        /// <summary>
        /// Describes a caster for the client. The host is trimmed of whitespace and then of leading
        /// and trailing X characters. Data streams are indexed by mountpoint, and only mountpoints
        /// that have a stream are listed.
        /// </summary>
        protected ZaldaroNTRIPCaster createRelayCasterToZaldaroMountPoints(RelayCaster caster, RelayDataStream[] dataStreams)
        {
            ZaldaroNTRIPCaster ret = new ZaldaroNTRIPCaster();
            ret.identifier = caster.Identifier;
            ret.host = caster.Host.Trim();
            ret.host = ret.host.Trim('X');
            ret.port = caster.Port;
            ret.fallbackHost = caster.FallbackHost;
            ret.fallbackPort = caster.FallbackPort;

            Dictionary<string, RelayDataStream> dict = new Dictionary<string, RelayDataStream>();
            foreach (RelayDataStream rds in dataStreams)
            {
                LogPolicy.Report(string.Format("data stream {0} age [{1}] id[{2}]",
                    rds.Mountpoint, rds.CorrectionDataAge, rds.Identifier));
                // A duplicate mountpoint makes Add throw, and the later stream then replaces the
                // kept one only if its CorrectionDataAge is not negative. With ages -1 then 5 for
                // MP1, the second stream is kept; with 5 then -1, the first one stays.
                try{
                    dict.Add(rds.Mountpoint, rds);
                }
                catch (Exception ){
                    if (rds.CorrectionDataAge >= 0)
                        dict[rds.Mountpoint] = rds;
                }
            }

            RelayDataStream found;
            foreach (MountPoint mp in caster.Mountpoints)
            {
                found = null;
                if (dict.TryGetValue(mp.Name,out found))
                    ret.mountpoints.Add(createZaldaroMountPoint(mp, found));
            }

            return ret;
        }


        /// <summary>
        /// Copies the mountpoint settings and stream details. The position is included only when a
        /// login exists and its mode is not RelayOnly.
        /// </summary>
        private ZaldaroMountPoint createZaldaroMountPoint(MountPoint data, RelayDataStream stream)
        {
            ZaldaroMountPoint ret = new ZaldaroMountPoint();
            ret.id = data.Identifier;
            ret.name = data.Name;
            ret.format = data.Format;
            ret.Nmea = data.Nmea;
            ret.user = data.User;
            ret.password = data.Password;
            ret.carrier = stream.Carrier;
            ret.formatDetails = stream.FormatDetails;
            ret.navSystem = stream.NavSystem;
            ret.country = stream.Country;
            ret.correctionDataAge = stream.CorrectionDataAge;
            if (stream.Position != null)
            {
                if (m_currentlogin != null && m_currentlogin.mode != zaldaro_enterprise.ZaldaroServiceMode.RelayOnly)
                {
                    ret.position = new ZaldaroPosition();
                    ret.position.latitude = stream.Position.Latitude;
                    ret.position.longitude = stream.Position.Longitude;
                }
            }
            return ret;
        }
        /// <summary>
        /// Converts a client stream description to the service type. Identifier falls back to the
        /// mountpoint name when id is null, the position passes through GetWGS84PositionForRelay,
        /// and enum fields are cast by numeric value.
        /// </summary>
        private RelayDataStream createRelayDataStream(ZaldaroRelayStream relayStream)
        {
            return new RelayDataStream()
            {
                Identifier = relayStream.id==null? relayStream.mountpointName:relayStream.id,
                Mountpoint = relayStream.mountpointName,
                Position = GetWGS84PositionForRelay(relayStream.position.latitude, relayStream.position.longitude),
                CorrectionDataAge = relayStream.correctionDataAge,
                Format = relayStream.format,
                FormatDetails = relayStream.formatDetails,
                Authentication = (AuthenticationType)relayStream.authentication,
                Bitrate = relayStream.bitrate,
                Carrier = relayStream.carrier,
                ComprEncryp = relayStream.comprEncryp,
                Country = relayStream.country,
                Fee = (FeeType)relayStream.fee,
                Generator = relayStream.generator,
                NavSystem = relayStream.navSystem,
                Network = relayStream.network,
                Nmea = relayStream.Nmea,
                Solution = relayStream.solution
            };
        }
        /// <summary>
        /// Reverse mapping. Position must not be null, because its coordinates are always read.
        /// </summary>
        private ZaldaroRelayStream createZaldaroRelayStream(RelayDataStream relayStream)
        {
            ZaldaroRelayStream ret = new ZaldaroRelayStream();
            ret.id = relayStream.Identifier;
            ret.mountpointName = relayStream.Mountpoint;
            ret.position = new ZaldaroPosition();
            ret.position.latitude = relayStream.Position.Latitude;
            ret.position.longitude = relayStream.Position.Longitude;
            ret.correctionDataAge = relayStream.CorrectionDataAge;
            ret.format = relayStream.Format;
            ret.formatDetails = relayStream.FormatDetails;
            ret.authentication = (MountPointAuthenticationType)relayStream.Authentication;
            ret.bitrate = relayStream.Bitrate;
            ret.carrier = relayStream.Carrier;
            ret.comprEncryp = relayStream.ComprEncryp;
            ret.country = relayStream.Country;
            ret.fee = (MountPointFeeType)relayStream.Fee;
            ret.generator = relayStream.Generator;
            ret.navSystem = relayStream.NavSystem;
            ret.network = relayStream.Network;
            ret.Nmea = relayStream.Nmea;
            ret.solution = relayStream.Solution;
            ret.correctionDataAge = relayStream.CorrectionDataAge;
            return ret;
        }

        /// <summary>
        /// Forgets the pending relay server session and stops the server session on the service.
        /// Returns the exception it met, or null when the stop raised no error. Errors are logged,
        /// not thrown.
        /// </summary>
        protected Exception StopRelaySessions()
        {
            relayServerSessionData = null;
            Exception ret = null;
            try {  
                m_service.StopRelayServerSession(); 
            }catch (Exception ex1){
                ErrorFromException(ex1);
                ret = ex1;
            }
            if (ret != null){
                try{ 
                    m_service.StopRelayClientSession(); 
                }catch (Exception ex1){
                    ErrorFromException(ex1);
                    ret = ex1;
                }
            }
            return ret;
        }

        /// <summary>
        /// Hides the position in RelayOnly mode by sending 0,0. It requires a login, because
        /// m_currentlogin is read without a null check.
        /// </summary>
        private Wgs84Position GetWGS84PositionForRelay(double lat, double lon)
        {
            if (m_currentlogin.mode == zaldaro_enterprise.ZaldaroServiceMode.RelayOnly)
            {
                return new Wgs84Position(0, 0);
            }
            else
            {
                return new Wgs84Position(lat, lon);
            }
        }

        /// <summary>
        /// Stops any running relay sessions first, then starts a client session near the requested
        /// position and describes every caster returned. Errors not raised by the Zaldaro layer get
        /// a generic connection message.
        /// </summary>
        protected ZaldaroMountPoints ProcessStartRelayClient(ZaldaroMountPoints command)
        {
            StopRelaySessions();
            ZaldaroMountPoints ret = new ZaldaroMountPoints();
            try
            {   
                foreach (RelayCaster caster in m_service.StartRelayClientSession(GetWGS84PositionForRelay(command.requestPosition.latitude, command.requestPosition.longitude)))
                {
                        ret.casters.Add(createRelayCasterToZaldaroMountPoints(caster,
                                 m_service.GetRelayDataStreams(caster.Identifier)));
                }
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
                if (ret.error.errorType == ZaldaroErrorDescribtion.ErrorType.eRPCError)
                {
                    ret.error.message = "Internal error. Please check the internet connection.";
                }
            }
            return ret;
        }

        /// <summary>
        /// Handles one of four cases, checked in this order. A request position starts a relay
        /// client session on a worker thread and pushes the casters as an unsolicited message. A
        /// single data stream with a position starts a relay server session and keeps it for
        /// activation. A single caster lists its data streams, and a non-empty
        /// activateMountPointName activates the kept session.
        /// </summary>
        protected ZaldaroMountPoints ProcessMountpoints(ZaldaroMountPoints command)
        {
            if (command == null) return null;
            ZaldaroMountPoints ret = new ZaldaroMountPoints();
            try
            {
                if (command.requestPosition != null)
                {
                    // The reply to this request stays empty; the mountpoints arrive in the later
                    // push.
                    System.Threading.ThreadPool.QueueUserWorkItem(
                        new WaitCallback((object _) => 
                        { 
                            try
                            {
                                ProtoCommand responce2 = InitProtoRequest();

                                responce2.request.mountpoints = ProcessStartRelayClient(command);
                                WriteToClient(responce2);
                            }
                            catch (Exception ex2)
                            {
                                ret.error = ErrorFromException(ex2);
                            }
                        })
                    );
                }
                else if (command.dataStreams.Count == 1 && command.dataStreams[0].position != null)
                {
                    StopRelaySessions();
                    RelayCaster casterCopy = m_service.InitRelayServerSession(GetWGS84PositionForRelay(command.dataStreams[0].position.latitude, command.dataStreams[0].position.longitude), createRelayDataStream(command.dataStreams[0]));
                    ret.casters.Add(createRelayCasterToZaldaroMountPoints(casterCopy, casterCopy.DataStreams));
                    relayServerSessionData = casterCopy;
                }
                else 
                    if (command.casters.Count == 1)
                    {
                        foreach (RelayDataStream stream in m_service.GetRelayDataStreams(command.casters[0].identifier))
                        {
                            ret.dataStreams.Add(createZaldaroRelayStream(stream));
                        }
                    }
                else 
                    if (command.activateMountPointName.Length > 0)
                    {
                        // Activation needs a kept session with exactly one mountpoint. That
                        // mountpoint is renamed to the activated name and reported with refreshed
                        // streams. The kept session is then discarded, so a second activation
                        // throws.
                        if (relayServerSessionData != null && relayServerSessionData.Mountpoints.Length == 1)
                        {
                            lock (relayServerSessionData)
                            {
                                m_service.ActivateRelayServerSession(command.activateMountPointName);

                                relayServerSessionData.DataStreams = m_service.GetRelayDataStreams(relayServerSessionData.Identifier);
                                relayServerSessionData.Mountpoints[0].Name = command.activateMountPointName;
                                ret.casters.Add(createRelayCasterToZaldaroMountPoints(relayServerSessionData, relayServerSessionData.DataStreams));

                                //kill cached data
                                relayServerSessionData = null;
                            }
                        }
                        else
                        {
                            throw (new Exception("Unable to activate Base Mountpoint due it was not initialized or cached data corrupted."));
                        }
                    }
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Handles two kinds of request. When devices are present with no application and no
        /// machine, it is a device report, and the first device is attached or detached on a worker
        /// thread according to its state. Anything else sets the session info from the first
        /// device, the application, the machine and the local OS version.
        /// </summary>
        protected ZaldaroEnvironment ProcessEnvironment(ZaldaroEnvironment command)
        {
            if (command == null) return null;
            ZaldaroEnvironment ret = new ZaldaroEnvironment();
            try
            {
                DeviceInfo device = new DeviceInfo(); 
                if (command.devices != null && command.devices.Count > 0)
                {
                    device = new DeviceInfo(command.devices[0].name
                        , command.devices[0].id
                        , command.devices[0].SN
                        , command.devices[0].name
                        , command.devices[0].type
                        , command.devices[0].FW_version
                        , command.devices[0].HW_revision
                    );
                }
                ApplicationInfo app = new ApplicationInfo();
                if ( ( command.devices != null ) && ( command.application == null ) && ( command.machine == null ) )
                {
                    ThreadPool.QueueUserWorkItem(
                        new WaitCallback((object _) =>
                        {
                            try
                            {
                                if (command.devices[0].state == ZaldaroDeviceState.Connected)
                                {
                                    m_service.AttachLocalizationDevice(device, command.devices[0].integrated);
                                }
                                else
                                {
                                    m_service.DetachLocalizationDevice(device);
                                }
                            }
                            catch (Exception ex2)
                            {
                                ret.error = ErrorFromException(ex2);
                            }
                        })
                    );

                    //markup
                    // 'Save device settings
                    m_currentEnvironmentDevice = (command.devices[0].state == ZaldaroDeviceState.Connected) ? command : null;
                }
                else
                {
                    if (command.application != null)
                    {
                        // The version string joins serial and version, so sn A1 with version 2.0
                        // gives A1 ver.2.0.
                        app = new ApplicationInfo(command.application.name, command.application.sn + " ver." + command.application.version);
                    }
                    ComputerInfo computer = new ComputerInfo();
                    if (command.machine != null)
                    {
                        computer = new ComputerInfo(command.machine.id, command.machine.type, command.machine.HW_revision);
                    }
                    OperatingSystem os = System.Environment.OSVersion;
                    String SPinfo = "";
                    // OSVersionInfo gets the build, major and minor numbers of the running OS,
                    // then 0, the platform as a number, and an empty service pack text.
                    OSVersionInfo osVersion = new OSVersionInfo((uint)os.Version.Build, (uint)os.Version.Major, (uint)os.Version.Minor, 0, (uint)os.Platform, SPinfo);

                    m_service.SetSessionInfo(device, computer, app, osVersion);

                    //markup
                    m_currentEnvironment = command;
                    // After new session info is set, the remembered connected device goes through
                    // the device branch again.
                    if (m_currentEnvironmentDevice != null)
                    {
                        ProcessEnvironment(m_currentEnvironmentDevice);
                    }
                }
            }
            catch (Exception ex)
            {
                ret.error = ErrorFromException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Dispatches on the first non-null field in the order below, so a request carrying several
        /// payloads runs only the first. The reply carries the same time value as the request, and
        /// unknown requests get no reply. After an inbox reply is written, pending unread messages
        /// are pushed, which makes an inbox request their trigger after each login.
        /// </summary>
        protected void ProcessCommand(ZaldaroCommand command, long timeID)
        {
            ProtoCommand responce = new ProtoCommand();
            responce.time = timeID;
            responce.response = new ZaldaroCommand();
            if (command.position != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroPosition started.");
                responce.response.position = ProcessPosition(command.position);
            }
            else if (command.real_time != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroRealTime started.");
                responce.response.real_time = ProcessRealTime(command.real_time);
            }
            else if (command.message != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroMessage started.");
                responce.response.message = ProcessMessage(command.message);
            }
            else if (command.chat != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroChat started.");
                responce.response.chat = ProcessChat(command.chat);
            }
            else if (command.read_messages != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroReadMessages started.");
                responce.response.read_messages = ProcessReadMessages(command.read_messages);
            }
            else if (command.send_files != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroSendFiles started.");
                responce.response.send_files = ProcessSendFiles(command.send_files);
            }
            else if (command.inbox_files != null)
            {
                LogPolicy.Report("ProcessCommand ProcessInboxFiles started.");
                responce.response.inbox_files = ProcessInboxFiles(command.inbox_files);
            }
            else if (command.recv_file != null)
            {
                LogPolicy.Report("ProcessCommand ProcessRecvFile started.");
                responce.response.recv_file = ProcessRecvFile(command.recv_file);
            }
            else if (command.contacts != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroContacts started.");
                responce.response.contacts = ProcessContacts(command.contacts);
            }
            else if (command.mountpoints != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroMountpoints started.");
                responce.response.mountpoints = ProcessMountpoints(command.mountpoints);
            }
            else if (command.environment != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroEnvironment started.");
                responce.response.environment = ProcessEnvironment(command.environment);
            }
            else if (command.project != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroProject started.");
                responce.response.project = ProcessProject(command.project);
            }
            else if (command.inbox != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroInbox started.");
                responce.response.inbox = ProcessInbox(command.inbox);
            }
            else if (command.login != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroLogin started.");
                // Client logins always pass disconnectExisting as true.
                responce.response.login = ProcessLogin(command.login, true);
            }
            else if (command.logout != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroLogout started.");
                responce.response.logout = ProcessLogout(command.logout);
            }
            else if (command.support_info != null)
            {
                LogPolicy.Report("ProcessCommand ZaldaroSupportInfo started.");
                responce.response.support_info = ProcessSupportInfo(command.support_info);
            }
            else
            {
                return;
            }
            LogPolicy.Report("ProcessCommand finished.");

            if (responce.response != null)
            {
                WriteToClient(responce);
                if (responce.response.inbox != null)
                {
                    SendUnreadMessages();
                }
            }
        }

        #endregion

        #region Client, job & constructor

        /// <summary>
        /// Keeps the socket, sets up empty caches, and calls Start last, once every field that Job
        /// and the handlers use is ready.
        /// </summary>
        public BaseServiceProxy(TcpClient my_client)
        {
            m_client = my_client;

            m_currentlogin = null;
            m_currentEnvironment = null;
            m_currentEnvironmentDevice = null;
            m_currentProject = null;
            m_bSendUnreadMessages = false;

            m_chatMessages = new Dictionary<ulong, InChatMessage>();
            m_userStatuses = new Dictionary<string, ZaldaroConnectionStatus>();
            m_chatCache = new Dictionary<uint, ChatHandler>();

            Start();
        }

        /// <summary>
        /// Reads frames until m_StopJob is set or the peer goes away. It then closes the socket,
        /// clears session state and logs out in the background.
        /// </summary>
        protected override void Job()
        {
            if (m_client == null)
                return;

            NetworkStream inStream = m_client.GetStream();
            try
            {
                while (!m_StopJob)
                {
                    // DataAvailable does not block. With nothing to read, the loop checks the
                    // connection and sleeps 100 ms, so an idle client is polled about ten times a
                    // second.
                    if ( inStream.DataAvailable )  
                    {
                        ProtoCommand command = null;
                        try
                        {
							command = Serializer.DeserializeWithLengthPrefix<ProtoCommand>(inStream, PrefixStyle.Fixed32);
                        }
                        catch (ProtoException ex)
                        {
                            LogPolicy.Report("cann't deserialize proto packet: "+ex.Message);
                            // An unreadable frame leaves the stream out of step with the length
                            // prefixes, so the exception ends the loop and the connection.
                            throw ;
                        }

                        if (command.request != null)
                        {
                            try
                            {
								// Errors in one command are logged, and the loop continues with
								// the next frame.
								ProcessCommand(command.request, command.time);
							}
                            catch (Exception ex)
                            {
								LogPolicy.Report("cann't deserialize proto packet: "+ ex.Message);
							}
						}
                    }
                    else
                        if (ClientExists())
                            System.Threading.Thread.Sleep(100);
                        else
                            m_StopJob = true;
                }
            }
            catch (Exception)
            {
                LogPolicy.Report("Exception in socket protocol -> closed: " + m_client.Client.RemoteEndPoint.ToString());
            }

            try
            {
                // We're done with this client, close connection
                m_client.Client.Shutdown(SocketShutdown.Both);
                m_client.Close();
            }
            catch(Exception ex)
            {
                LogPolicy.Report("Exception on socket closure: "+ex.Message);
            }

            // Clears session state and logs the service out on a pool thread, whether the loop
            // ended normally or by an exception.
            try
            {
                // SignOut from previous session if we have them.
                SignOut();
                ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadZaldaroLogout), m_service);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pushes a one-user contacts update when another user's status changes and caches the new
        /// status. Events about the logged-in user are ignored, and any failure is swallowed.
        /// </summary>
        private void Service_OnUserStathusChanged(DateTime Timestamp, SessionInfo UserSession, bool Online, DateTime UTCTimestamp)
        {
            try
            {
                if ( UserSession.Username == m_currentlogin.username )
                    return;

                ProtoCommand responce = InitProtoRequest();
                ZaldaroContact contacts = new ZaldaroContact();
                ZaldaroUserInfo user = new ZaldaroUserInfo();
                user.status = Online ?
                    ZaldaroConnectionStatus.CONNECTED : ZaldaroConnectionStatus.DISCONNECTED;
                user.username = UserSession.Username;

                contacts.users.Add(user);

                //cache statuses
                lock (m_userStatuses)
                {
                    m_userStatuses[user.username] = user.status;
                }

                responce.request.contacts = contacts;

                // // Send response to client
                WriteToClient(responce);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Answers from the status cache; users never seen count as DISCONNECTED.
        /// </summary>
        public ZaldaroConnectionStatus GetUserConnectionStatus(String user)
        {
            try
            {
                ZaldaroConnectionStatus status;
                lock (m_userStatuses)
                {
                    if (m_userStatuses.TryGetValue(user, out status))
                    {
                        return status;
                    }
                }
            }
            catch (Exception)
            {
            }
            return ZaldaroConnectionStatus.DISCONNECTED;
        }

        /// <summary>
        /// Wraps a chat started elsewhere. A hash of 0 means the handler is not cached. An existing
        /// handler with the same hash is signed out and replaced, and the client is told the
        /// attendants other than the logged-in user.
        /// </summary>
        private void Service_OnNewChat(Chat chat)
        {
            ChatHandler newHandler = new ChatHandler(this, chat, m_service.SessionInfo);
            uint chatHash = newHandler.GetHash();
            if (chatHash != 0)
            {
                ChatHandler oldHandler = null;
                if (m_chatCache.TryGetValue(chatHash, out oldHandler))
                {
                    oldHandler.SignOut();
                }
                m_chatCache[chatHash] = newHandler;
                try
                {
                    List<string> attendees = new List<string>();
                    foreach (string attendee in chat.Attendants)
                    {
                        if (attendee != m_currentlogin.username)
                        {
                            attendees.Add(attendee);
                        }
                    }
                    NotifyChatChanges(newHandler.GetHash(), null, attendees.ToArray());
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion 
    }

}
