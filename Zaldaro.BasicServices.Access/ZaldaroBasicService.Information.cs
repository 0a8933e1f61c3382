/*
 * Holds the proxy references and cached per-session data, and wraps the informational server
 * calls: company details, unread chat count and history, storage quota and SDK mode. Unread
 * messages are merged into the shared _Chats table under _ChatLocker, so chats first seen here are
 * later found by the notification handler. The merged result comes back as one event array per
 * chat.
 */
using System;
using System.Collections.Generic;
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;
using System.Runtime.CompilerServices;

namespace Zaldaro.BasicServices.Access
{
    /// <summary>
    /// Zaldaro services API.
    /// </summary>
    public partial class ZaldaroBasicService
    {

        protected ISessionProxy _SessionProxy;
        protected IChatProxy _ChatProxy;
        protected IFileTransferProxy _FileTransferProxy;
        protected System.Reflection.Assembly _ProxyAssembly;
        /// <summary>
        /// Guards _CompanyInfo both here and in CloseSession.
        /// </summary>
        private Object _CompanyInfoLocker = new Object();
        private Inbox _CompanyInbox;
        private CompanyInfo _CompanyInfo;
        private UserInfo _LoggedUserInfo;

        public CompanyInfo CompanyInformation 
        {
            get 
            {
                // The server is queried only while the cache is null, and holding the lock keeps
                // concurrent first reads from sending duplicate requests.
                lock(_CompanyInfoLocker)
                {
                    if (_CompanyInfo == null)
                    {
                        try
                        {
                            _CompanyInfo = _SessionProxy.GetCompanyInformationEx(GetSessionIDIfLogged());
                        }
                        finally
                        { NotifySessionTimer(); }
                    }
                    return _CompanyInfo;
                }
            } 
        }

        public UInt32 GetUnreadChatMsgCount()
        {
            try
            {
                return _ChatProxy.GetUnreadChatMsgCount(GetSessionIDIfLogged());
            }
            finally
            {
                NotifySessionTimer();
            }
        }

        public Dictionary<Chat, ChatHistoryEvent[]> GetUnreadChatMessageHistory()
        {
            ChatMessageNotification[] messages;
            try
            {
                messages = _ChatProxy.GetUnreadChatMessages(GetSessionIDIfLogged());
            }
            finally
            { NotifySessionTimer(); }
            Dictionary<Chat, List<ChatHistoryEvent>> historyByChat = new Dictionary<Chat, List<ChatHistoryEvent>>();
            // Example: notifications for unknown chat 5, chat 5 again after a user joined, then
            // chat 7 give {5: [message, attendants changed, message], 7: [message]}, with events
            // kept in server order.
            foreach (ChatMessageNotification n in messages)
            {
                ChatImpl chat;
                String [] joined = null;
                String[] leaved = null;
                lock (_ChatLocker)
                {
                    // Chats first seen here are added without raising OnNewChat; known chats get
                    // their attendants refreshed, which reports who joined or left.
                    if (!_Chats.TryGetValue(n.ChatID, out chat))
                    {
                        chat = new ChatImpl(this, n.ChatID, n.Attendants);
                        _Chats[n.ChatID] = chat;
                    }
                    else
                    {
                        chat.UpdateAttendants(n.Attendants, out joined, out leaved);
                    }
                }
                List<ChatHistoryEvent> chatHistory;
                if (!historyByChat.TryGetValue(chat, out chatHistory))
                {
                    chatHistory = new List<ChatHistoryEvent>();
                    historyByChat[chat] = chatHistory;
                }
                // The attendants change is placed before the message it arrived with.
                if ((joined != null && joined.Length > 0) || (leaved != null && leaved.Length > 0))
                    chatHistory.Add(new ChatHistoryEventAttendantsChanged(joined, leaved));

                chatHistory.Add(new ChatHistoryEventMessage(new InChatMessageImpl(this, n.MsgID, new TextMessage(n.Msg.Sender, n.Msg.MessageBody), n.Timestamp, n.UTCTimestamp)));
            }
            Dictionary<Chat, ChatHistoryEvent[]> result = new Dictionary<Chat, ChatHistoryEvent[]>();
            foreach (Chat c in historyByChat.Keys)
                result[c] = historyByChat[c].ToArray();
            return result;
        }

        /// <summary>
        /// These two forward straight to the session proxy and leave the heartbeat timer untouched,
        /// unlike the calls above.
        /// </summary>
        public void GetStorageInformation(out UInt64 TotalQuota, out UInt64 UsedQuota)
        {
            _SessionProxy.GetStorageInformation(GetSessionIDIfLogged(), out TotalQuota, out UsedQuota);
        }

        public SDKMode GetSDKMode(string ip)
        {
            return _SessionProxy.GetSDKMode(GetSessionIDIfLogged(), ip);
        }
    }
}
