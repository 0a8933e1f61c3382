/*
 * Reply listing unread chat notifications: a 16-bit count, then for each notification an optional
 * version byte and the notification's own encoding through DoEncode and DoDecode. The version byte
 * is present only when this response's version is above 1. Without it, each notification is
 * treated as version 1.
 */
using System;
using System.IO;
using Zaldaro.BasicServicesModel;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class GetUnreadChatMessagesResponse : ZaldaroResponse
    {
        private ChatMsgNotification[] _Messages;
        public ChatMsgNotification[] Messages { get { return _Messages; } }

        protected GetUnreadChatMessagesResponse() { }
        internal GetUnreadChatMessagesResponse(Stream ByteStream) : base( ByteStream ) { }

        public GetUnreadChatMessagesResponse(byte MsgVersion, UInt16 ReferenceMsgID, ChatMsgNotification[] Messages) : base(ReferenceMsgID) {
            _Messages = Messages;
            _MsgVersion = MsgVersion;
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.GetUnreadChatMessagesResponse;
            }
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            // The count and the loop bound use the same 16-bit cast, so the number written always
            // equals the number of entries sent. With 70000 messages, both become 4464.
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_Messages.Length);
            for (int i = 0; i < (UInt16)_Messages.Length; i++)
            {
                if (_MsgVersion > 1)
                {
                    ByteStream.WriteByte(_Messages[i].MsgVersion);
                }
                _Messages[i].DoEncode(ByteStream);
            }
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            _Messages = new ChatMsgNotification[ZaldaroMessageDecoder.ReadUShort(ByteStream)];
            for (int i = 0; i < (UInt16)_Messages.Length; i++)
            {
                // With no per-message byte on the wire, each notification is built and decoded as
                // version 1.
                byte version = 1;
                if (_MsgVersion > 1)
                {
                    version = (byte)ByteStream.ReadByte();
                }
                _Messages[i] = new ChatMsgNotification(version);
                _Messages[i].DoDecode(ByteStream);
            }
        }
    }
}
