/*
 * Session request carrying a list of attendant names. After the base fields come a one-byte count
 * and then that many strings. Encode writes them and Decode reads them back in the same order.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class CreateChatRequest : InSessionRequest
    {
        private string[] _Attendants;
        public String[] Attendants { get { return _Attendants; } }

        protected CreateChatRequest() { }
        internal CreateChatRequest(Stream ByteStream) : base( ByteStream ) { }

        public CreateChatRequest(UInt64 SessionID, String[] Attendants)
            : base(SessionID) {
            _Attendants = Attendants;
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.CreateChatRequest;
            }
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            byte nAtt = 0;
            try
            {
                // The count is a single byte. If ReadByte throws, the exception is swallowed, nAtt
                // stays 0, and the attendant array comes out empty.
                nAtt = (byte)ByteStream.ReadByte();
            }
            catch { }

            List<string> atts = new List<string>();
            for (int i = 0; i < nAtt; i++)
            {
                atts.Add(ZaldaroMessageDecoder.ReadString(ByteStream));
            }
            _Attendants = atts.ToArray();
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            // Only the low 8 bits of the length are sent, so 300 attendants gives a count of 44.
            // The format holds at most 255 names.
            ByteStream.WriteByte((byte)_Attendants.Length);
            foreach (string att in _Attendants)
            {
                ZaldaroMessageEncoder.Write(ByteStream, att);
            }
        }
    }
}
