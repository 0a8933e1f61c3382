/*
 * Defines the base for replies, whose payload begins with the 2-byte MsgID of the message being
 * answered, and a variant that appends one 64-bit ID. Subclasses call the base Decode or Encode
 * first, so the reference ID always precedes their own fields.
 */
using System;
using System.Text;
using System.IO;


namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public abstract class ZaldaroResponse : ZaldaroMessage
    {
        private UInt16 _ReferenceMsgID;
        public UInt16 ReferenceMsgID { get { return _ReferenceMsgID; } }

        protected ZaldaroResponse() { }
        protected ZaldaroResponse(Stream ByteStream) : base(ByteStream) { }
        protected ZaldaroResponse(UInt16 ReferenceMsgID) { this._ReferenceMsgID = ReferenceMsgID; }

        protected override void Encode(Stream ByteStream)
        {
            // BitConverter writes in the machine's byte order, the same as the header's MsgID that
            // this value echoes.
            ByteStream.Write(BitConverter.GetBytes(_ReferenceMsgID), 0, 2);
        }

        protected override void Decode(Stream ByteStream)
        {
            Byte[] Arg = new Byte[2];
            ByteStream.Read(Arg, 0, 2);
            _ReferenceMsgID = BitConverter.ToUInt16(Arg, 0);
        }
    }

    public abstract class IDResponse : ZaldaroResponse
    {
        UInt64 _ID;
        public UInt64 ID { get { return _ID; } }
        
        protected IDResponse() {}
        internal IDResponse(Stream ByteStream):base(ByteStream){}
        public IDResponse(UInt16 ReferenceMsgID, UInt64 ID)
            : base(ReferenceMsgID)
        {
            this._ID = ID;
        }

        protected override void Decode(Stream ByteStream)
        {
            // The reference ID comes first, then the 8-byte ID; ChatMsgResponse uses this layout
            // with no additions.
            base.Decode(ByteStream);
            this._ID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, this._ID);
        }
    }
}
