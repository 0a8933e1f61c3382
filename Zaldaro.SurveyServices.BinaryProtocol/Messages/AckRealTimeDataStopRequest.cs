/*
 * Defines an in-session request with no body beyond the InSessionRequest fields. Because it adds
 * no Decode or Encode, its wire form matches the start acknowledgement, and only
 * MessageTypes.AckRealTimeDataStop distinguishes the two.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class AckRealTimeDataStopRequest : InSessionRequest
    {
        protected AckRealTimeDataStopRequest()
        {
            return;
        }

        protected AckRealTimeDataStopRequest(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        public AckRealTimeDataStopRequest(UInt64 SessionID) 
            : base(SessionID)
        {
            return;
        }

        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.AckRealTimeDataStop; }
        }


   }
}
