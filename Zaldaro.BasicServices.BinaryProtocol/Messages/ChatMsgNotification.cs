/*
 * Delivers one chat message with its author's login and service type, the text, the message and
 * chat IDs, the attendant logins and the timestamps. Encode and Decode just forward to the public
 * DoEncode and DoDecode, so the same layout can also be driven directly on a stream. The byte
 * order DoEncode writes must match the order DoDecode reads, field by field.
 */
using System;
using System.Text;
using System.IO;
using Zaldaro.BasicServicesModel;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class ChatMsgNotification : ZaldaroNotification
    {
        // The MsgVersioning occurs implicitly.  
        // A version 1 message ends with the _Timestamp
        // A version 2 message adds an additional UTC timestamp at the end - _UTCTimestamp
        TextMessage _Msg;
        UInt64 _MsgID;
        UInt64 _ChatID;
        string[] _Attendants;
        DateTime _Timestamp;
        DateTime _UTCTimestamp;

        public UInt64 MsgID
        {
            get
            {
                return this._MsgID;
            }
        }

        public TextMessage Msg
        {
            get
            {
                return this._Msg;
            }
        }

        public UInt64 ChatID
        {
            get
            {
                return this._ChatID;
            }
        }
        
        public DateTime Timestamp 
        {
            get
            {
                return this._Timestamp;
            }
        }


        public DateTime UTCTimestamp
        {
            get
            {
                return this._UTCTimestamp;
            }
        }

        public string[] Attendants
        {
            get
            {
                return this._Attendants;
            }
        }

        internal ChatMsgNotification() {}

        /// <summary>
        /// Setting the version here decides whether DoDecode reads the trailing UTC timestamp when
        /// it is called directly on an instance that never went through the Stream constructor.
        /// </summary>
        internal ChatMsgNotification(byte MsgVersion)
        {
            this._MsgVersion = MsgVersion;
        }

        internal ChatMsgNotification(Stream ByteStream) : base(ByteStream) { }

        public ChatMsgNotification(TextMessage Msg, UInt64 MsgID, UInt64 ChatID, string[] Attendants, DateTime Timestamp)
        {
            this._Msg = Msg;
            this._MsgID = MsgID;
            this._ChatID = ChatID;
            this._Attendants = Attendants;
            this._Timestamp = Timestamp;
        }

        public ChatMsgNotification(TextMessage Msg, UInt64 MsgID, UInt64 ChatID, string[] Attendants, DateTime Timestamp, DateTime UTCTimestamp)
        {
            this._Msg = Msg;
            this._MsgID = MsgID;
            this._ChatID = ChatID;
            this._Attendants = Attendants;
            this._Timestamp = Timestamp;
            this._UTCTimestamp = UTCTimestamp;
            // Version 2 makes DoEncode append the UTC timestamp after the local one.
            this._MsgVersion = 2;
        }

        public override short MessageType { get { return (short)BasicServiceMessages.ChatMsgNotification; } }
        
        protected override void Decode(Stream ByteStream)
        {
            this.DoDecode(ByteStream);
        }

        public void DoDecode(Stream ByteStream)
        {
            string UserLogin = ZaldaroMessageDecoder.ReadString(ByteStream);
            // The service type is one raw byte that follows the login string.
            ServiceType ST = (ServiceType)ByteStream.ReadByte();

            SessionInfo Author = new SessionInfo(UserLogin, ST);
            string MsgBody = ZaldaroMessageDecoder.ReadString(ByteStream);
            this._Msg = new TextMessage(Author, MsgBody);

            // MsgID and ChatID are read as two raw 8-byte blocks through BitConverter, so they use
            // the machine's byte order, matching DoEncode, which writes BitConverter.GetBytes
            // output.
            Byte[] Arg = new Byte[8];
            ByteStream.Read(Arg, 0, 8);
            this._MsgID = BitConverter.ToUInt64(Arg, 0);
            ByteStream.Read(Arg, 0, 8);
            this._ChatID = BitConverter.ToUInt64(Arg, 0);

            // The attendant count is a single byte, ranging 0 to 255. For example, 0x03 means
            // three strings follow before the timestamp.
            Byte c = (Byte)ByteStream.ReadByte();
            
            _Attendants = new string[c];
            for (int i = 0; i < c; i++)
            {
                _Attendants[i] = ZaldaroMessageDecoder.ReadString(ByteStream);
            }

            this._Timestamp = ZaldaroMessageDecoder.ReadDateTime(ByteStream);

            // The version comes from the header read by the base Stream constructor, or from the
            // byte constructor when DoDecode is called directly.
            if (this._MsgVersion > 1)
            {
                this._UTCTimestamp = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
            }
        }

        protected override void Encode(Stream ByteStream)
        {
            this.DoEncode(ByteStream);
        }

        public void DoEncode(Stream ByteStream)
        {
            // Write order mirrors DoDecode: login, service-type byte, body, MsgID, ChatID,
            // attendant count, attendants, timestamp, then the optional UTC timestamp.
            ZaldaroMessageEncoder.Write(ByteStream, this._Msg.Sender.Username);
            ByteStream.WriteByte((byte)this._Msg.Sender.ServiceType);
            ZaldaroMessageEncoder.Write(ByteStream, this._Msg.MessageBody);
            ByteStream.Write(BitConverter.GetBytes(this._MsgID), 0, 8);
            ByteStream.Write(BitConverter.GetBytes(this._ChatID), 0, 8);
            ByteStream.WriteByte((byte)_Attendants.Length);

            for (int i = 0; i < _Attendants.Length; i++)
            {
                ZaldaroMessageEncoder.Write(ByteStream, _Attendants[i]);
            }
            ZaldaroMessageEncoder.Write(ByteStream, _Timestamp);

            if (this._MsgVersion > 1)
            {
                ZaldaroMessageEncoder.Write(ByteStream, this._UTCTimestamp);
            }
        }
    }
}
