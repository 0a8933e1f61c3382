/*
 * Response whose only content is the base response fields, such as the reference message ID. It is
 * told apart from others only by its message type code.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class EmptyResponse : ZaldaroResponse
    {
        protected EmptyResponse() { }
        protected EmptyResponse(Stream ByteStream) : base( ByteStream ) { }
        public EmptyResponse(UInt16 ReferenceMsgID) : base(ReferenceMsgID) { }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.EmptyResponse;
            }
        }
    }
}
