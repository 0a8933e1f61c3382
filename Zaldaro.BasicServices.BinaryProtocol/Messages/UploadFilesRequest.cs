/*
 * Announces an upload within a session: an uploaded file name, a set of file names each with a
 * 64-bit length, and a list of destination inbox IDs. Callers build it with the constructor, then
 * call AddFile and AddInbox before it is encoded. On the receiving side, Decode fills the same
 * collections from the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class UploadFilesRequest : InSessionRequest
    {
        /// <summary>
        /// Field initializers run before the base Stream constructor calls Decode, so both
        /// collections already exist when decoding adds to them.
        /// </summary>
        private Dictionary<string, UInt64> _Files = new Dictionary<string, UInt64>();    // Key = FileName
        public Dictionary<string, UInt64> Files
        {
            get
            {
                return this._Files;
            }
        }

        private List<UInt64> _Inboxes = new List<UInt64>();
        /// <summary>
        /// Returns a new array on each call, so changing it does not touch the request, unlike
        /// Files, which exposes the live dictionary.
        /// </summary>
        public UInt64[] DestinationInboxes
        {
            get
            {
                return _Inboxes.ToArray();
            }
        }

        private String _UploadedFileName;
        public String UploadedFileName
        {
            get
            {
                return _UploadedFileName;
            }
        }

        protected UploadFilesRequest() : base() { }
        internal UploadFilesRequest(Stream ByteStream) : base(ByteStream) { }
        public UploadFilesRequest(UInt64 SessionID, String UploadedFileName) : base(SessionID) { this._UploadedFileName = UploadedFileName; }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, this._UploadedFileName);
            // Both counts are 16-bit, ranging 0 to 65535 on the wire. Files are written as
            // name-then-length pairs in dictionary enumeration order.
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_Files.Count);
            foreach (string file in _Files.Keys)
            {
                ZaldaroMessageEncoder.Write(ByteStream, file);
                ZaldaroMessageEncoder.Write(ByteStream, _Files[file]);
            }
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_Inboxes.Count);
            foreach (Int64 h in _Inboxes)
            {
                ZaldaroMessageEncoder.Write(ByteStream, h);
            }
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            _UploadedFileName = ZaldaroMessageDecoder.ReadString(ByteStream);
            UInt16 count = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            for (int i = 0; i < count; i++)
            {
                // The name is read before its length because C# evaluates arguments left to right;
                // a file name arriving twice makes Dictionary.Add throw.
                _Files.Add(ZaldaroMessageDecoder.ReadString(ByteStream), ZaldaroMessageDecoder.ReadULong(ByteStream));
            }
            count = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            for (int i = 0; i < count; i++)
            {
                _Inboxes.Add(ZaldaroMessageDecoder.ReadULong(ByteStream));
            }
        }

        public void AddFile(string file, UInt64 length)
        {
            // Each name is a dictionary key, so adding a name already present throws.
            _Files.Add(file, length);
        }

        public void AddInbox(UInt64 ID)
        {
            _Inboxes.Add(ID);
        }

        public override short MessageType { get { return (short)BasicServiceMessages.UploadFilesRequest; } }
    }
}
