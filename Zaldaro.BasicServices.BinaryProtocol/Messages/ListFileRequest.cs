/*
 * Session request carrying one 64-bit inbox ID. Encode appends it after the base fields, and
 * Decode reads it from the same place.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class ListFileRequest : InSessionRequest
    {
        private UInt64 _InboxID;
        public UInt64 InboxID { get { return _InboxID; } }

        protected ListFileRequest() { }
        internal ListFileRequest(Stream ByteStream) : base( ByteStream ) { }

        /// <summary>
        /// The caller supplies the message version directly. It is assigned after the base
        /// constructor has run, so it overrides anything that constructor set.
        /// </summary>
        public ListFileRequest(byte MsgVersion, UInt64 SessionID, UInt64 InboxID) : base(SessionID) {
            _MsgVersion = MsgVersion;
            _InboxID = InboxID;
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            ZaldaroMessageEncoder.Write(ByteStream, _InboxID);
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            _InboxID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.ListFileRequest;
            }
        }
    }
}
