/*
 * Session request with no fields of its own, so its body is just what the base request writes. The
 * second public constructor passes an explicit message version byte through to the base.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class GetStorageInfoRequest : InSessionRequest
    {
        protected GetStorageInfoRequest() { }

        internal GetStorageInfoRequest(Stream ByteStream) : base( ByteStream ) { }
        public GetStorageInfoRequest(UInt64 SessionID) : base(SessionID) { }
        public GetStorageInfoRequest(UInt64 SessionID, Byte MsgVersion) : base(SessionID, MsgVersion) { }

        public override short MessageType
        {
            get
            {
                return (short)BasicServiceMessages.GetStorageInfoRequest;
            }
        }
    }
}
