/*
 * Carries a mountpoint name inside an in-session request. The public constructor stores the name.
 * Encode writes the base request fields and then the name as a string, and Decode reads them back
 * in that order, so the base part always comes before the mountpoint on the wire.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class ActivateRelayServerSessionRequest : InSessionRequest
    {
        private string _mountpoint;

        public string Mountpoint
        {
            get { return _mountpoint; }
        }


        protected ActivateRelayServerSessionRequest()
        {
            return;
        }

        internal ActivateRelayServerSessionRequest(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        public ActivateRelayServerSessionRequest(UInt64 SessionID, string mountpointName)
            : base(SessionID)
        {

            _mountpoint = mountpointName;

            return;
        }

        /// <summary>
        /// Base fields are read first because Encode wrote them first; swapping the two calls would
        /// misalign every later read.
        /// </summary>
        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            _mountpoint = ZaldaroMessageDecoder.ReadString(ByteStream);
            return;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, _mountpoint);

            return;
        }


        public override short MessageType
        {
            get { return (short)MessageTypes.ActivateRelayServerSessionRequest; }
        }
    }
}
