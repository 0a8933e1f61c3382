/*
 * Answers a relay client session start with a list of relay casters. The list is sent as a 16-bit
 * count followed by each caster in the layout of EncodeRelayCaster. The public constructor copies
 * the given array's elements into the list, and Decode appends each decoded caster to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zaldaro.BasicServices;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    public class StartRelayClientSessionResponse : ZaldaroResponse
    {
        private List<RelayCaster> _relayCasters = new List<RelayCaster>();

        protected StartRelayClientSessionResponse()
        {
			return ;
        }

        internal StartRelayClientSessionResponse(Stream ByteStream) : base(ByteStream)
        {
			return ;
        }

        public StartRelayClientSessionResponse(UInt16 ReferenceMsgID, RelayCaster[] relayCasters) : base(ReferenceMsgID)
        {
            _relayCasters.AddRange(relayCasters);

			return ;
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            ushort count = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            // A count of zero leaves the list empty. Entries are appended, so any casters already
            // present stay ahead of the decoded ones.
            for (int i = 0; i < count; i++)
            {
                _relayCasters.Add(ZaldaroMessageDecoderEx.DecodeRelayCaster(ByteStream));
            }
			return ;
        }

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // The count is cast to 16 bits, so more than 65535 casters would wrap it while every
            // caster is still written.
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)_relayCasters.Count);
            foreach (var rc in _relayCasters)
            {
                ZaldaroMessageEncoderEx.EncodeRelayCaster(ByteStream, rc);
            }
			return ;
        }


        public override short MessageType
        {
            get { return (short)MessageTypes.StartRelayClientSessionResponse; }
        }



        public RelayCaster[] RelayCasters
        {
            // Each call builds a new array from the list.
            get { return _relayCasters.ToArray(); }
        }
    }
}
