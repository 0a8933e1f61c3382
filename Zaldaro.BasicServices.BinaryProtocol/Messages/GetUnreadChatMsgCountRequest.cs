/*
 * Session request with no payload of its own. Its body is only what the base session request
 * writes, and its message type code identifies it.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class GetUnreadChatMsgCountRequest : InSessionRequest
    {
        protected GetUnreadChatMsgCountRequest() { }
        internal GetUnreadChatMsgCountRequest(Stream ByteStream) : base( ByteStream ) { }
        public GetUnreadChatMsgCountRequest(UInt64 SessionID) : base(SessionID) {}


        public override short MessageType {
            get {
                return (short)BasicServiceMessages.GetUnreadChatMsgCountRequest;
            }
        }
    }
}
