/*
 * Carries a device's current WGS84 latitude and longitude, plus the time they were acquired, in a
 * request tied to a session. Encode writes the base request fields first and then latitude,
 * longitude and acquisition time. Decode reads them back in exactly that order, so the two methods
 * must change together.
 */
using System;
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class SetDeviceCurrentPosRequest : InSessionRequest
    {
        private Wgs84Position _Position;
        /// <summary>
        /// Gets or sets the current position.
        /// </summary>
        /// <value>The position.</value>
        public Wgs84Position Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        private DateTime _AcquisitionDateTime;
        /// <summary>
        /// Gets or sets the acquisition date time.
        /// </summary>
        /// <value>The date and time of the acquisition.</value>
        public DateTime AcquisitionDateTime
        {
            get { return _AcquisitionDateTime; }
            set { _AcquisitionDateTime = value; }
        }
        protected SetDeviceCurrentPosRequest()
            : base()
        {

        }

        protected SetDeviceCurrentPosRequest(Stream ByteStream)
            : base(ByteStream)
        {

        }

        public SetDeviceCurrentPosRequest(UInt64 SessionID, Wgs84Position Position, DateTime AcquisitionDateTime) :
            base(SessionID)
        {
            _Position = Position;

            _AcquisitionDateTime = AcquisitionDateTime;
        }

        /// <summary>
        /// Base fields are written before the payload, mirroring Decode, which calls base.Decode
        /// before reading latitude, longitude and time; a new field needs a matching read at the
        /// same point there.
        /// </summary>
        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

            ZaldaroMessageEncoder.Write(ByteStream, _Position.Latitude);
            ZaldaroMessageEncoder.Write(ByteStream, _Position.Longitude);
            ZaldaroMessageEncoder.Write(ByteStream, _AcquisitionDateTime);
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);

            // A new position object is built on each decode rather than filling one already held.
            _Position = new Wgs84Position();
            _Position.Latitude = ZaldaroMessageDecoder.ReadDouble(ByteStream);
            _Position.Longitude = ZaldaroMessageDecoder.ReadDouble(ByteStream);

            _AcquisitionDateTime = ZaldaroMessageDecoder.ReadDateTime(ByteStream);
        }

        /// <summary>
        /// Fixed type code that identifies this message kind.
        /// </summary>
        public override Int16 MessageType { get { return 51; } }
    }
}
