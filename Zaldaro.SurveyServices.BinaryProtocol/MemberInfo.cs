/*
 * Holds a user login and an inbox ID and moves them to and from a binary stream, login string
 * first and then the 64-bit ID. Decode and Encode must keep this same order.
 */
using System;
using System.IO;
using Zaldaro.SurveyServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol;

namespace Zaldaro.SurveyServices.BinaryProtocol
{
    public class MemberInfo
    {
        public UInt64 InboxID;
        public string UserLogin;

        public void Decode(Stream ByteStream)
        {
            UserLogin = ZaldaroMessageDecoder.ReadString(ByteStream);
            InboxID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }

        public void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoder.Write(ByteStream, UserLogin);
            ZaldaroMessageEncoder.Write(ByteStream, InboxID);
        }

    }
}
