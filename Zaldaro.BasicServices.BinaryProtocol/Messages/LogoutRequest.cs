using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    /// <summary>
    /// The body is only the inherited session id; nothing else is encoded.
    /// </summary>
    public class LogoutRequest : InSessionRequest
    {
        internal LogoutRequest(Stream ByteStream) : base( ByteStream ) { }
        protected LogoutRequest() { }
        public LogoutRequest(UInt64 SessionID) : base(SessionID) { }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.LogoutRequest;
            }
        }
    }
}
