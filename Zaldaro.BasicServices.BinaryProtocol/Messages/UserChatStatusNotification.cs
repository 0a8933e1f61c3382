/*
 * Tells chat members that the status of one or more users in a chat changed: a local timestamp,
 * the chat ID, the list of user logins, a joined flag and, from version 2, a UTC timestamp. Encode
 * writes and Decode reads these fields in that same order. The base Stream constructor has already
 * read the version header before Decode runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class UserChatStatusNotification : ZaldaroNotification
    {
        UInt64 _ChatID;
        DateTime _Timestamp;
        string[] _UserLogin;
        /// <summary>
        /// Sent as one byte, 1 for true and 0 for false; on decode any non-zero byte counts as
        /// true.
        /// </summary>
        bool _Joined;
        DateTime _UTCTimestamp;

        public UInt64 ChatID { get { return this._ChatID; } }
        public DateTime Timestamp { get { return _Timestamp; } }
        public DateTime UTCTimestamp { get { return _UTCTimestamp; } }
        public string[] UserLogin { get { return _UserLogin; } }
        public bool Joined { get { return _Joined; } }
        protected UserChatStatusNotification() { }
        internal UserChatStatusNotification(Stream ByteStream):base(ByteStream){}

        public UserChatStatusNotification(DateTime Timestamp, UInt64 ChatID, string[] UserLogin, bool Joined)
        {
            this._Timestamp = Timestamp;
            this._ChatID = ChatID;
            this._UserLogin = UserLogin;
            this._Joined = Joined;
        }

        public UserChatStatusNotification(DateTime Timestamp, UInt64 ChatID, string[] UserLogin, bool Joined, DateTime UTCTimestamp)
        {
            this._Timestamp = Timestamp;
            this._ChatID = ChatID;
            this._UserLogin = UserLogin;
            this._Joined = Joined;
            this._UTCTimestamp = UTCTimestamp;
            // Version 2 adds the trailing UTC timestamp; the four-argument constructor leaves the
            // version at 1.
            this._MsgVersion = 2;
        }

        public override short MessageType { get { return (short)BasicServiceMessages.UserChatStatusNotification; } }

        protected override void Decode(Stream ByteStream)
        {
            _Timestamp = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
            _ChatID = ZaldaroMessageDecoder.ReadULong(ByteStream);

            // The login count is one byte, 0 to 255. For example, a count of 2 reads two strings
            // and then the joined byte.
            Byte c = (byte)ByteStream.ReadByte();
            List<string> ls = new List<string>();
            for (int i = 0; i < c; i++)
            {
                ls.Add(ZaldaroMessageDecoder.ReadString(ByteStream));
            }
            _UserLogin = ls.ToArray();
            this._Joined = (ByteStream.ReadByte() != 0);

            if(this._MsgVersion > 1)
            {
                this._UTCTimestamp = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
            }
        }

        protected override void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoder.Write(ByteStream, _Timestamp);
            ZaldaroMessageEncoder.Write(ByteStream, _ChatID);
            // The length is cast to byte to match the one-byte count Decode expects.
            ByteStream.WriteByte((byte)_UserLogin.Length);
            foreach (string s in _UserLogin)
            {
                ZaldaroMessageEncoder.Write(ByteStream, s);
            }
            ByteStream.WriteByte(_Joined ? (byte)1 : (byte)0);

            if(this._MsgVersion > 1)
            {
                ZaldaroMessageEncoder.Write(ByteStream, this._UTCTimestamp);
            }
        }
    }
}
