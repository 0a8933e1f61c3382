/*
 * Session request with no payload of its own. The public constructor fixes the message version at
 * 2, while the stream constructor leaves the version to the base.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class GetUnreadChatMessagesRequest : InSessionRequest
    {
        protected GetUnreadChatMessagesRequest() { }
        internal GetUnreadChatMessagesRequest(Stream ByteStream) : base( ByteStream ) { }
        public GetUnreadChatMessagesRequest(UInt64 SessionID) : base( SessionID ) {
            _MsgVersion = 2;
        }


        public override short MessageType {
            get {
                return (short)BasicServiceMessages.GetUnreadChatMessagesRequest;
            }
        }
    }
}
