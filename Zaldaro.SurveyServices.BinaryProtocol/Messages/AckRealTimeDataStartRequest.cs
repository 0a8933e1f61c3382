/*
 * Defines an in-session request with no fields of its own. Its body is only what InSessionRequest
 * encodes. The MessageType value taken from MessageTypes.AckRealTimeDataStart is the only thing
 * that sets it apart from other bare session requests.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class AckRealTimeDataStartRequest : InSessionRequest
    {
        protected AckRealTimeDataStartRequest()
        {
            return;
        }

        protected AckRealTimeDataStartRequest(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        public AckRealTimeDataStartRequest(UInt64 SessionID) 
            : base(SessionID)
        {
            return;
        }


        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.AckRealTimeDataStart; }
        }

   }
}
