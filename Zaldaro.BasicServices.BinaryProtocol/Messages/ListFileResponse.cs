/*
 * Reply listing files in a layout that grows with the message version. After a 16-bit count, each
 * entry carries an ID, name, extension, type and description. Version 2 adds transfer and
 * insertion dates, and version 3 also adds their UTC forms, so a version 3 entry holds an ID, four
 * strings and four dates. Decode applies the same thresholds, so both sides must use the same
 * version.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Zaldaro.BasicServicesModel;


namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class ListFileResponse : ZaldaroResponse
    {
        /// <summary>
        /// Returns a fresh array on each call, so callers cannot change the internal list through
        /// it.
        /// </summary>
        public ZaldaroFileInfo[] Files { get { return _Files.ToArray(); } }
        private List<ZaldaroFileInfo> _Files = new List<ZaldaroFileInfo>();

        protected ListFileResponse() { }
        internal ListFileResponse(Stream ByteStream) : base( ByteStream ) { }

        public ListFileResponse(byte MsgVersion, UInt16 ReferenceMsgID, ZaldaroFileInfo[] files) : base(ReferenceMsgID) {
            _MsgVersion = MsgVersion;
            _Files.AddRange(files);
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.ListFileResponse;
            }
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            // The count travels as 16 bits, so the format carries at most 65535 entries.
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_Files.Count);
            foreach (ZaldaroFileInfo mfi in _Files)
            {
                ZaldaroMessageEncoder.Write(ByteStream, mfi.Id);
                ZaldaroMessageEncoder.Write(ByteStream, mfi.Name);
                ZaldaroMessageEncoder.Write(ByteStream, mfi.Extension);
                ZaldaroMessageEncoder.Write(ByteStream, mfi.Type);
                ZaldaroMessageEncoder.Write(ByteStream, mfi.Description);
                // The thresholds are cumulative: version 3 writes both date pairs, local first and
                // then UTC.
                if (_MsgVersion > 1)
                {
                    ZaldaroMessageEncoder.Write(ByteStream, mfi.TransferDate);
                    ZaldaroMessageEncoder.Write(ByteStream, mfi.InsertionDate);
                }
                if (_MsgVersion > 2)
                {
                    ZaldaroMessageEncoder.Write(ByteStream, mfi.UTCTransferDate);
                    ZaldaroMessageEncoder.Write(ByteStream, mfi.UTCInsertionDate);
                }
            }
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            UInt16 nFiles = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            for (int i = 0; i < nFiles; i++)
            {
                ZaldaroFileInfo mfi = new ZaldaroFileInfo();                
                // The ID is read as eight bytes and narrowed to 32 bits, keeping only the low half
                // of the value.
                mfi.Id = (UInt32)ZaldaroMessageDecoder.ReadULong(ByteStream);
                mfi.Name = ZaldaroMessageDecoder.ReadString(ByteStream);
                mfi.Extension = ZaldaroMessageDecoder.ReadString(ByteStream);
                mfi.Type = ZaldaroMessageDecoder.ReadString(ByteStream);
                mfi.Description = ZaldaroMessageDecoder.ReadString(ByteStream);
                if (_MsgVersion > 1)
                {
                    mfi.TransferDate = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
                    mfi.InsertionDate = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
                }
                if (_MsgVersion > 2)
                {
                    // Each date is eight bytes of ticks, read by ReadDateTime.
                    mfi.UTCTransferDate = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
                    mfi.UTCInsertionDate = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
                }
                _Files.Add(mfi);
            }
        }
    }
}
