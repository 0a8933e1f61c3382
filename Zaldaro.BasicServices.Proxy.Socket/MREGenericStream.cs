/*
 * Sends a message of type 0x47 over the MRE framing. Write only collects bytes in a memory buffer.
 * Flush then emits them as a single frame: an ack flag byte, a big-endian 16-bit payload length,
 * and the payload. The base class closes the frame afterwards.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.Proxy.Socket {
	internal class MREGenericStream : MREStream {
		private MemoryStream _TmpStream;
		private bool _AckRequired;
		private bool _Flushing;

		public MREGenericStream(Int16 MREPacketID, uint DeviceID, bool AckRequired, Stream PhisicalStream)
			: base(PhisicalStream) {
			_MsgType = 0x47;
			_MREPacketID = MREPacketID;
			_DeviceID = DeviceID;
			_AckRequired = AckRequired;
		}

		public override void Flush() {
			if (_TmpStream == null)
				return;

			// While this flag is set, Write passes bytes to the base framing instead of the
			// buffer; WriteByte reaches Write through the Stream default.
			_Flushing = true;

			WriteByte(_AckRequired ? (byte)0x01 : (byte)0x00);

			byte[] Payload = _TmpStream.ToArray();
			var PayloadLength = (Int16)Payload.Length;
			byte[] LengthBytes = BitConverter.GetBytes(PayloadLength);
			Array.Reverse(LengthBytes);
			Write(LengthBytes, 0, 2);
			Write(Payload, 0, Payload.Length);

			base.Flush();
			_Flushing = false;
		}

		protected override void MREEnded() {
			base.MREEnded();
			// Drops the buffer so the next Write begins a new payload.
			_TmpStream = null;
		}

		public override void Write(byte[] buffer, int offset, int count) {
			if (_Flushing) {
				base.Write(buffer, offset, count);
				return;
			}
			if (_TmpStream == null)
				_TmpStream = new MemoryStream();

			_TmpStream.Write(buffer, offset, count);
		}

		public override int Read(byte[] buffer, int offset, int count) {
			return base.Read(buffer, offset, count);
		}
	}
}
