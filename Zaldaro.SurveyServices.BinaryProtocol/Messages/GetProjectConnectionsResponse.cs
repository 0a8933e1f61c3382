/*
 * Returns a list of project connections after the base response fields. On the wire the list is a
 * 16-bit count followed by that many ProjectConnectionInfo entries, each of which encodes itself.
 * Decode allocates an array of exactly that count and fills it in stream order.
 */
using System;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class GetProjectConnectionsResponse : ZaldaroResponse
    {
        private ProjectConnectionInfo[] _ProjectConnections;

        public ProjectConnectionInfo[] ProjectConnections
        {
            get { return _ProjectConnections; }
        }


        protected GetProjectConnectionsResponse()
            : base()
        {
        }

        protected GetProjectConnectionsResponse(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public GetProjectConnectionsResponse(UInt16 ReferenceMsgID, ProjectConnectionInfo[] ProjectConnections)
            : base(ReferenceMsgID)
        {
            _ProjectConnections = ProjectConnections;
        }

        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.GetProjectConnectionsResponse; }
        }


        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);

            // A count of zero yields an empty array rather than null, so ProjectConnections is set
            // after any successful decode.
            UInt16 Count = ZaldaroMessageDecoder.ReadUShort(ByteStream);

            _ProjectConnections = new ProjectConnectionInfo[Count];
            for (ushort i = 0; i < Count; i++)
            {
                ProjectConnectionInfo ProjCon = new ProjectConnectionInfo();
                ProjCon.Decode(ByteStream);
                _ProjectConnections[i] = ProjCon;
            }


        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

            // The length is cast to 16 bits, so the array must hold at most 65535 entries. A
            // larger array would wrap the count (65536 becomes 0) while every entry is still
            // written.
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_ProjectConnections.Length);
            foreach (ProjectConnectionInfo ProjCon in _ProjectConnections)
            {
                ProjCon.Encode(ByteStream);
            }
        }


    }



}
