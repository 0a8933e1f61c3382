/*
 * Session request naming one chat message by a 64-bit ID. Encode appends the ID after whatever the
 * base request writes, and Decode reads it back from the same position, so the base call must stay
 * first on both sides or every later field shifts.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class ChatMsgMarkAsReadRequest : InSessionRequest
    {
        private UInt64 _MsgID;
        public UInt64 MsgID { get { return _MsgID; } }

        protected ChatMsgMarkAsReadRequest() { }
        internal ChatMsgMarkAsReadRequest(Stream ByteStream) : base( ByteStream ) { }

        public ChatMsgMarkAsReadRequest(UInt64 SessionID, UInt64 MsgID) : base(SessionID) {
            _MsgID = MsgID;
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.ChatMsgMarkAsReadRequest;
            }
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            ZaldaroMessageEncoder.Write(ByteStream, _MsgID);
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            _MsgID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }
    }
}
