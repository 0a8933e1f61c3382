/*
 * Ends a relay client session. It adds no fields: Decode and Encode only call the base request
 * versions, so the body is the in-session base part and the MessageType code alone identifies the
 * message.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class StopRelayClientSessionRequest : InSessionRequest
    {
        protected StopRelayClientSessionRequest()
        {
            return;
        }

        internal StopRelayClientSessionRequest(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        public StopRelayClientSessionRequest(UInt64 SessionID)
            : base(SessionID)
        {
			return ;
        }

        protected override void Decode(Stream ByteStream)
        {
            // Any field added here would have to be read after base.Decode and written after
            // base.Encode to keep both sides aligned.
            base.Decode(ByteStream);

			return ;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

			return ;
        }


        public override short MessageType
        {
            get { return (short)MessageTypes.StopRelayClientSessionRequest; }
        }

    }
}
