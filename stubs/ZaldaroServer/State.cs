// Stands in for the Zaldaro server: its in-memory state (sessions, chats, inbox files) and the
// answers to the basic requests (Zaldaro.BasicServices.BinaryProtocol). Survey requests are in Survey.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace ZaldaroServer
{
    class Session
    {
        public ulong Id;
        public User User;
        public ServiceType Service;
        public Connection Connection;               // where its answers and pushes go
        public SurveyProject Project;              // the project opened last
        public DeviceInfo Device;                  // the attached localization device
        public bool Integrated;
        public DeviceInfo InfoDevice;              // SetSessionInfo
        public ComputerInfo Computer;
        public ApplicationInfo Application;
        public OSVersionInfo OSVersion;
        public Wgs84Position Position;             // SetDeviceCurrentPos
        public DateTime PositionTime;
        public bool RelayClient;
        public Caster Caster;                      // its relay server session, pending or active
        public readonly List<RtLink> RtAskers = new List<RtLink>(); // sessions asking this device for real-time data

        public SessionInfo Info { get { return new SessionInfo(User.Login, Service); } }
        public Company Company { get { return User.Company; } }
    }

    class ChatRoom
    {
        public ulong Id;
        public readonly List<User> Attendants = new List<User>();
        public string[] Logins { get { return Attendants.Select(u => u.Login).ToArray(); } }
    }

    class StoredFile
    {
        public Company Company;
        public ulong InboxId;
        public ZaldaroFileInfo Info;
        public byte[] Data;
    }

    partial class State
    {
        const ulong CompanyInboxId = ulong.MaxValue;

        readonly object _Lock = new object();
        readonly Settings _Settings;
        readonly Random _Random = new Random();
        ulong _LastId;                                 // ids of inboxes, projects, chats, messages, files
        readonly Dictionary<ulong, Session> _Sessions = new Dictionary<ulong, Session>();
        readonly HashSet<ulong> _Terminated = new HashSet<ulong>();
        readonly Dictionary<ulong, ChatRoom> _Chats = new Dictionary<ulong, ChatRoom>();
        readonly Dictionary<ulong, ChatMsgNotification> _Messages = new Dictionary<ulong, ChatMsgNotification>();
        readonly List<StoredFile> _Files = new List<StoredFile>();
        List<KeyValuePair<Connection, ZaldaroMessage>> _Pushes;

        public State(Settings settings)
        {
            _Settings = settings;
            foreach (User u in settings.Users)
                u.InboxId = NextId();
        }

        ulong NextId() { return ++_LastId; }

        static ZaldaroException Error(long code, string message, string detail = "")
        {
            return new ZaldaroException(code, message, detail);
        }

        void Push(Session to, ZaldaroMessage message)
        {
            if (to.Connection != null)
                _Pushes.Add(new KeyValuePair<Connection, ZaldaroMessage>(to.Connection, message));
        }

        /// <summary>Pushes the message to every session of the users.</summary>
        void Push(IEnumerable<User> to, ZaldaroMessage message)
        {
            foreach (Session s in to.SelectMany(u => SessionsOf(u)))
                Push(s, message);
        }

        IEnumerable<Session> SessionsOf(Company company) { return _Sessions.Values.Where(s => s.Company == company); }
        IEnumerable<Session> SessionsOf(User user) { return _Sessions.Values.Where(s => s.User == user); }

        /// <summary>Answers one request on the connection, then sends the pushes it caused.</summary>
        public void Process(Connection connection, ZaldaroMessage request)
        {
            ZaldaroMessage response;
            List<KeyValuePair<Connection, ZaldaroMessage>> pushes;
            lock (_Lock)
            {
                _Pushes = new List<KeyValuePair<Connection, ZaldaroMessage>>();
                try
                {
                    response = Dispatch(connection, request);
                }
                catch (ZaldaroException ex)
                {
                    response = new ZaldaroExceptionResponse(request.MsgID, ex);
                }
                catch (Exception ex)
                {
                    response = new ZaldaroExceptionResponse(request.MsgID, Error(1, "Server internal error", ex.ToString()));
                }
                pushes = _Pushes;
            }
            var error = response as ZaldaroExceptionResponse;
            Log.Write("{0} {1} -> {2}{3}", connection.Name, request.GetType().Name, response.GetType().Name,
                error == null ? "" : string.Format(" {0} {1} {2}", error.ZaldaroEx.Code, error.ZaldaroEx.Message, error.ZaldaroEx.DetailedMessage));
            connection.Send(response);
            foreach (var push in pushes)
            {
                Log.Write("{0} <- {1}", push.Key.Name, push.Value.GetType().Name);
                push.Key.Send(push.Value);
            }
        }

        /// <summary>A connection closed: the sessions bound to it end.</summary>
        public void Closed(Connection connection)
        {
            List<KeyValuePair<Connection, ZaldaroMessage>> pushes;
            lock (_Lock)
            {
                _Pushes = new List<KeyValuePair<Connection, ZaldaroMessage>>();
                foreach (Session s in _Sessions.Values.Where(s => s.Connection == connection).ToList())
                    EndSession(s, false);
                pushes = _Pushes;
            }
            foreach (var push in pushes.Where(p => p.Key != connection))
                push.Key.Send(push.Value);
        }

        ZaldaroMessage Dispatch(Connection connection, ZaldaroMessage request)
        {
            if (request is LoginRequest login)
                return Login(connection, login);
            if (!(request is InSessionRequest r))
                throw Error(1001, "Unexpected message " + request.GetType().Name);

            Session s;
            if (!_Sessions.TryGetValue(r.SessionID, out s))
                throw _Terminated.Contains(r.SessionID) ? Error(-3, "Session terminated.") : Error(-2, "User not logged.");
            s.Connection = connection;
            ushort id = r.MsgID;

            switch (r)
            {
                case LogoutRequest _: EndSession(s, false); return new EmptyResponse(id);
                case KeepAliveRequest _: return new EmptyResponse(id);
                case UsersInfoRequest _: return new UserInfoResponse(id, s.Company.UsersOf(_Settings).Select(UserInfoOf).ToArray());
                case GetCompanyInfoRequest q: return new GetCompanyInfoResponse(id, CompanyInfoOf(s.Company, q.MsgVersion));
                case GetStorageInfoRequest _:
                    return new GetStorageInfoResponse(id, s.Company.Quota, (ulong)_Files.Where(f => f.Company == s.Company).Sum(f => f.Data.LongLength));
                case SDKModeRequest _: return new SDKModeResponse(id, s.Company.Mode);
                case CreateChatRequest q: return new CreateChatResponse(id, CreateChat(s, q.Attendants));
                case ChatMsgRequest q: return new ChatMsgResponse(id, Say(s, q.ChatID, q.Msg));
                case ChatMsgMarkAsReadRequest q:
                    if (!_Messages.ContainsKey(q.MsgID)) throw Error(1003, "Unknown chat message " + q.MsgID);
                    s.User.Unread.Remove(q.MsgID);
                    return new EmptyResponse(id);
                case GetUnreadChatMsgCountRequest _: return new GetUnreadChatMsgCountResponse(id, (ulong)s.User.Unread.Count);
                case GetUnreadChatMessagesRequest q:
                    return new GetUnreadChatMessagesResponse(q.MsgVersion, id, s.User.Unread.Select(m => _Messages[m])
                        .Select(m => q.MsgVersion > 1 ? m : new ChatMsgNotification(m.Msg, m.MsgID, m.ChatID, m.Attendants, m.Timestamp)).ToArray());
                case LeaveChatRequest q: LeaveChat(s, ChatOf(s, q.ChatID)); return new EmptyResponse(id);
                case ListFileRequest q:
                    ulong inbox = CheckInbox(s, q.InboxID);
                    return new ListFileResponse(q.MsgVersion, id, _Files.Where(f => f.Company == s.Company && f.InboxId == inbox).Select(f => f.Info).ToArray());
                case UploadFilesRequest q: UploadFiles(s, q); return new EmptyResponse(id);
                case DownloadFileRequest q: return DownloadFile(s, q);
                case DumpUploadRequest q: KeepDump(s, q); return new EmptyResponse(id);
                default: return DispatchSurvey(s, r);
            }
        }

        #region Sessions

        ZaldaroMessage Login(Connection connection, LoginRequest r)
        {
            User user = _Settings.Users.FirstOrDefault(u => u.Login == r.Username);
            if (user == null || user.Password != r.Password)
                throw Error(10001, "Invalid user name or password.");

            var s = new Session { User = user, Service = r.RequestedServiceType, Connection = connection };
            do s.Id = (ulong)(uint)_Random.Next() << 31 | (uint)_Random.Next();
            while (s.Id == 0 || _Sessions.ContainsKey(s.Id) || _Terminated.Contains(s.Id));
            _Sessions.Add(s.Id, s);
            if (r.DisconnectExistingSession)
                foreach (Session old in SessionsOf(user).Where(o => o != s).ToList())
                    EndSession(old, true);

            var online = new UserOnlineNotification(DateTime.Now, s.Info, true, DateTime.UtcNow);
            foreach (Session other in SessionsOf(user.Company).Where(o => o != s))
                Push(other, online);

            UserInfo info = UserInfoOf(user);
            info.LoggedServices = (byte)r.RequestedServiceType;
            return new LoginResponse(r.MsgID, s.Id, info);
        }

        /// <summary>Ends a session (logout, closed connection, or a newer login of its user that disconnects it).</summary>
        void EndSession(Session s, bool terminated)
        {
            _Sessions.Remove(s.Id);
            if (terminated)
                _Terminated.Add(s.Id);
            if (s.Caster != null)
                RemoveCaster(s);
            foreach (Session device in _Sessions.Values)
                device.RtAskers.RemoveAll(l => l.Asker == s);
            if (!SessionsOf(s.User).Any())
            {
                var offline = new UserOnlineNotification(DateTime.Now, s.Info, false, DateTime.UtcNow);
                foreach (Session other in SessionsOf(s.Company))
                    Push(other, offline);
            }
        }

        UserInfo UserInfoOf(User u)
        {
            Session latest = SessionsOf(u).LastOrDefault();
            return new UserInfo
            {
                Company = u.Company.Name, Login = u.Login, Role = u.Role, Name = u.Name, Surname = u.Surname,
                LoggedServices = latest == null ? (byte)ServiceType.eStNone : (byte)latest.Service,
            };
        }

        static CompanyInfo CompanyInfoOf(Company c, byte version)
        {
            CompanyInfo info = version >= (byte)CompanyInfoType.CompanyInfo_v2 ? new CompanyInfoEx { StorageTotalQuota = c.Quota } : new CompanyInfo();
            info.Name = c.Name;
            info.Address = info.BillingAddress = info.ShippingAddress = c.Address;
            info.City = c.City;
            info.Country = c.Country;
            info.State = "";
            info.ZipCode = c.ZipCode;
            info.Email = c.Email;
            info.Phone = c.Phone;
            info.Fax = "";
            return info;
        }

        #endregion

        #region Chats

        ulong CreateChat(Session s, string[] attendants)
        {
            var chat = new ChatRoom { Id = NextId() };
            foreach (string login in attendants.Concat(new[] { s.User.Login }).Distinct())
            {
                User u = s.Company.UsersOf(_Settings).FirstOrDefault(x => x.Login == login);
                if (u == null) throw Error(1002, "Unknown attendant " + login);
                chat.Attendants.Add(u);
            }
            if (chat.Attendants.Count < 2)
                throw Error(1002, "A chat needs another attendant.");
            _Chats.Add(chat.Id, chat);

            // the other attendants learn of the chat from a notification with no text (no message id)
            var opened = new ChatMsgNotification(new TextMessage(s.Info, ""), 0, chat.Id, chat.Logins, DateTime.Now, DateTime.UtcNow);
            Push(chat.Attendants.Where(u => u != s.User), opened);
            return chat.Id;
        }

        ChatRoom ChatOf(Session s, ulong chatId)
        {
            ChatRoom chat;
            if (!_Chats.TryGetValue(chatId, out chat) || !chat.Attendants.Contains(s.User))
                throw Error(1003, "Unknown chat " + chatId);
            return chat;
        }

        ulong Say(Session s, ulong chatId, string text)
        {
            ChatRoom chat = ChatOf(s, chatId);
            ulong messageId = NextId();
            var message = new ChatMsgNotification(new TextMessage(s.Info, text ?? ""), messageId, chat.Id, chat.Logins, DateTime.Now, DateTime.UtcNow);
            _Messages.Add(messageId, message);
            foreach (User u in chat.Attendants.Where(u => u != s.User))
            {
                u.Unread.Add(messageId);
                foreach (Session other in SessionsOf(u))
                    Push(other, message);
            }
            return messageId;
        }

        void LeaveChat(Session s, ChatRoom chat)
        {
            chat.Attendants.Remove(s.User);
            var left = new UserChatStatusNotification(DateTime.Now, chat.Id, new[] { s.User.Login }, false, DateTime.UtcNow);
            Push(chat.Attendants, left);
            if (chat.Attendants.Count > 1)
                return;
            _Chats.Remove(chat.Id);
            var closed = new ChatClosedNotification(DateTime.Now, chat.Id, DateTime.UtcNow);
            Push(chat.Attendants, closed);
        }

        #endregion

        #region Files

        /// <summary>The inbox id if the session's company has that inbox: its own, a user's or a project's.</summary>
        ulong CheckInbox(Session s, ulong inboxId)
        {
            if (inboxId == CompanyInboxId
                || s.Company.UsersOf(_Settings).Any(u => u.InboxId == inboxId)
                || _Projects.Any(p => p.Company == s.Company && p.InboxId == inboxId))
                return inboxId;
            throw Error(1004, "Unknown inbox " + inboxId);
        }

        /// <summary>Reads a blob the client uploaded to the FTP root (waiting a little for the FTP server to close it).</summary>
        byte[] ReadUpload(string name, ulong expectedLength)
        {
            string path = Path.Combine(_Settings.FtpRoot, Path.GetFileName(name ?? ""));
            for (int attempt = 0; ; attempt++)
            {
                if (File.Exists(path))
                {
                    byte[] data = File.ReadAllBytes(path);
                    if ((ulong)data.LongLength >= expectedLength)
                        return data;
                }
                if (attempt == 20)
                    throw Error(30002, "Uploaded data not found", path);
                Thread.Sleep(100);
            }
        }

        void UploadFiles(Session s, UploadFilesRequest r)
        {
            ulong[] inboxes = r.DestinationInboxes.Select(i => CheckInbox(s, i)).ToArray();
            ulong total = r.Files.Values.Aggregate(0UL, (a, b) => a + b);
            byte[] blob = ReadUpload(r.UploadedFileName, total);
            long offset = 0;
            foreach (var file in r.Files) // in the order the client wrote them into the blob
            {
                var data = new byte[file.Value];
                Array.Copy(blob, offset, data, 0, data.LongLength);
                offset += data.LongLength;
                foreach (ulong inbox in inboxes)
                {
                    DateTime now = DateTime.Now, utc = DateTime.UtcNow;
                    _Files.Add(new StoredFile
                    {
                        Company = s.Company, InboxId = inbox, Data = data,
                        Info = new ZaldaroFileInfo
                        {
                            Id = NextId(), Name = file.Key, Extension = Path.GetExtension(file.Key).TrimStart('.'),
                            Type = "", Description = "",
                            TransferDate = now, InsertionDate = now, UTCTransferDate = utc, UTCInsertionDate = utc,
                        },
                    });
                }
            }
            File.Delete(Path.Combine(_Settings.FtpRoot, Path.GetFileName(r.UploadedFileName)));
        }

        ZaldaroMessage DownloadFile(Session s, DownloadFileRequest r)
        {
            StoredFile file = _Files.FirstOrDefault(f => f.Company == s.Company && f.Info.Id == r.FileID);
            if (file == null)
                throw Error(30001, "Unknown file " + r.FileID);
            string ftpName = string.Format("{0}_{1}_down.bin", file.Info.Id, NextId());
            File.WriteAllBytes(Path.Combine(_Settings.FtpRoot, ftpName), file.Data);
            return new DownloadFileResponse(r.MsgID, ftpName, file.Info.Name, (ulong)file.Data.LongLength);
        }

        void KeepDump(Session s, DumpUploadRequest r)
        {
            ReadUpload(r.UploadedFileName, r.Files.Values.Aggregate(0UL, (a, b) => a + b));
            string dumps = Path.Combine(_Settings.FtpRoot, "dumps");
            Directory.CreateDirectory(dumps);
            string name = Path.GetFileName(r.UploadedFileName), kept = Path.Combine(dumps, string.Format("{0}_{1}_{2}", s.User.Login, r.DumpType, name));
            File.Delete(kept); // the client's names hold the session and the time: only a rerun on an old folder meets one
            File.Move(Path.Combine(_Settings.FtpRoot, name), kept);
        }

        #endregion
    }

    static class CompanyExtensions
    {
        public static IEnumerable<User> UsersOf(this Company c, Settings settings) { return settings.Users.Where(u => u.Company == c); }
    }
}
