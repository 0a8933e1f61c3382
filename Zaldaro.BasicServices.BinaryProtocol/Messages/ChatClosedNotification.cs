/*
 * Carries the notice that a chat has ended: a local timestamp and the chat ID, plus a UTC
 * timestamp when the message version is 2 or higher. A sender builds it with a public constructor
 * and writes it with Encode. A receiver rebuilds it through the Stream constructor, where the base
 * class reads the version header before calling Decode, so the version check there sees the
 * received value.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class ChatClosedNotification : ZaldaroNotification
    {
        UInt64 _ChatID;
        DateTime _Timestamp;
        DateTime _UTCTimestamp;

        public UInt64 ChatID { get { return _ChatID; } }
        public DateTime Timestamp { get { return _Timestamp; } }
        public DateTime UTCTimestamp { get { return _UTCTimestamp; } }

        protected ChatClosedNotification() { }

        internal ChatClosedNotification(Stream ByteStream) : base(ByteStream){ }

        public ChatClosedNotification(DateTime Timestamp, UInt64 ChatID)
        {
            this._Timestamp = Timestamp;
            this._ChatID = ChatID;
        }

        public ChatClosedNotification(DateTime Timestamp, UInt64 ChatID, DateTime UTCTimestamp)
        {
            this._Timestamp = Timestamp;
            this._ChatID = ChatID;
            this._UTCTimestamp = UTCTimestamp;
            // Only this constructor raises the version to 2, which makes Encode append the UTC
            // timestamp. The two-argument constructor keeps the default version 1 and leaves
            // UTCTimestamp at default(DateTime).
            this._MsgVersion = 2;
        }

        public override short MessageType { get { return (short)BasicServiceMessages.ChatClosedNotification; } }

        protected override void Decode(Stream ByteStream)
        {
            this._Timestamp = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
            this._ChatID = ZaldaroMessageDecoder.ReadULong(ByteStream);

            if(this.MsgVersion > 1)
            {
                this._UTCTimestamp = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
            }
        }

        protected override void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoder.Write(ByteStream, this._Timestamp);
            ZaldaroMessageEncoder.Write(ByteStream, this._ChatID);

            if(this.MsgVersion > 1)
            {
                ZaldaroMessageEncoder.Write(ByteStream, this._UTCTimestamp);
            }
        }
    }
}
