/*
 * Wire form of a project: name, project id and inbox id, in that order, through the shared encoder
 * and decoder. DecodeOptional and EncodeOptional add a presence byte in front, so other messages
 * can carry a null project.
 */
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

        /// <summary>A project that may be null: preceded by 1 when there is one, 0 when not.</summary>
        public static ProjectInfo DecodeOptional(Stream ByteStream)
        {
            // Any byte other than 1 reads as no project, including the -1 that ReadByte returns at
            // the end of the stream.
            if (ByteStream.ReadByte() != 1)
                return null;
            ProjectInfo project = new ProjectInfo();
            project.Decode(ByteStream);
            return project;
        }

        public static void EncodeOptional(Stream ByteStream, ProjectInfo Project)
        {
            // For null, only the 0 byte is written, which keeps the reader in step because
            // DecodeOptional then consumes exactly that one byte.
            ByteStream.WriteByte((Byte)(Project != null ? 1 : 0));
            if (Project != null)
                Project.Encode(ByteStream);
        }

    }
}
