/*
 * Session request with no payload of its own. One public constructor leaves the message version to
 * the base request; the other passes an explicit version byte through to it.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class GetCompanyInfoRequest : InSessionRequest
    {
        protected GetCompanyInfoRequest() { }

        internal GetCompanyInfoRequest(Stream ByteStream) : base( ByteStream ) { }
        public GetCompanyInfoRequest(UInt64 SessionID) : base(SessionID) { }
        public GetCompanyInfoRequest(UInt64 SessionID, Byte MsgVersion) : base(SessionID, MsgVersion) { }


        public override short MessageType {
            get {
                return (short)BasicServiceMessages.GetCompanyInfoRequest;
            }
        }
    }
}
