/*
 * Starts a relay client session from a given WGS84 position. After the base request fields, the
 * body holds two doubles, latitude then longitude. Decode builds a new Wgs84Position from them,
 * and Encode writes them from the stored position, which must be non-null.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class StartRelayClientSessionRequest : InSessionRequest
    {
        private Wgs84Position _position;

        public Wgs84Position Position
        {
            get { return _position; }
        }


        protected StartRelayClientSessionRequest()
        {
			return ;
        }

        internal StartRelayClientSessionRequest(Stream ByteStream)
            : base(ByteStream)
        {
			return ;
        }

        public StartRelayClientSessionRequest(System.UInt64 SessionID, Wgs84Position position)
            : base(SessionID)
        {
            _position = position;

			return ;
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            _position = new Wgs84Position();
            // Reading order matters: both values are doubles, so taking longitude first would swap
            // the coordinates with no error raised.
            _position.Latitude = ZaldaroMessageDecoder.ReadDouble(ByteStream);
            _position.Longitude = ZaldaroMessageDecoder.ReadDouble(ByteStream);

			return ;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, _position.Latitude);
            ZaldaroMessageEncoder.Write(ByteStream, _position.Longitude);
			
			return ;
        }


        public override short MessageType
        {
            get { return (short)MessageTypes.StartRelayClientSessionRequest; }
        }
    }
}
