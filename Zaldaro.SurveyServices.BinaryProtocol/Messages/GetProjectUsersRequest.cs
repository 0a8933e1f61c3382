/*
 * Asks, within a session, for the users of one project. The project ID is the only added field.
 * Encode writes it as an unsigned 64-bit value after the base request fields, and Decode reads it
 * back from the same position.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class GetProjectUsersRequest : InSessionRequest
    {
        private UInt64 _ProjectID;

        protected GetProjectUsersRequest()
            : base()
        {
        }

        internal GetProjectUsersRequest(Stream ByteStream)
            : base(ByteStream)
        {
        }

        /// <summary>
        /// The session ID goes to the base request; only the project ID is kept here.
        /// </summary>
        public GetProjectUsersRequest(UInt64 SessionID,UInt64 ProjectID)
            : base(SessionID)
        {
            _ProjectID = ProjectID;        
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);

            _ProjectID = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

            ZaldaroMessageEncoder.Write(ByteStream, _ProjectID);
        }

        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.GetProjectUsersRequest; }
        }

        public UInt64 ProjectID
        {
            get { return _ProjectID; }
        }

    }
}
