/*
 * Reply to a chat creation request. Its whole payload is the reference message ID and one 64-bit
 * ID handed to IDResponse; this class adds only its message type code.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class CreateChatResponse : IDResponse
    {
        protected CreateChatResponse() { }
        internal CreateChatResponse(Stream ByteStream) : base( ByteStream ) { }
        public CreateChatResponse(UInt16 ReferenceMsgID, UInt64 ID) : base(ReferenceMsgID, ID) { }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.CreateChatResponse;
            }
        }
    }
}
