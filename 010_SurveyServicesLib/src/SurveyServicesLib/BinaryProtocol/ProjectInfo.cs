using System;
using System.IO;
using Zaldaro.SurveyServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol;

namespace Zaldaro.SurveyServices.BinaryProtocol
{
    public class ProjectInfo
    {
        public string Name;
        public UInt64 ProjectID;
        public UInt64 ProjectInboxID;

        public void Decode(Stream ByteStream)
        {
            Name = ZaldaroMessageDecoder.ReadString(ByteStream);
            ProjectID = ZaldaroMessageDecoder.ReadULong(ByteStream);
            ProjectInboxID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }

        public void Encode(Stream ByteStream)
        {
            ZaldaroMessageEncoder.Write(ByteStream, Name);
            ZaldaroMessageEncoder.Write(ByteStream, ProjectID);
            ZaldaroMessageEncoder.Write(ByteStream, ProjectInboxID);
        }

    }
}
