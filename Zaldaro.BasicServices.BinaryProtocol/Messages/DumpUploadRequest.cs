/*
 * Session request describing an uploaded dump: an uploaded file name, a file path, a dump type and
 * a map from file names to 64-bit lengths. Entries are added with AddFile before sending. Encode
 * writes the two strings, the type as one byte, a 16-bit count, and then each name followed by its
 * length. Decode reads the same sequence back into the dictionary.
 */
using System;
using System.IO;
using Zaldaro.BasicServicesModel;
using System.Collections.Generic;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class DumpUploadRequest : InSessionRequest
    {
        private string _UploadedFileName = null;
        private string _filepath;
        private DumpType _DumpType;

        public DumpType DumpType
        {
            get { return _DumpType; }
        }
       
        public string UploadedFileName { get { return _UploadedFileName; } }

        public string Filepath { get { return _filepath; } }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same file name is added twice, so each
        /// name appears at most once.
        /// </summary>
        public void AddFile(string file, UInt64 length)
        {
            _Files.Add(file, length);
        }

        public Dictionary<string, UInt64> Files { get { return _Files; } }
        /// <summary>
        /// Instance field initializers run before any base constructor, so the dictionary already
        /// exists when the stream constructor is used.
        /// </summary>
        private Dictionary<string, UInt64> _Files = new Dictionary<string, UInt64>();

        protected DumpUploadRequest() { }
        internal DumpUploadRequest(Stream ByteStream) : base(ByteStream) { }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SessionID">Id of the current session</param>
        /// <param name="UploadedFileName">Name of the uploaded file</param>
        public DumpUploadRequest(UInt64 SessionID, string UploadedFileName, string filepath, DumpType dumpType) : base(SessionID) {
            _UploadedFileName = UploadedFileName;
            _filepath = filepath;
            _DumpType = dumpType;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, _UploadedFileName);
            ZaldaroMessageEncoder.Write(ByteStream, _filepath);
            ByteStream.WriteByte((byte)_DumpType);

            // The count goes out as 16 bits, so the format carries at most 65535 entries.
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_Files.Count);

           

            foreach (string f in _Files.Keys)
            {
                ZaldaroMessageEncoder.Write(ByteStream, f);
                ZaldaroMessageEncoder.Write(ByteStream, _Files[f]);

            }

        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            _UploadedFileName = ZaldaroMessageDecoder.ReadString(ByteStream);
            _filepath = ZaldaroMessageDecoder.ReadString(ByteStream);
            this._DumpType = (DumpType)ByteStream.ReadByte();

            UInt16 count = ZaldaroMessageDecoder.ReadUShort(ByteStream);

            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so the name is read before its length,
                // matching Encode. A repeated name in the stream makes Add throw.
                _Files.Add(ZaldaroMessageDecoder.ReadString(ByteStream), ZaldaroMessageDecoder.ReadULong(ByteStream));
            }
        }

        public override short MessageType
        {
            get
            {
                return (short)BasicServiceMessages.DumpUploadRequest;
            }
        }

    }
}
