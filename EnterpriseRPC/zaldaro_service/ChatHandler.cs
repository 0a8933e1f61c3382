/*
 * Bridges one chat to a client connection. The constructor subscribes to the chat's message,
 * attendant and close events, and each handler forwards what happened through the proxy, tagged
 * with the chat ID captured at construction. Incoming messages are stored and then written to the
 * client as a protocol request with a Unix-seconds timestamp. SignOut detaches the handlers and,
 * when others remain in the chat, reports the chat as closed. Each handler logs and swallows its
 * own exceptions, so a failure in one event does not escape the handler.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

using zaldaro_enterprise;
using Zaldaro.BasicServicesModel;
using zaldaro_service;
using Zaldaro.BasicServices.Access;

namespace zaldaro_service
{
    public class ChatHandler
    {        
        public Chat m_chat;
        private BaseServiceProxy m_proxy;
        private SessionInfo m_sessionInfo;
        private uint m_hash; // the SDK sets the chat's ID to an invalid one once it is left or closed

        public void SignOut()
        {
          // Handlers are removed before the close call below, so later events from this chat no
          // longer reach the proxy.
          if(m_chat != null)
          {
            m_chat.OnMessage -= Chat_OnMessage;
            m_chat.OnAttendantsChanged -= Chat_OnAttendantsChanged;
            m_chat.OnChatClosed -= Chat_OnClosed;

            // A chat with one attendant or none is left without any close notification to the
            // client.
            if (m_chat.Attendants.Length > 1)
                Chat_OnClosed(DateTime.Now, DateTime.UtcNow);
          }
        }

        private void Chat_OnAttendantsChanged(string[] LeavedAttendants, string[] JoinedAttendants)
        {
            try
            {
                LogPolicy.Report("Chat_OnAttendantsChanged event raised for chat " + m_chat.ID.ToString());
                m_proxy.NotifyChatChanges(GetHash(), LeavedAttendants, JoinedAttendants);
            }
            catch (Exception ex)
            {
                LogPolicy.Report("Chat_OnAttendantsChanged error: " + ex.Message);
            }
        }

        /// <summary>
        /// Closure is reported as every current attendant leaving and none joining, and the
        /// timestamps passed in are not used.
        /// </summary>
        private void Chat_OnClosed(DateTime Timestamp, DateTime UTCTimestamp)
        {
            try
            {
                LogPolicy.Report("Chat_OnClosed event raised for chat " + m_chat.ID.ToString());
                m_proxy.NotifyChatChanges(GetHash(), m_chat.Attendants, null);
            }
            catch (Exception ex)
            {
                LogPolicy.Report("Chat_OnClosed error: " + ex.Message);
            }
        }

        private static DateTime epochCTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// Gives whole seconds since the epoch field, truncated by integer division; for example,
        /// 15,000,000 ticks divided by 10,000,000 ticks per second gives 1.
        /// </summary>
        public static long GetCTimeFromUTC(DateTime utcTime)
        {
            long seconds = (utcTime - epochCTime).Ticks / TimeSpan.TicksPerSecond;
            return seconds;
        }

        public ChatHandler(BaseServiceProxy my_proxy, Chat my_chat, SessionInfo info)
        {	
            m_proxy = my_proxy;
            m_chat = my_chat;
            m_hash = (uint)my_chat.ID;
            m_sessionInfo = info;
		
            m_chat.OnMessage += Chat_OnMessage;
            m_chat.OnAttendantsChanged += Chat_OnAttendantsChanged;      
            m_chat.OnChatClosed += Chat_OnClosed;
        }

        public void Chat_OnMessage(InChatMessage in_mess)
        {
            try
            {
                // Empty bodies are dropped before anything is stored or sent.
                if (in_mess.Message.MessageBody.Length == 0)	return;

                ProtoCommand resp= BaseServiceProxy.InitProtoRequest();

                ZaldaroMessage rspMessage= new ZaldaroMessage();
                rspMessage.chatID= GetHash();
                // The timestamp is the time of forwarding, not the incoming message's own
                // Timestamp.
                rspMessage.datetime = GetCTimeFromUTC(DateTime.UtcNow);
                rspMessage.messageID= in_mess.MessageID;
                rspMessage.message= in_mess.Message.MessageBody.Trim();
                rspMessage.from= in_mess.Message.Sender.Username;
                resp.request.message = rspMessage;
                // 1. Store
                m_proxy.StoreIncomeMessage(in_mess);
                // 2. Send to client
                m_proxy.WriteToClient(resp);
            }
            catch (Exception ex)
            {
                LogPolicy.Report("Chat_OnMessage exception:" + ex.Message);
            }
        }

        public uint GetHash()
        {
            return m_hash;
        }

        public OutChatMessage Say(string message)
        {
            return m_chat.Say(message);
        }
    }

    /// <summary>
    /// Sorts handler and message pairs by message Timestamp, ascending; the handler is ignored, so
    /// pairs with equal timestamps compare as equal.
    /// </summary>
    public class ByDateTimeComparer : IComparer<KeyValuePair<ChatHandler, InChatMessage>>
    {
        public int Compare(KeyValuePair<ChatHandler, InChatMessage> left, KeyValuePair<ChatHandler, InChatMessage> right)
        {
            return left.Value.Timestamp.CompareTo(right.Value.Timestamp);
        }
    }
}
