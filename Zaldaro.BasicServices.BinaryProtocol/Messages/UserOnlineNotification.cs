/*
 * Announces a change in the logged state of a user session: a local timestamp, the user's login
 * and service type, a logged flag and, from version 2, a UTC timestamp. Decode rebuilds the login
 * and service type into a SessionInfo, and Encode takes them back out of it. Both sides must keep
 * the order timestamp, login, service-type byte, flag, then the optional UTC timestamp.
 */
using System;
using System.IO;
using Zaldaro.BasicServicesModel;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class UserOnlineNotification : ZaldaroNotification
    {
        private DateTime _Timestamp;

        /// <summary>
        /// Only its Username and ServiceType go on the wire, and decoding rebuilds it from just
        /// those two values.
        /// </summary>
        private SessionInfo _SessionInformation;

        private bool _Logged;

        private DateTime _UTCTimestamp;

        public SessionInfo SessionInformation
        {
            get
            {
                return this._SessionInformation;
            }
        }

        public bool Logged
        {
            get
            {
                return this._Logged;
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

        protected UserOnlineNotification() { }
        
        internal UserOnlineNotification(Stream ByteStream)
            : base(ByteStream) { }

        public UserOnlineNotification(DateTime Timestamp 
                                      , SessionInfo SessionInformation
                                      , bool Logged)
        {
            this._Timestamp = Timestamp;
            this._SessionInformation = SessionInformation;
            this._Logged = Logged;
        }

        public UserOnlineNotification(DateTime Timestamp
                                      , SessionInfo SessionInformation
                                      , bool Logged
                                      , DateTime UTCTimestamp)
        {
            this._Timestamp = Timestamp;
            this._SessionInformation = SessionInformation;
            this._Logged = Logged;
            this._UTCTimestamp = UTCTimestamp;
            // Version 2 makes Encode and Decode handle the extra UTC timestamp; the three-argument
            // constructor keeps version 1.
            this._MsgVersion = 2;
        }

        public override short MessageType { get { return (short)BasicServiceMessages.UserOnlineNotification; } }

        protected override void Decode(Stream ByteStream)
        {
            _Timestamp = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
            string UserLogin = ZaldaroMessageDecoder.ReadString(ByteStream);
            ServiceType ST = (ServiceType)ByteStream.ReadByte();
            _SessionInformation = new SessionInfo(UserLogin, ST);
            // Any non-zero byte decodes as true; Encode only writes 1 or 0.
            _Logged = (ByteStream.ReadByte() != 0);

            if(this._MsgVersion > 1)
            {
                this._UTCTimestamp = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
            }
        }

        protected override void Encode(Stream ByteStream)
        {

            ZaldaroMessageEncoder.Write(ByteStream, _Timestamp);
            // Requires a non-null SessionInformation, since its members are read directly.
            ZaldaroMessageEncoder.Write(ByteStream, _SessionInformation.Username);
            ByteStream.WriteByte((byte)_SessionInformation.ServiceType);
            ByteStream.WriteByte(this._Logged ? (byte)1 : (byte)0);

            if (this._MsgVersion > 1)
            {
                ZaldaroMessageEncoder.Write(ByteStream, this._UTCTimestamp);
            }
        }
    }
}
