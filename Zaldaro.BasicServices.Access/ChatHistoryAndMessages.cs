/*
 * Defines the event objects that unread chat history is returned as, and the incoming and outgoing
 * chat message classes tied to a ZaldaroBasicService. A history is an ordered sequence of
 * ChatHistoryEvent values that callers tell apart by runtime type: a message event wrapping an
 * InChatMessage, or an attendants-changed event. Incoming messages call back into the owning
 * service to mark themselves read.
 */
using System;
using System.Runtime.CompilerServices;

using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;

namespace Zaldaro.BasicServices.Access
{
    /// <summary>
    /// Carries no data; it only serves as the common element type for history arrays.
    /// </summary>
    public class ChatHistoryEvent { }

    public class ChatHistoryEventMessage : ChatHistoryEvent
    {
        private InChatMessage _Message;

        public InChatMessage Message 
        { 
            get  
            { return _Message; }
        }

        public ChatHistoryEventMessage(InChatMessage Message)
        {
            _Message = Message;
        }
    }

    public class ChatHistoryEventAttendantsChanged : ChatHistoryEvent
    {
        private String[] _JoinedAttendants;
        private String[] _LeavedAtttendants;

        public String[] JoinedAttendants 
        { 
            get  
            { return _JoinedAttendants; }
        }
        
        public String[] LeavedAtttendants 
        { 
            get  
            { return _LeavedAtttendants; }
        }

        /// <summary>
        /// Both arrays are kept as passed, and either may be null or empty, because
        /// GetUnreadChatMessageHistory creates this event when at least one side has entries.
        /// </summary>
        public ChatHistoryEventAttendantsChanged(String[] JoinedAttendants, String[] LeavedAtttendants)
        {
            _JoinedAttendants = JoinedAttendants;
            _LeavedAtttendants = LeavedAtttendants;
        }

    }


    internal class InChatMessageImpl : InChatMessage
    {
        private ZaldaroBasicService _ZaldaroBasicService;

        public InChatMessageImpl(ZaldaroBasicService zaldaroBasicService, UInt64 messageID, TextMessage message, DateTime Timestamp, DateTime UTCTimestamp)
            : base(message, messageID, Timestamp, UTCTimestamp)
        {
            _ZaldaroBasicService = zaldaroBasicService;
        }

        /// <summary>
        /// Throws NotLoggedException when no session is open, and the finally restarts the
        /// heartbeat timer whether or not the server call succeeds.
        /// </summary>
        public override void MarkAsRead()
        {
            try
            {
                _ZaldaroBasicService.ChatProxy.MarkMsgAsRead(_ZaldaroBasicService.GetSessionIDIfLogged(), MessageID);
            }
            finally
            { _ZaldaroBasicService.NotifySessionTimer(); }
        }

    }

    internal class OutChatMessageImpl : OutChatMessage
    {
        private ZaldaroBasicService _ZaldaroBasicService;

        public OutChatMessageImpl(ZaldaroBasicService zaldaroBasicService, UInt64 messageID,TextMessage message)
            : base(message, messageID)
        {
            _ZaldaroBasicService = zaldaroBasicService;
        }
    }
}
