/*
 * In-session request carrying one string of real-time data after the session fields that
 * InSessionRequest handles. Encode and Decode write and read that string with the shared encoder
 * and decoder, in the same place after the base fields.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class SendRealTimeData : InSessionRequest
    {
        private string _RealTimeData;

        public string RealTimeData
        {
            get { return _RealTimeData; }
        }


        protected SendRealTimeData()
        {
            return;
        }

        protected SendRealTimeData(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        /// <summary>
        /// Built for sending: the session id goes to the base class and the data string is kept as
        /// given.
        /// </summary>
        public SendRealTimeData(UInt64 SessionID, string RealTimeData)
            : base(SessionID)
        {
            _RealTimeData = RealTimeData;
            return;
        }

        protected override void Decode(Stream ByteStream)
        {
            // Base fields first, then the string, the same order Encode uses; the two must change
            // together.
            base.Decode(ByteStream);
            _RealTimeData = ZaldaroMessageDecoder.ReadString(ByteStream);
            return;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, _RealTimeData);
            return;
        }


        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.SendRealTimeData; }
        }

   }
}
