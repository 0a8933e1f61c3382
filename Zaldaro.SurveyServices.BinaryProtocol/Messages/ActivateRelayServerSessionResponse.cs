/*
 * Defines the reply to a relay server session activation. It carries no payload: Decode and Encode
 * only delegate to ZaldaroResponse. The reply therefore holds just the base response fields, tied
 * to its request by the reference message ID passed to the public constructor.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class ActivateRelayServerSessionResponse : ZaldaroResponse
    {
        protected ActivateRelayServerSessionResponse()
        {
            return;
        }

        internal ActivateRelayServerSessionResponse(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        public ActivateRelayServerSessionResponse(UInt16 ReferenceMsgID)
            : base(ReferenceMsgID)
        {

            return;
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);

            return;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

            return;
        }

        /// <summary>
        /// The body matches that of other base-only responses, so this code is what distinguishes
        /// the message.
        /// </summary>
        public override short MessageType
        {
            get { return (short)MessageTypes.ActivateRelayServerSessionResponse; }
        }

   }
}
