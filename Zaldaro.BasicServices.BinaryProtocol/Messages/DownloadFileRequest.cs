/*
 * Session request naming the file to download by a 64-bit ID. Encode writes the ID after the base
 * fields, and Decode reads it from that same position.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class DownloadFileRequest : InSessionRequest
    {
        private UInt64 _FileID;

        public UInt64 FileID { get { return _FileID; } }

        protected DownloadFileRequest() { }
        internal DownloadFileRequest(Stream ByteStream) : base( ByteStream ) { }

        public DownloadFileRequest(UInt64 SessionID, UInt64 FileID) : base(SessionID) {
            _FileID = FileID;
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            ZaldaroMessageEncoder.Write(ByteStream, _FileID);
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            // Mirrors Encode: base fields first, then exactly eight bytes for the file ID. A
            // stream that returns fewer bytes makes ReadULong throw.
            _FileID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.DownloadFileRequest;
            }
        }
    }
}
