/*
 * Answers a relay server session start with a single RelayCaster, written after the base response
 * fields by ZaldaroMessageEncoderEx.EncodeRelayCaster. Decode replaces the held caster with the
 * decoded one. Apart from MessageType, the layout matches the init relay server session response.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class StartRelayServerSessionResponse : ZaldaroResponse
    {
        /// <summary>
        /// Starts as an empty caster so the property is non-null when no caster was given; the
        /// public constructor and Decode replace it.
        /// </summary>
        private RelayCaster _RelayCaster = new RelayCaster();



        protected StartRelayServerSessionResponse()
            : base()
        {
			return ;
        }

        internal StartRelayServerSessionResponse(Stream ByteStream)
            : base(ByteStream)
        {
			return ;
        }

        public StartRelayServerSessionResponse(ushort ReferenceMsgID, RelayCaster relayCaster)
            : base(ReferenceMsgID)
        {
            _RelayCaster = relayCaster;
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            _RelayCaster = ZaldaroMessageDecoderEx.DecodeRelayCaster(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoderEx.EncodeRelayCaster(ByteStream, _RelayCaster);
        }

        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.StartRelayServerSessionResponse; }
        }

        public RelayCaster RelayCaster
        {
            get { return _RelayCaster; }
        }
    }
}
