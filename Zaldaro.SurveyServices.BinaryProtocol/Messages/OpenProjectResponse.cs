/*
 * Response to an open-project request. After the fields ZaldaroResponse writes, it carries one
 * optional ProjectInfo, written and read through ProjectInfo's presence-byte helpers so that a
 * null project survives the round trip.
 */
using System;
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class OpenProjectResponse : ZaldaroResponse
    {
        private ProjectInfo _Project;

        protected OpenProjectResponse():base()
        {
            return;
        }

        internal OpenProjectResponse(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        /// <param name="Project">The opened project, null when the server has none with the requested ID.</param>
        public OpenProjectResponse(UInt16 ReferenceMsgID,ProjectInfo Project):base(ReferenceMsgID)
        {
            _Project = Project;
            return;
        }

        protected override void Decode(Stream ByteStream)
        {
            // The base fields come first in both Decode and Encode; reading them in any other
            // order than they were written would shift every later byte.
            base.Decode(ByteStream);

            _Project = ProjectInfo.DecodeOptional(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

            ProjectInfo.EncodeOptional(ByteStream, _Project);
        }

        public override Int16 MessageType
        {
            // This value from MessageTypes is the number that identifies the message on the wire.
            get { return (Int16)MessageTypes.OpenProjectResponse; }
        }

        public ProjectInfo Project
        {
            get { return _Project; }
        }

    }
}
