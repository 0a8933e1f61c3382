/*
 * Requests user information within a session; the payload is just the inherited session ID, so no
 * Encode or Decode overrides are needed.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class UsersInfoRequest : InSessionRequest
    {
        internal UsersInfoRequest(Stream ByteStream) : base(ByteStream){}
        protected UsersInfoRequest() : base() { }
        public UsersInfoRequest (UInt64 SessionID) : base (SessionID){}
        public override short MessageType { get { return (short)BasicServiceMessages.UserInfoRequest; } }
    }
}
