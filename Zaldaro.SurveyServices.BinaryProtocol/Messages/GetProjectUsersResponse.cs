/*
 * Lists project members in reply to a request. Members are collected through AddMember or by
 * Decode. Encode writes a 16-bit count followed by each MemberInfo in insertion order, so decoding
 * rebuilds the list in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class GetProjectUsersResponse:ZaldaroResponse
    {
        private List<MemberInfo> _Members = new List<MemberInfo>();


        protected GetProjectUsersResponse()
            : base()
        {
        }

        internal GetProjectUsersResponse(Stream ByteStream)
            : base(ByteStream)
        {
        }

        public GetProjectUsersResponse(UInt16 ReferenceMsgID)
            : base(ReferenceMsgID)
        {
        }

        public void AddMember(MemberInfo Member)
        {
            _Members.Add(Member);
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);

            UInt16 Count = ZaldaroMessageDecoder.ReadUShort(ByteStream);

            // Decoded members are appended rather than replacing the list, so any members already
            // present stay in front of the decoded ones.
            for (int i = 0; i < Count; i++)
            {
                MemberInfo Member = new MemberInfo();
                Member.Decode(ByteStream);
                _Members.Add(Member);
            }
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);

            // The count is truncated to 16 bits, so the list must stay at or below 65535 members
            // for the count to match the entries written.
            ZaldaroMessageEncoder.Write(ByteStream, (UInt16)_Members.Count);
            foreach (MemberInfo Member in _Members)
            {
                Member.Encode(ByteStream);
            }
        }

        /// <summary>
        /// Builds a new array on each call. Adding or removing entries in it does not change the
        /// message's own list.
        /// </summary>
        public MemberInfo[] Members
        {
            get { return _Members.ToArray(); }
        }


        public override Int16 MessageType
        {
            get { return (Int16)MessageTypes.GetProjectUsersResponse; }
        }
    }
}
