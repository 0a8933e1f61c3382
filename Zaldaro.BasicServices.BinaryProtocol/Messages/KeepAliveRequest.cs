/*
 * Defines the base for requests sent within a session, whose payload begins with the 8-byte
 * session ID, and a keep-alive request that carries nothing beyond that ID. Subclasses extend the
 * payload by calling the base Decode or Encode first and then handling their own fields.
 */
using System;
using System.Text;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public abstract class InSessionRequest : ZaldaroMessage
    {
        private UInt64 _SessionID;
        public UInt64 SessionID { get { return _SessionID; } }

        protected InSessionRequest(){}

        protected InSessionRequest(Stream ByteStream) : base(ByteStream) { }

        public InSessionRequest(UInt64 SessionID)
        {
            this._SessionID = SessionID;
        }

        /// <summary>
        /// Among these constructors, only this one sets a version other than the default 1.
        /// </summary>
        public InSessionRequest(UInt64 SessionID, byte MsgVersion)
        {
            this._SessionID = SessionID;
            _MsgVersion = MsgVersion;
        }

        protected override void Decode(Stream ByteStream)
        {
            Byte[] Arg = new Byte[8];
            ByteStream.Read(Arg, 0, 8);
            _SessionID = BitConverter.ToUInt64(Arg, 0);
        }

        protected override void Encode(Stream ByteStream)
        {
            ByteStream.Write(BitConverter.GetBytes(_SessionID), 0, 8);
        }
    }

    public class KeepAliveRequest : InSessionRequest
    {
        protected KeepAliveRequest() : base() { }
        internal KeepAliveRequest(Stream ByteStream) : base(ByteStream) { }
        public KeepAliveRequest(UInt64 SessionID):base(SessionID){}
        public override short MessageType { get { return (short)BasicServiceMessages.KeepAliveRequest; } }
    }
}
