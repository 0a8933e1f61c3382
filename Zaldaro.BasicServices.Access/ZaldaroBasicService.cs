/*
 * Builds the service from a config file beside this assembly, which names a proxy assembly; the
 * session, chat and file transfer proxies are created from it. Login and Logout manage a session
 * ID guarded by _SessionLocker, with UInt64.MaxValue meaning no session, and server wrappers read
 * it through GetSessionIDIfLogged. While a session is open, a timer sends a heartbeat after each
 * full interval with no other calls, since wrappers restart it via NotifySessionTimer. Chat
 * notifications are routed into the _Chats table, which CreateChat and the unread history also
 * fill, and on to the matching chat objects.
 */
using System;
using System.Xml;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;

namespace Zaldaro.BasicServices.Access
{
    public partial class ZaldaroBasicService : IDisposable, IObjectWithInbox
    {
        public delegate void OnNewChatDelegate(Chat chat);
        public event OnNewChatDelegate OnNewChat = null;
        public delegate void OnUserStathusChangedDelegate(DateTime Timestamp, SessionInfo UserSession, Boolean Online, DateTime UTCTimestamp);
        public event OnUserStathusChangedDelegate OnUserStathusChanged = null;
        public delegate void OnSessionAliveNotificationDelegate(Exception ex);
        /// <summary>
        /// Raised on the timer thread with the failing exception once heartbeats have failed at
        /// least twice in a row.
        /// </summary>
        public event OnSessionAliveNotificationDelegate OnSessionAliveNotification = null;

        public SessionInfo SessionInfo { get { return _SessionInfo; } }
        public UserInfo LoggedUserInfo { get { return _LoggedUserInfo; } }

        /// <summary>
        /// Appends ".config" to the assembly's CodeBase path, so an assembly ending in Access.dll
        /// reads Access.dll.config beside it; virtual so a derived class can read another file.
        /// </summary>
        public virtual string GetConfigFile()
        {
            string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            string file = Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            return Path.Combine(path, file) + ".config";
        }

        /// <summary>
        /// A new instance starts with this sentinel, i.e. logged out.
        /// </summary>
        protected const UInt64 InvalidSessionID = UInt64.MaxValue;

        protected UInt64 _SessionID = InvalidSessionID;
        protected object _SessionLocker = new object();
        /// <summary>
        /// Proxy instances already created; LoadProxy searches these first, so a type implementing
        /// several proxy interfaces is instantiated once.
        /// </summary>
        private List<object> _Proxies = new List<object>();
        /// <summary>
        /// Open chats keyed by server chat ID; each access holds _ChatLocker.
        /// </summary>
        private Dictionary<UInt64, ChatImpl> _Chats = new Dictionary<ulong, ChatImpl>();
        private Object _ChatLocker = new Object();
        protected SessionInfo _SessionInfo;
        protected Timer _SessionTimer;
        private int _KeepAliveInterval = 60 * 1000;
        /// <summary>
        /// Consecutive heartbeat failures since the last success or session start.
        /// </summary>
        private int retries;

        public ZaldaroBasicService()
        {
            string file = GetConfigFile();
            Dictionary<string, string> config = LoadConfig(file);
            // Throws KeyNotFoundException when the config has no ProxyAssemblyPath entry.
            string proxyAssemblyPath = config["ProxyAssemblyPath"];
            try
            {
                _KeepAliveInterval = 60 * 1000;
            }
            catch
            {}
            // A relative path is resolved against the directory of this assembly's file location.
            if (!Path.IsPathRooted(proxyAssemblyPath)) proxyAssemblyPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), proxyAssemblyPath);
            _ProxyAssembly = Assembly.LoadFrom(proxyAssemblyPath);
            // If one proxy type implements several of these interfaces, the later LoadProxy calls
            // return the existing instance, so both handlers may attach to the same object.
            _SessionProxy = LoadProxy<ISessionProxy>();
            _SessionProxy.OnSessionNotification += new SessionNotificationDelegate(_SessionProxy_OnSessionNotification);
            _ChatProxy = LoadProxy<IChatProxy>();
            _ChatProxy.OnChatNotification += new ChatNotificationDelegate(_ChatProxy_OnChatNotification);
            _FileTransferProxy = LoadProxy<IFileTransferProxy>();
        }

        /// <summary>
        /// Only user status notifications are forwarded; any other session notification is ignored.
        /// </summary>
        private void _SessionProxy_OnSessionNotification(SessionNotification Notification)
        {
            if (Notification is UserStatusNotification)
            {
                UserStatusNotification notification = (UserStatusNotification)Notification;
                if (OnUserStathusChanged != null)
                    OnUserStathusChanged(notification.Timestamp, notification.SessionInformation, notification.Online, notification.UTCTimestamp);
            }
        }

        private void _ChatProxy_OnChatNotification(ChatNotification Notification)
        {
            if (Notification is ChatMessageNotification)
            {
                ChatMessageNotification notification = (ChatMessageNotification)Notification;
                Boolean chatCreated = false;
                ChatImpl chat;
                // Lookup and registration happen under the lock, but OnNewChat and message
                // delivery run after it is released, so handlers never run while holding
                // _ChatLocker.
                lock (_ChatLocker)
                {
                    if (!_Chats.TryGetValue(notification.ChatID, out chat))
                    {
                        chat = new ChatImpl(this, notification.ChatID, notification.Attendants);
                        _Chats.Add(notification.ChatID, chat);
                        chatCreated = true;
                    }
                }
                if (chatCreated)
                {
                    if (OnNewChat != null) OnNewChat(chat);
                }
                // A notification without Msg still registers the chat and raises OnNewChat, but
                // delivers no message.
                if (notification.Msg != null)
                {
                    InChatMessageImpl msg = new InChatMessageImpl(this, notification.MsgID, notification.Msg, notification.Timestamp, notification.UTCTimestamp);
                    chat.FireOnMessage(msg);
                }
            }
            else
                if (Notification is ChatCloseNotification)
                {
                    ChatCloseNotification notification = (ChatCloseNotification)Notification;
                    ChatImpl chat;
                    lock (_ChatLocker)
                    {
                        // Notifications for a chat ID not in the table are dropped; returning here
                        // also releases the lock.
                        if (!_Chats.TryGetValue(notification.ChatID, out chat)) return;
                    }
                    chat.ChatClosed(notification.Timestamp, notification.UTCTimestamp);
                }
                else
                    if (Notification is UserChatStatusNotification)
                    {
                        UserChatStatusNotification notification = (UserChatStatusNotification)Notification;
                        ChatImpl chat;
                        lock (_ChatLocker)
                        {
                            if (!_Chats.TryGetValue(notification.ChatID, out chat)) return;
                        }
                        if (notification.Joined)
                            chat.AttendantsJoined(notification.UserLogin);
                        else
                            chat.AttendantsLeave(notification.UserLogin);
                    }
        }

        /// <summary>
        /// Looks first among existing instances, then scans the proxy assembly for a public
        /// concrete type implementing T, matched by full interface name, and creates it with its
        /// parameterless constructor and caches it. Code 60003 reports a failed construction,
        /// preferring the inner message because Activator wraps constructor exceptions; 60004 means
        /// no type matched.
        /// </summary>
        protected T LoadProxy<T>() where T : class
        {
            foreach (Object p in _Proxies)
            {
                Type t = p.GetType();
                if (t.IsPublic && (!t.IsAbstract))
                {
                    Type[] interfaces = t.GetInterfaces();
                    foreach (Type i in interfaces)
                        if (i.FullName == typeof(T).ToString())
                            return (p as T);
                }
            }
            Type[] types = _ProxyAssembly.GetTypes();
            foreach (Type t in types)
            {
                if (t.IsPublic && (!t.IsAbstract))
                {
                    Type[] interfaces = t.GetInterfaces();
                    foreach (Type i in interfaces)
                        if (i.FullName == typeof(T).ToString())
                        {
                            T p = null;
                            try
                            { p = Activator.CreateInstance(t) as T; }
                            catch (Exception ex)
                            { throw new ZaldaroClientException(60003, "Impossible to create proxy : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), ex); }
                            _Proxies.Add(p);
                            return p;
                        }
                }
            }
            throw new ZaldaroClientException(60004, "Impossible to find proxy " + typeof(T).ToString());
        }

        /// <summary>
        /// Wrappers call this inside their try blocks, so their finally still restarts the timer
        /// when it throws NotLoggedException.
        /// </summary>
        internal UInt64 GetSessionIDIfLogged()
        {
            UInt64 sessionID;
            lock (_SessionLocker)
            {
                if (_SessionID == InvalidSessionID) throw new NotLoggedException();
                sessionID = _SessionID;
            }
            return sessionID;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal ISessionProxy SessionProxy { get { return _SessionProxy; } }
        internal IChatProxy ChatProxy { get { return _ChatProxy; } }
        internal IFileTransferProxy FileTransferProxy { get { return _FileTransferProxy; } }

        /// <summary>
        /// Returns a snapshot copied under the lock; later changes to the table do not affect the
        /// returned array.
        /// </summary>
        public Chat[] OpenedChats
        {
            get
            {
                ChatImpl[] openedChats = null;
                lock (_ChatLocker)
                {
                    openedChats = new ChatImpl[_Chats.Count];
                    _Chats.Values.CopyTo(openedChats, 0);
                }
                return openedChats;
            }
        }

        /// <summary>
        /// Holds _SessionLocker across logout, server login and session setup so concurrent logins
        /// cannot interleave; the nested lock in Logout is reentrant. If PerformLogin throws, the
        /// old session is already closed and the service stays logged out.
        /// </summary>
        public virtual void Login(string Username, string Password, ServiceType RequestedServiceType)
        {
            lock (_SessionLocker)
            {
                Logout();
                LoginInfo loginInfo = SessionProxy.PerformLogin(Username, Password, RequestedServiceType, false);
                _SessionInfo = new SessionInfo(Username, RequestedServiceType);
                InitializeSession(loginInfo.SessionID, loginInfo.UserInformation);
            }
        }

        /// <summary>
        /// Same sequence as the three-argument overload, but forwards DisconnectExistingSession to
        /// PerformLogin instead of false.
        /// </summary>
        public virtual void Login(string Username, string Password, ServiceType RequestedServiceType, Boolean DisconnectExistingSession)
        {
            lock (_SessionLocker)
            {
                Logout();
                LoginInfo loginInfo = SessionProxy.PerformLogin(Username, Password, RequestedServiceType, DisconnectExistingSession);
                _SessionInfo = new SessionInfo(Username, RequestedServiceType);
                InitializeSession(loginInfo.SessionID, loginInfo.UserInformation);
            }
        }


        /// <summary>
        /// Local chats are disposed and cleared before the server is told, and CloseSession runs in
        /// finally so local state resets even when PerformLogout throws; that exception still
        /// reaches the caller.
        /// </summary>
        public virtual void Logout()
        {
            lock (_SessionLocker)
            {
                if (_SessionID == InvalidSessionID) return; //Already logged out - avoid double logout.
                try
                {
                    lock (_ChatLocker)
                    {
                        foreach (Chat c in _Chats.Values)
                            c.Dispose();
                        _Chats.Clear();
                    }
                    SessionProxy.PerformLogout(_SessionID);
                }
                finally
                {
                    CloseSession();
                }
            }
        }

        public UserInfo[] GetUsersInfo()
        {
            try
            {
                return SessionProxy.GetUsersInfo(GetSessionIDIfLogged());
            }
            finally
            { NotifySessionTimer(); }
        }

        public Chat CreateChat(string[] Attendants)
        {
            if (Attendants.Length == 0) throw new ArgumentException("Cannot open new chat with zero attendants.");
            UInt64 chatID;
            try
            {
                chatID = _ChatProxy.CreateChat(GetSessionIDIfLogged(), Attendants);
            }
            finally
            { NotifySessionTimer(); }
            // The local attendant list is the given names plus the logged user's name, so
            // ["userA", "userB"] created by "self" gives ["userA", "userB", "self"].
            List<string> attendantsList = new List<string>();
            attendantsList.AddRange(Attendants);
            attendantsList.Add(_SessionInfo.Username);
            ChatImpl chat = new ChatImpl(this, chatID, attendantsList.ToArray());
            lock (_ChatLocker)
            {
                // The indexer replaces any entry with the same ID, and OnNewChat is not raised for
                // chats created here.
                _Chats[chatID] = chat;
            }
            return chat;
        }

        ~ZaldaroBasicService()
        {
            Dispose(false);
        }

        /// <summary>
        /// Collects key and value attributes from each child of each appSettings element, skipping
        /// XML comments; with XmlResolver null, no external resources are fetched. Entries that
        /// throw, such as those lacking a key or value attribute or repeating an earlier key, are
        /// skipped silently, so the first duplicate wins.
        /// </summary>
        private Dictionary<string, string> LoadConfig(string ConfigFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(ConfigFile);
            XmlNodeList appSettingsNodes = doc.GetElementsByTagName("appSettings");
            Dictionary<string, string> config = new Dictionary<string, string>();
            foreach (XmlNode element in appSettingsNodes)
            {
                foreach (XmlNode x in element.ChildNodes)
                {
                    try
                    {
                        if (!(x is XmlComment))
                            config.Add(x.Attributes["key"].Value, x.Attributes["value"].Value);
                    }
                    catch
                    {}
                }
            }
            return config;
        }

        private int GetHeartbeatValue()
        {
            return _KeepAliveInterval;
        }

        /// <summary>
        /// Called under _SessionLocker from Login. The timer first fires after one interval and
        /// then every interval, at 60,000 and 120,000 ms if nothing restarts it.
        /// </summary>
        protected void InitializeSession(UInt64 SessionID, UserInfo UserInformation)
        {
            _SessionID = SessionID;
            _LoggedUserInfo = UserInformation;
            Int32 time = GetHeartbeatValue();
            retries = 0;
            _SessionTimer = new Timer(new TimerCallback(SessionHeartbeatTimer), null, time, time);
        }

        internal void NotifySessionTimer()
        {
            RestartSessionTimer();
        }

        /// <summary>
        /// Change moves the next heartbeat a full interval from now, so heartbeats go out only
        /// after a quiet minute; after logout there is no timer and nothing happens.
        /// </summary>
        protected void RestartSessionTimer()
        {
            Int32 time = GetHeartbeatValue();
            if (_SessionTimer != null)
                _SessionTimer.Change(time, time);
        }

        /// <summary>
        /// Clears the session ID and cached user, session and company data so the next login
        /// fetches them anew; _CompanyInfo is cleared under the lock its getter uses.
        /// </summary>
        protected virtual void CloseSession()
        {
            if (_SessionTimer != null)
                _SessionTimer.Dispose();
            _SessionTimer = null;
            _SessionID = InvalidSessionID;
            _LoggedUserInfo = null;
            _SessionInfo = null;
            _CompanyInbox = null;
            lock(_CompanyInfoLocker)
            {
                _CompanyInfo = null;
            }
        }

        /// <summary>
        /// Logs out when a session is open and swallows any failure, because this also runs from
        /// the finalizer, where an escaping exception would end the process.
        /// </summary>
        protected virtual void Dispose(Boolean Disposing)
        {
            try
            {
                if ((_SessionID != InvalidSessionID))
                {
                    Logout();
                }
            }
            catch
            { }
            //Don't close proxies
        }

        /// <summary>
        /// Success resets retries; each failure, including NotLoggedException when no session is
        /// open, increments it, and from the second consecutive failure each one raises the event,
        /// so three failures raise it twice. Exceptions never leave the callback.
        /// </summary>
        protected void SessionHeartbeatTimer(object State)
        {
            try
            {
                SessionProxy.SendSessionHeartbeat(GetSessionIDIfLogged());
                retries = 0;
            }
            catch (Exception ex)
            {
                retries++;
                if (retries >= 2 && OnSessionAliveNotification != null)
                    OnSessionAliveNotification(ex);
            }
        }

        /// <summary>
        /// Appends one line to SessionError.log in the current working directory; open or write
        /// failures are ignored, and the file is closed if it was opened.
        /// </summary>
        private void LogInternal(string p)
        {
            StreamWriter file = null;
            try
            {
                file = new StreamWriter("SessionError.log", true);
                file.WriteLine(p);
            }
            catch
            { }
            if (file != null)
                file.Close();
        }
    }
}
