/*
 * Reply to a download request giving two names and a size. Encode writes the base response, then
 * the FTP file name, the display name and the 64-bit size. Decode reads them in that same order,
 * so reordering one side breaks the other.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class DownloadFileResponse : ZaldaroResponse
    {
        private String _FtpFileName;
        private String _FileName;
        private UInt64 _FileSize;

        public String FtpFileName { get { return _FtpFileName; } }
        public String FileName { get { return _FileName; } }
        public UInt64 FileSize { get { return _FileSize; } }

        protected DownloadFileResponse() { }
        internal DownloadFileResponse(Stream ByteStream) : base( ByteStream ) { }

        public DownloadFileResponse(UInt16 ReferenceMsgID, String FtpFileName, String FileName, UInt64 FileSize) : base(ReferenceMsgID) {
            _FtpFileName = FtpFileName;
            _FileName = FileName;
            _FileSize = FileSize;
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.DownloadFileResponse;
            }
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            // Both names are strings read back by ReadString, which expects a length prefix and
            // UTF-8 bytes. Only their position in the stream tells the reader which name is which.
            ZaldaroMessageEncoder.Write(ByteStream, _FtpFileName);
            ZaldaroMessageEncoder.Write(ByteStream, _FileName);
            ZaldaroMessageEncoder.Write(ByteStream, _FileSize);
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            _FtpFileName = ZaldaroMessageDecoder.ReadString(ByteStream);
            _FileName = ZaldaroMessageDecoder.ReadString(ByteStream);
            _FileSize = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }
    }
}
