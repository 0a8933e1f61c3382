/*
 * Starts a relay server session with a WGS84 position and a description of the provided data
 * stream. After the base request fields, the body holds latitude and longitude as doubles, then
 * the RelayDataStream written by ZaldaroMessageEncoderEx. Its layout is the same as the init relay
 * server session request; only MessageType differs.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class StartRelayServerSessionRequest : InSessionRequest
    {
        private Wgs84Position _position;
        private RelayDataStream _relayDataStream;

        public Wgs84Position Position
        {
            get { return _position; }
        }
        public RelayDataStream RelayDataStream
        {
            get { return _relayDataStream; }
        }


        protected StartRelayServerSessionRequest()
        {
			return ;
        }

        internal StartRelayServerSessionRequest(Stream ByteStream)
            : base(ByteStream)
        {
			return ;
        }

        public StartRelayServerSessionRequest(System.UInt64 SessionID, Wgs84Position position, RelayDataStream relayDataStream)
            : base(SessionID)
        {

            _position = position;
            _relayDataStream = relayDataStream;

			return ;
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);

            _position = new Wgs84Position();
            // Latitude is read before longitude to match Encode. Swapping the reads would exchange
            // the two doubles silently.
            _position.Latitude = ZaldaroMessageDecoder.ReadDouble(ByteStream);
            _position.Longitude = ZaldaroMessageDecoder.ReadDouble(ByteStream);
            _relayDataStream = ZaldaroMessageDecoderEx.DecodeRelayDataStream(ByteStream);

            return ;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

            // The position must be non-null here, while a null relay data stream is turned into a
            // default one by EncodeRelayDataStream.
            ZaldaroMessageEncoder.Write(ByteStream, _position.Latitude);
            ZaldaroMessageEncoder.Write(ByteStream, _position.Longitude);
            ZaldaroMessageEncoderEx.EncodeRelayDataStream(ByteStream, _relayDataStream);

			return ;
        }


        public override short MessageType
        {
            get { return (short)MessageTypes.StartRelayServerSessionRequest; }
        }
    }
}
