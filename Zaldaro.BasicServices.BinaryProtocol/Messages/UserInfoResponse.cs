/*
 * Reply carrying an array of user records. Unlike most messages here, the count is written and
 * read directly with BitConverter as two bytes in the machine's byte order, not through the
 * encoder and decoder helpers. Each record then follows in the same layout LoginResponse uses:
 * five strings and one services byte.
 */
using System;
using System.Text;
using System.IO;
using Zaldaro.BasicServicesModel;


namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class UserInfoResponse : ZaldaroResponse
    {
        UserInfo[] _UsersInfo;
        public UserInfo[] UsersInfo { get { return _UsersInfo; } }

        protected UserInfoResponse() { }
        internal UserInfoResponse(Stream ByteStream) : base(ByteStream) { }

        public UserInfoResponse(UInt16 ReferenceMsgID, UserInfo[] UsersInfo)
            : base(ReferenceMsgID)
        {
            _UsersInfo = UsersInfo;
        }


        public override short MessageType
        {
            get { return (short)BasicServiceMessages.UserInfoResponse;}
        }

        /// <summary>
        /// Must mirror DecodeUI field for field; changing one without the other shifts every later
        /// record.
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
            UI.LoggedServices = (byte)ByteStream.ReadByte();
            
            return UI;
        }


        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);

            byte[] b = new byte[2];
            // Both bytes come from a single Read call, and BitConverter.ToUInt16 turns them into
            // the record count. On a little-endian machine, bytes 03 00 give 3.
            ByteStream.Read(b, 0, 2);
            _UsersInfo = new UserInfo[BitConverter.ToUInt16(b, 0)];
            for (int i = 0; i < _UsersInfo.Length; i++)
            {
                _UsersInfo[i] = DecodeUI(ByteStream);
            }
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            UInt16 len = (UInt16)_UsersInfo.Length;
            // GetBytes of a UInt16 yields exactly two bytes, so the Write length matches.
            ByteStream.Write(BitConverter.GetBytes(len), 0, 2);
            foreach (UserInfo UI in _UsersInfo)
            {
                EncodeUI(UI, ByteStream);
            }
        }

    }
}
