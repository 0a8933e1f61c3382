/*
 * Exception hierarchy in which ZaldaroException adds a numeric Code and a DetailedMessage to the
 * base Message, and every other type here derives from it. The ZaldaroServerException branch takes
 * the detailed text as a string. ZaldaroClientException and ZaldaroCommunicationTimeoutException
 * can wrap an inner exception, and its Message becomes that text. Three types fix their own code
 * and message: -3, -2 and -1.
 */
using System;

namespace Zaldaro.BasicServicesModel
{
    public class ZaldaroException : Exception
    {
        private long _Code;
        private string _DetailedMessage;

        /// <summary>
        /// Without a detail, DetailedMessage becomes an empty string rather than null.
        /// </summary>
        public ZaldaroException(long Code, string Message)
            : this(Code, Message, string.Empty)
        {
        }

        /// <summary>
        /// The detail is stored as given, so a null passed here stays null.
        /// </summary>
        public ZaldaroException(long Code, string Message, string DetailedMessage)
            : base(Message)
        {
            _Code = Code;
            _DetailedMessage = DetailedMessage;
        }

        public ZaldaroException(long Code, string Message, Exception InnerException)
            : base(Message, InnerException)
        {
            _Code = Code;
            // The detail is copied from the inner exception's Message at construction time, and a
            // null inner exception gives an empty detail.
            _DetailedMessage = InnerException == null ? string.Empty : InnerException.Message;
        }

        public long Code
        {
            get { return _Code; }
        }

        public string DetailedMessage
        {
            get { return _DetailedMessage; }
        }
    }

    public class ZaldaroServerException : ZaldaroException
    {
        public ZaldaroServerException(long Code, string Message, string DetailedMessage)
            : base(Code, Message, DetailedMessage) { }
    }

    public class SessionException : ZaldaroServerException
    {
        public SessionException(long Code, string Message, string DetailedMessage)
            : base(Code, Message, DetailedMessage) { }
    }

    public class SessionTerminatedException : ZaldaroServerException
    {
        /// <summary>
        /// Fixed code -3 and an empty detail, so a catcher can match it either by type or by code.
        /// </summary>
        public SessionTerminatedException()
            : base(-3, "Session terminated.", string.Empty) { }
    }

    public class ServerInternalErrorException : ZaldaroServerException
    {
        public ServerInternalErrorException(long Code, string Message, string DetailedMessage)
            : base(Code, Message, DetailedMessage) { }
    }

    public class ParameterException : ZaldaroServerException
    {
        public ParameterException(long Code, string Message, string DetailedMessage)
            : base(Code, Message, DetailedMessage) { }
    }

    public class RoleException : ZaldaroServerException
    {
        public RoleException(long Code, string Message, string DetailedMessage)
            : base(Code, Message, DetailedMessage) { }
    }

    public class SaleForceException : ZaldaroServerException
    {
        public SaleForceException(long Code, string Message, string DetailedMessage)
            : base(Code, Message, DetailedMessage) { }
    }

    public class SaleForceAccessException : SaleForceException
    {
        public SaleForceAccessException(long Code, string Message, string DetailedMessage)
            : base(Code, Message, DetailedMessage) { }
    }

    public class SaleForceOperationException : SaleForceException
    {
        public SaleForceOperationException(long Code, string Message, string DetailedMessage)
            : base(Code, Message, DetailedMessage) { }
    }

    public class ZaldaroClientException : ZaldaroException
    {
        public ZaldaroClientException(long Code, string Message)
            : base(Code, Message) { }

        public ZaldaroClientException(long Code, string Message, Exception InnerException)
            : base(Code, Message, InnerException) { }
    }

    /// <summary>
    /// Derives straight from ZaldaroException, outside both the server and the client branches, so
    /// a catch of either branch does not take it.
    /// </summary>
    public class NotLoggedException : ZaldaroException
    {
        public NotLoggedException()
            : base(-2, "User not logged.") { }
    }

    /// <summary>
    /// Also outside both branches; it wraps the underlying failure, whose message becomes the
    /// detail.
    /// </summary>
    public class ZaldaroCommunicationTimeoutException : ZaldaroException
    {
        public ZaldaroCommunicationTimeoutException(Exception InnerException)
            : base(-1, "Timeout communicating with the server.", InnerException) { }
    }
}
