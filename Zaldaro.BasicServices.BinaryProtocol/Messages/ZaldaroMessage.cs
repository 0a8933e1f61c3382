/*
 * Base of every message: it holds the type, a one-byte version and a 16-bit ID, and frames each
 * payload behind a header of version byte then ID. ToStream writes that header and then calls the
 * subclass Encode. The Stream constructor reads the header and then calls Decode, before any
 * derived constructor body runs.
 */
using System;
using System.Text;
using System.IO;
  
namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public abstract class ZaldaroMessage
    {
        public abstract short MessageType {get;}
        protected byte _MsgVersion = 1;
        public byte MsgVersion {get{return _MsgVersion;}}

        protected abstract void Decode(Stream ByteStream);

        protected abstract void Encode(Stream ByteStream);

        /// <summary>
        /// Shared by all locally built messages and incremented under the lock, so two threads
        /// never get the same ID; after 65535 it wraps to 0.
        /// </summary>
        private static ushort MsgIDSeq;
        private static Object MsgIDSeqLocker = new Object();
        private UInt16 _MsgID;
        public ushort MsgID { get { return _MsgID; } }

        protected ZaldaroMessage()
        {
            lock (MsgIDSeqLocker)
                _MsgID = MsgIDSeq++;
        }

        internal ZaldaroMessage(Stream ByteStream)
        {
            _MsgVersion = (byte)ByteStream.ReadByte();

            Byte[] Arg = new Byte[2];
            ByteStream.Read(Arg, 0, 2);
            _MsgID = BitConverter.ToUInt16(Arg, 0);
            Decode(ByteStream);
        }

        internal void ToStream(Stream ByteStream)
        {
            ByteStream.WriteByte(MsgVersion);
            ByteStream.Write(BitConverter.GetBytes(_MsgID), 0, 2);
            Encode(ByteStream);   
        }
    }        
}
