/*
 * Answers a chat message request by echoing its MsgID as ReferenceMsgID and carrying one 64-bit
 * ID, with all encoding inherited from IDResponse.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class ChatMsgResponse : IDResponse
    {
        protected ChatMsgResponse(){}
        internal ChatMsgResponse(Stream ByteStream):base(ByteStream){}
        public ChatMsgResponse(UInt16 ReferenceMsgID, UInt64 ID):base(ReferenceMsgID, ID){}
        public override short MessageType { get { return (short)BasicServiceMessages.ChatMsgResponse; } }
    }
}
