/*
 * Abstract base for one chat. Subclasses supply the ID, sending through Say and leaving through
 * Leave. They raise the three events through the protected Fire helpers when messages, membership
 * changes or closing arrive. The attendant array is guarded by a lock object that subclasses
 * share.
 */
using System;

namespace Zaldaro.BasicServicesModel
{
    public abstract class Chat : IDisposable
    {
        public delegate void MessageDelegate(InChatMessage Message);
        public delegate void AttendantsChangedDelegate(string[] Leaved, string[] Joined);
        public delegate void ChatClosedDelegate(DateTime Timestamp, DateTime UTCTimestamp);

        public event MessageDelegate OnMessage;
        public event AttendantsChangedDelegate OnAttendantsChanged;
        public event ChatClosedDelegate OnChatClosed;

        protected string[] _Attendants;
        protected readonly object _AttendantsLocker = new object();

        protected Chat(string[] Attendants)
        {
            _Attendants = Attendants;
        }

        public string[] Attendants
        {
            // The lock only covers reading the reference. Callers get the same array the
            // constructor stored, not a copy, so writes to its elements are seen by every holder.
            get { lock (_AttendantsLocker) { return _Attendants; } }
        }

        public abstract ulong ID { get; }

        public abstract OutChatMessage Say(string msg);

        public abstract void Leave();

        protected void FireOnMessage(InChatMessage Msg)
        {
            // Copying the event to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            MessageDelegate handler = OnMessage;
            if (handler != null)
                handler(Msg);
        }

        protected void FireOnAttendantsChanged(string[] Leaved, string[] Joined)
        {
            AttendantsChangedDelegate handler = OnAttendantsChanged;
            if (handler != null)
                handler(Leaved, Joined);
        }

        protected void FireOnChatClosed(DateTime Timestamp, DateTime UTCTimestamp)
        {
            ChatClosedDelegate handler = OnChatClosed;
            if (handler != null)
                handler(Timestamp, UTCTimestamp);
        }

        /// <summary>
        /// Does nothing here. Dispose() passes true, and subclasses override this to release their
        /// own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
