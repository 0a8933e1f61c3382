/*
 * Wraps one server-side chat: it keeps the chat's numeric ID and the owning service, sends
 * messages and leave requests through that service's chat proxy, and keeps the attendant list it
 * inherits in step with server notifications. Outbound calls pass the logged-in session ID, then
 * notify the session timer even when the call throws. Inbound updates change local state under the
 * inherited _AttendantsLocker and raise the matching base events after the lock is released. Once
 * the chat is left or closed, its ID becomes InvalidChatID, so later Leave calls skip the server.
 */
using System;
using System.Collections.Generic;

namespace Zaldaro.BasicServices.Access
{
    /// <summary>
    /// Chat.
    /// </summary>
    internal class ChatImpl : Zaldaro.BasicServicesModel.Chat
    {
        #region Properties

        /// <summary>
        /// Used to identify uninitialized chats.
        /// </summary>
        protected const ulong InvalidChatID = ulong.MaxValue;

        /// <summary>
        /// Zaldaro basic services access.
        /// </summary>
        private ZaldaroBasicService _ZaldaroBasicService;

        /// <summary>
        /// Unique ID of chat.
        /// </summary>
        private ulong _ChatID;

        /// <summary>
        /// Chat ID.
        /// </summary>
        public ulong ChatID
        {
            get { return _ChatID; }
        }

        #endregion Properties

        #region Methods

        #region Private methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ZaldaroBasicService">Zaldaro Basic Service.</param>
        /// <param name="ChatID">Chat id.</param>
        /// <param name="Attendants">Attendants.</param>
        internal ChatImpl(
            ZaldaroBasicService ZaldaroBasicService,
            ulong ChatID,
            string[] Attendants
            )
            : base(Attendants)
        {
            _ZaldaroBasicService = ZaldaroBasicService;
            _ChatID = ChatID;
        }

        /// <summary>
        /// The base disposal runs first, then Leave. Any exception from either is swallowed, so
        /// Dispose never throws. If base.Dispose throws, Leave is skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
                Leave();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends a chat message.
        /// </summary>
        /// <param name="msg">Message to send.</param>
        /// <returns>Outgoing message.</returns>
        public override Zaldaro.BasicServicesModel.OutChatMessage Say(string msg)
        {
            // A message that is empty or only spaces returns null without a server call. Only
            // spaces are trimmed, so a tab-only message is still sent.
            if (msg.Trim(' ').Length <= 0)
            {
                return null;
            }
            ulong messageID;
            try
            {
                messageID = _ZaldaroBasicService.ChatProxy.Say(
                    _ZaldaroBasicService.GetSessionIDIfLogged(),
                    _ChatID,
                    msg
                    );
            }
            finally
            {
                _ZaldaroBasicService.NotifySessionTimer();
            }
            // The message object is built only after the server has returned an ID. If Say throws,
            // the exception propagates once the timer has been notified.
            Zaldaro.BasicServicesModel.TextMessage textMessage =
                new Zaldaro.BasicServicesModel.TextMessage(_ZaldaroBasicService.SessionInfo, msg);
            return new OutChatMessageImpl(_ZaldaroBasicService, messageID, textMessage);
        }

        public override void Leave()
        {
            try
            {
                // An already invalid ID skips the server call.
                if (_ChatID != InvalidChatID)
                {
                    try
                    {
                        _ZaldaroBasicService.ChatProxy.LeaveChat(
                        _ZaldaroBasicService.GetSessionIDIfLogged(),
                        _ChatID);
                    }
                    finally
                    {
                        _ZaldaroBasicService.NotifySessionTimer();
                    }
                }
            }
            finally
            {
                // The ID is reset even when LeaveChat throws, so a later Dispose does not retry a
                // failed leave.
                _ChatID = InvalidChatID;
            }
        }

        internal void FireOnMessage(Zaldaro.BasicServicesModel.InChatMessage Msg)
        {
            base.FireOnMessage(Msg);
        }

        internal void ChatClosed(DateTime Timestamp, DateTime UTCTimestamp)
        {
            // The ID is marked invalid before the event fires, so a handler that calls Leave does
            // not contact the server.
            _ChatID = InvalidChatID;
            base.FireOnChatClosed(Timestamp, UTCTimestamp);
        }

        public void AttendantsLeave(string[] Attendants)
        {
            lock (_AttendantsLocker)
            {
                // A new array is built and the reference is swapped, rather than the existing
                // array being changed.
                List<string> newAttendantsList = new List<string>();
                newAttendantsList.AddRange(_Attendants);
                
                foreach (string Attendant in Attendants)
                {
                    // Every copy of each name is removed. Names that are not present are ignored,
                    // yet the event below still reports all requested names.
                    newAttendantsList.RemoveAll(delegate(string att) { return (att == Attendant); });                    
                }

                _Attendants = newAttendantsList.ToArray();
            }
            base.FireOnAttendantsChanged(Attendants, new string[] { });
        }

        public void AttendantsJoined(string[] Attendants)
        {
            lock (_AttendantsLocker)
            {
                List<string> newAttendantsList = new List<string>();
                newAttendantsList.AddRange(_Attendants);
                // There is no duplicate check, so a name already present is added again.
                newAttendantsList.AddRange(Attendants);
                _Attendants = newAttendantsList.ToArray();                
            }
            base.FireOnAttendantsChanged(new string[] { }, Attendants);
        }

        public void UpdateAttendants(string[] Attendants, out string[] Joined, out string[] Leaved)
        {
            // For example, with current {A,B} and new {B,C}: leaved starts as {A,B}. B is found,
            // so it is removed from leaved. C is not found, so it is joined. The result is Leaved
            // {A} and Joined {C}.
            List<string> joined = new List<string>();
            List<string> leaved = new List<string>();
            bool found;
            lock (_AttendantsLocker)
            {
                leaved.AddRange(_Attendants);
                foreach (string Attendant in Attendants)
                {
                    found = false;
                    foreach (string att in _Attendants)
                    {
                        if (Attendant == att)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        leaved.RemoveAll(delegate(string att) { return (att == Attendant); });                        
                    }
                    else
                    {
                        joined.Add(Attendant);
                    }
                }

                // The caller's array itself becomes the stored list; no copy is made.
                _Attendants = Attendants;
            }
            Leaved = leaved.ToArray();
            Joined = joined.ToArray();
            // The event arguments go left first, then joined, in the same order as AttendantsLeave
            // and AttendantsJoined.
            base.FireOnAttendantsChanged(leaved.ToArray(), joined.ToArray());
        }
        
        #endregion Private methods

        #region Overriden methods

        /// <summary>
        /// ID returns the same value as ChatID, which is ulong.MaxValue after a leave or close.
        /// </summary>
        public override ulong ID
        {
            get { return _ChatID; }
        }

        #endregion Overriden methods

        #endregion Methods
    }
}
