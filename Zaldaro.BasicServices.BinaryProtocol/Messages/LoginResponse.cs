/*
 * Login reply built on IDResponse. The two public constructors choose the layout: without user
 * details the version is 1 and only the base fields travel; with them the version is 2 and Encode
 * appends the user record. Decode checks MsgVersion after base.Decode, so the user record is read
 * only when that version is above 1.
 */
using System;
using System.IO;
using Zaldaro.BasicServicesModel;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class LoginResponse : IDResponse
    {
        private UserInfo _UserInformation;
        public UserInfo UserInformation { get { return _UserInformation; } }

        internal LoginResponse(Stream ByteStream) : base( ByteStream ) { }
        protected LoginResponse() { }

        public LoginResponse(UInt16 ReferenceMsgID, UInt64 ID) : base(ReferenceMsgID, ID) {
            // At version 1, Encode writes nothing after the base fields.
            _MsgVersion = 1;
        }

        public LoginResponse(UInt16 ReferenceMsgID, UInt64 ID, UserInfo UserInformation) : base(ReferenceMsgID, ID)
        {
            _MsgVersion = 2;
            _UserInformation = UserInformation;
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.LoginResponse;
            }
        }

        /// <summary>
        /// The field order here is the wire layout and must stay identical to DecodeUI: five
        /// strings, then LoggedServices as one raw byte.
        /// </summary>
        protected void EncodeUI(UserInfo UI, Stream ByteStream)
        {
            ZaldaroMessageEncoder.Write(ByteStream, UI.Company);
            ZaldaroMessageEncoder.Write(ByteStream, UI.Login);
            ZaldaroMessageEncoder.Write(ByteStream, UI.Role);
            ZaldaroMessageEncoder.Write(ByteStream, UI.Name);
            ZaldaroMessageEncoder.Write(ByteStream, UI.Surname);
            ByteStream.WriteByte(UI.LoggedServices);
        }

        protected UserInfo DecodeUI(Stream ByteStream)
        {
            UserInfo UI = new UserInfo();
            UI.Company = ZaldaroMessageDecoder.ReadString(ByteStream);
            UI.Login = ZaldaroMessageDecoder.ReadString(ByteStream);
            UI.Role = ZaldaroMessageDecoder.ReadString(ByteStream);
            UI.Name = ZaldaroMessageDecoder.ReadString(ByteStream);
            UI.Surname = ZaldaroMessageDecoder.ReadString(ByteStream);
            // ReadByte returns an int, which is -1 at end of stream. The cast keeps only the low 8
            // bits.
            UI.LoggedServices = (byte)ByteStream.ReadByte();

            return UI;
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode(ByteStream);

            if (MsgVersion > 1)
            {
                EncodeUI(_UserInformation, ByteStream);
            }

        }

        protected override void Decode(Stream ByteStream) {
            base.Decode(ByteStream);
            if (MsgVersion > 1)
            {
                _UserInformation = DecodeUI(ByteStream);
            }
        }
    }
}
