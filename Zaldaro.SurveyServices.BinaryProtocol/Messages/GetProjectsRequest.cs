/*
 * Requests the projects of a session. It defines no Decode or Encode, so the base request handles
 * the whole body, and only its MessageType code identifies it.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class GetProjectsRequest:InSessionRequest
    {
        protected GetProjectsRequest()
            : base()
        {

        }

        internal GetProjectsRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public GetProjectsRequest(UInt64 SessionID)
            : base(SessionID)
        {

        }

        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.GetProjectsRequest; }
        }

    }
}
