/*
 * Asks to open one project within a session. Its only field is the project ID, stored as a 64-bit
 * unsigned value after the base request fields, and Encode and Decode use that same layout.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class OpenProjectRequest : InSessionRequest
    {
        private UInt64 _ProjectID;

        protected OpenProjectRequest():base()
        {
        }

        internal OpenProjectRequest(Stream ByteStream):base(ByteStream)
        {
        }

        public OpenProjectRequest(UInt64 SessionID,UInt64 ProjectID)
            : base(SessionID)
        {
            _ProjectID = ProjectID;
        }

        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.OpenProjectRequest; }
        }

        public UInt64 ProjectID
        {
            get { return _ProjectID; }
        }

        protected override void Encode(Stream ByteStream)
        {
            // Writing the base first keeps the session part at the start of the body, where Decode
            // expects it.
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, _ProjectID);
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            _ProjectID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }
    }
}
