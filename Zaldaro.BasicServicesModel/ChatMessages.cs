/*
 * Immutable message values for chats. TextMessage pairs a sender session with a body.
 * InChatMessage wraps a received one with its ID and local and UTC timestamps, and leaves
 * MarkAsRead to subclasses. OutChatMessage wraps a sent one with the ID it was given. Every field
 * is set once in a constructor and exposed through a getter only.
 */
using System;

namespace Zaldaro.BasicServicesModel
{
    public class TextMessage
    {
        private SessionInfo _Sender;
        private string _MessageBody;

        public TextMessage(SessionInfo Sender, string MessageBody)
        {
            _Sender = Sender;
            _MessageBody = MessageBody;
        }

        public SessionInfo Sender
        {
            get { return _Sender; }
        }

        public string MessageBody
        {
            get { return _MessageBody; }
        }
    }

    public abstract class InChatMessage
    {
        private TextMessage _Message;
        private ulong _MessageID;
        private DateTime _Timestamp;
        private DateTime _UTCTimestamp;

        /// <summary>
        /// Both timestamps are stored as given; nothing here derives one from the other, so callers
        /// pass a matching pair.
        /// </summary>
        protected InChatMessage(TextMessage Message, ulong MessageID, DateTime Timestamp, DateTime UTCTimestamp)
        {
            _Message = Message;
            _MessageID = MessageID;
            _Timestamp = Timestamp;
            _UTCTimestamp = UTCTimestamp;
        }

        public TextMessage Message
        {
            get { return _Message; }
        }

        public ulong MessageID
        {
            get { return _MessageID; }
        }

        public DateTime Timestamp
        {
            get { return _Timestamp; }
        }

        public DateTime UTCTimestamp
        {
            get { return _UTCTimestamp; }
        }

        public abstract void MarkAsRead();
    }

    public class OutChatMessage
    {
        private TextMessage _Message;
        private ulong _MessageID;

        /// <summary>
        /// Carries no timestamps, unlike InChatMessage.
        /// </summary>
        public OutChatMessage(TextMessage Message, ulong MessageID)
        {
            _Message = Message;
            _MessageID = MessageID;
        }

        public TextMessage Message
        {
            get { return _Message; }
        }

        public ulong MessageID
        {
            get { return _MessageID; }
        }
    }
}
