/*
 * Reply whose single value travels in IDResponse's 64-bit ID slot. The constructor passes MsgCount
 * where the base expects an ID, so readers take the count from that field.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class GetUnreadChatMsgCountResponse : IDResponse
    {
        protected GetUnreadChatMsgCountResponse() { }
        internal GetUnreadChatMsgCountResponse(Stream ByteStream) : base( ByteStream ) { }
        public GetUnreadChatMsgCountResponse(UInt16 ReferenceMsgID, UInt64 MsgCount) : base(ReferenceMsgID, MsgCount) { }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.GetUnreadChatMsgCountResponse;
            }
        }
    }
}
