/*
 * Asks, within a session, for the relay streams of one caster named by an identifier string.
 * Encode appends that string after the base request fields, and Decode reads it from the same
 * place. The protected parameterless constructor leaves the identifier null.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class GetRelayStreamsRequest : InSessionRequest
    {
        private string _casterIdentifier;

        public string CasterIdentifier
        {
            get { return _casterIdentifier; }
        }


        protected GetRelayStreamsRequest()
        {
            return;
        }

        internal GetRelayStreamsRequest(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        public GetRelayStreamsRequest(UInt64 SessionID, string casterIdentifier)
            : base(SessionID)
        {
            _casterIdentifier = casterIdentifier;
			return ;
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // This read must follow base.Decode because the base fields come first on the wire.
            _casterIdentifier = ZaldaroMessageDecoder.ReadString(ByteStream);

			return ;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, _casterIdentifier);

			return ;
        }


        public override short MessageType
        {
            get { return (short)MessageTypes.GetRelayStreamsRequest; }
        }
    }
}
