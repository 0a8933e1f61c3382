/*
 * Defines two in-session requests that target a chat by ID: one posts a text message into it and
 * one leaves it. Both extend InSessionRequest, so each payload starts with the 8-byte session ID
 * handled by the base Encode and Decode. The chat ID follows, and the posting request adds its
 * message string after that.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class ChatMsgRequest : InSessionRequest
    {
        private UInt64 _ChatID;
        private string _Msg;

        public UInt64 ChatID
        {
            get
            {
                return this._ChatID;
            }
        }

        public string Msg
        {
            get
            {
                return this._Msg;
            }
        }

        protected ChatMsgRequest() {}

        internal ChatMsgRequest(Stream ByteStream) : base(ByteStream) { }

        public ChatMsgRequest(UInt64 SessionID, UInt64 ChatID, string Msg)
            : base(SessionID)
        {
            this._ChatID = ChatID;
            this._Msg = Msg;
        }

        protected override void Decode(Stream ByteStream)
        {
            // The base call must run first because the session ID sits ahead of the chat fields on
            // the wire; reading it later would shift every following field.
            base.Decode(ByteStream);
            this._ChatID = ZaldaroMessageDecoder.ReadULong(ByteStream);
            this._Msg = ZaldaroMessageDecoder.ReadString(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, this._ChatID);
            ZaldaroMessageEncoder.Write(ByteStream, this._Msg);
        }

        public override short MessageType { get { return (short)BasicServiceMessages.ChatMsgRequest; } }
    }

    public class LeaveChatRequest : InSessionRequest
    {
        private UInt64 _ChatID;

        public UInt64 ChatID { get { return this._ChatID; } }

        protected LeaveChatRequest() {}

        internal LeaveChatRequest(Stream ByteStream) : base(ByteStream) { }

        public LeaveChatRequest(UInt64 SessionID, UInt64 ChatID)
            : base(SessionID)
        {
            this._ChatID = ChatID;
        }

        protected override void Decode(Stream ByteStream)
        {
            // Same ordering rule as ChatMsgRequest: session ID first, then the chat ID.
            base.Decode(ByteStream);
            this._ChatID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, this._ChatID);
        }

        public override short MessageType { get { return (short)BasicServiceMessages.LeaveChatRequest; } }
    }
}
