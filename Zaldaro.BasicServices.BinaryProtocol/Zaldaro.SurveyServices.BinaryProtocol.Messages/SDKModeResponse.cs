/*
 * Carries a response naming an SDK mode, linked to its request by the reference message ID passed
 * to the base class. The mode is written as a ushort after the base fields. Decode reads it back
 * the same way and casts it to SDKMode.
 */
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.BasicServicesModel;


namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class SDKModeResponse : ZaldaroResponse
    {
        public override short MessageType
        {
            get { return (short)BasicServiceMessages.SDKModeResponse; }
        }

        private SDKMode _mode;
        public SDKMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        #region encode - decode
        internal SDKModeResponse(Stream ByteStream)
            : base(ByteStream)
        { }

        protected SDKModeResponse() { }

        public SDKModeResponse(ushort ReferenceMsgID, SDKMode sdkMode)
            : base(ReferenceMsgID)
        {
            Mode = sdkMode;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // The enum travels as an unsigned 16-bit value, so its member values must fit in a
            // ushort to survive the cast.
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)Mode);
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // The cast does not check that the number matches a defined SDKMode member.
            Mode = (SDKMode)ZaldaroMessageDecoder.ReadUShort(ByteStream);
        }
        #endregion
    }
}
