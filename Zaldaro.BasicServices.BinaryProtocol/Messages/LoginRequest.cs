/*
 * Carries a login attempt: username, password, the requested service type and, from version 3 on,
 * a flag asking to disconnect an existing session. Unlike the in-session requests, it derives
 * directly from ZaldaroMessage, so no session ID precedes its fields. The caller picks the version
 * in the public constructor, and that version, carried in the header, decides whether the trailing
 * flag byte is written and read.
 */
using System;
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.BasicServicesModel;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class LoginRequest : ZaldaroMessage
    {
        /// <summary>
        /// Username and password are written as length-prefixed UTF-8 strings by
        /// ZaldaroMessageEncoder.Write.
        /// </summary>
        protected string _Username;
        protected string _Password;

        protected ServiceType _RequestedServiceType;
        private bool _DisconnectExistingSession;

        public string Username
        {
            get
            {
                return this._Username;
            }
        }

        public string Password
        {
            get
            {
                return this._Password;
            }
        }

        public ServiceType RequestedServiceType
        {
            get
            {
                return this._RequestedServiceType;
            }
        }

        public bool DisconnectExistingSession
        {
            get
            {
                return this._DisconnectExistingSession;
            }
        }

        protected LoginRequest(){}

        internal LoginRequest(Stream ByteStream) : base(ByteStream) { }

        /*
         * Prefabricated messages
         */

        public LoginRequest(byte MsgVersion, string username, string password, ServiceType requestedServiceType, bool DisconnectExistingSession)
        {
            this._MsgVersion = MsgVersion;
            this._Username = username;
            this._Password = password;
            this._RequestedServiceType = requestedServiceType;
            this._DisconnectExistingSession = DisconnectExistingSession;
        }

        protected override void Decode(Stream ByteStream)
        {
            this._Username = ZaldaroMessageDecoder.ReadString(ByteStream);
            this._Password = ZaldaroMessageDecoder.ReadString(ByteStream);

            this._RequestedServiceType = (ServiceType)ByteStream.ReadByte();

            // Versions 1 and 2 end after the service-type byte. From version 3 one more byte
            // follows, and any non-zero value means true. For example, a version-2 login never
            // carries the flag, so DisconnectExistingSession stays false.
            if (_MsgVersion > 2)
            {
                this._DisconnectExistingSession = (ByteStream.ReadByte() != 0);
            }
        }

        protected override void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoder.Write(ByteStream, this._Username);
            ZaldaroMessageEncoder.Write(ByteStream, this._Password);
            ByteStream.WriteByte((byte)this._RequestedServiceType);

            if (_MsgVersion > 2)
            {
                ByteStream.WriteByte(_DisconnectExistingSession ? (byte)1 : (byte)0);
            }
        }

        public override short MessageType
        {
            get
            {
                return (Int16)BasicServiceMessages.LoginRequest;
            }
        }
    }
}
