/*
 * Returns a created project's details in reply to the request named by a reference message ID.
 * Encode writes the base response and then the ProjectInfo. Decode reads the base part, then
 * builds a new ProjectInfo and fills it from the stream.
 */
using System;
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class CreateProjectResponse : ZaldaroResponse
    {
        private ProjectInfo _Project;

        protected CreateProjectResponse():base()
        {
            return;
        }

        internal CreateProjectResponse(Stream ByteStream)
            : base(ByteStream)
        {
            return;
        }

        public CreateProjectResponse(UInt16 ReferenceMsgID,ProjectInfo Project):base(ReferenceMsgID)
        {
            _Project = Project;
            return;
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);

            _Project = new ProjectInfo();
            _Project.Decode(ByteStream);
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

            // The project passed to the public constructor has to be set, since it is encoded here
            // without a null check.
            _Project.Encode(ByteStream);            
        }

        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.CreateProjectResponse; }
        }

        public ProjectInfo Project
        {
            get { return _Project; }
        }

    }
}
