/*
 * Frames bytes into packets that open with 0x10 0x02 and close with 0x10 0x03, doubling any 0x10
 * inside. The first Write emits a header (message type, packet ID, UTC time, device ID), then
 * payload bytes are escaped and XORed into a checksum seeded with 3. Flush or Dispose appends the
 * checksum and end pair. Outgoing bytes are batched by the nested VirtualStream. Read strips
 * escapes and checks the checksum when a frame ends.
 */
#region

using System;
using System.IO;
using Zaldaro.BasicServicesModel;

#endregion

namespace Zaldaro.BasicServices.Proxy.Socket
{
    internal class MREStream : Stream
    {
        #region Constants

        /// <summary>
        /// Checksum seed for both directions; for example, payload 0x01 0x02 gives 3^1^2 = 0.
        /// </summary>
        private const byte InitialChecksum = 3;
        private const byte Control = 0x10;
        private const byte Start = 0x02;
        private const byte End = 0x03;

        #endregion

        #region Variables

        private readonly byte[] StartSeq = new[] {Control, Start};

        private readonly byte[] EndSeq = new[] {Control, End};

        protected VirtualStream _virtualStream;


        protected Stream _PhisicalStream;


        private bool _StartWrited;
        private bool _EndWrited;
        private bool _StartReaded;
        private bool _EndReaded;
        /// <summary>
        /// Last raw byte seen by Read, kept across calls so a 0x10 prefix split between reads is
        /// still recognised.
        /// </summary>
        private byte _ValuePrev;
        private byte _Checksum = InitialChecksum;

        protected byte _MsgType;
        protected short _MREPacketID;
        protected UInt32 _DeviceID;

        #endregion

        #region Constructor

        public MREStream(Stream PhisicalStream)
        {
            _PhisicalStream = PhisicalStream;
            _virtualStream = new VirtualStream(_PhisicalStream);
        }

        #endregion

        #region Writing Methods

        /// <summary>
        /// Runs once per frame; later Writes skip it until WriteEnd clears the flag. Header bytes
        /// are escaped but not added to the checksum, and the message type is not escaped.
        /// </summary>
        protected void WriteStart()
        {
            if (_StartWrited)
                return;

            _StartWrited = true;

            _virtualStream.Init();

            _virtualStream.Append(StartSeq[0]);
            _virtualStream.Append(StartSeq[1]);
            DateTime DT = DateTime.UtcNow;

            _virtualStream.Append(_MsgType);

            byte[] TmpPacketID = BitConverter.GetBytes(_MREPacketID);

            // On a little-endian host this sends the high byte first, so 0x1234 goes out as 0x12
            // 0x34; the device ID loop reverses its bytes the same way.
            AppendEscaped(TmpPacketID[1]);
            AppendEscaped(TmpPacketID[0]);

            // Convert.ToByte throws OverflowException once the year offset from 1900 exceeds 255.
            AppendEscaped(Convert.ToByte(DT.Year - 1900));
            AppendEscaped(Convert.ToByte(DT.Month));
            AppendEscaped(Convert.ToByte(DT.Day));
            AppendEscaped(Convert.ToByte(DT.Hour));
            AppendEscaped(Convert.ToByte(DT.Minute));
            AppendEscaped(Convert.ToByte(DT.Second));

            byte[] TmpDeviceID = BitConverter.GetBytes(_DeviceID);
            for (int i = TmpDeviceID.Length - 1; i >= 0; i--)
            {
                AppendEscaped(TmpDeviceID[i]);
            }


            _EndWrited = false;
        }

        private void AppendEscaped(byte value)
        {
            if (value == Control)
                _virtualStream.Append(Control);
            _virtualStream.Append(value);
        }

        /// <summary>
        /// Acts only on an open frame, so repeated Flush calls add one trailer. The checksum byte
        /// is escaped like data, then state resets for the next frame before MREEnded runs.
        /// </summary>
        protected void WriteEnd()
        {
            if (!_StartWrited)
                return;

            if (_EndWrited)
                return;

            if (_Checksum == Control)
                _virtualStream.Append(Control);

            _virtualStream.Append(_Checksum);
            _virtualStream.Append(EndSeq[0]);
            _virtualStream.Append(EndSeq[1]);
            _EndWrited = true;
            _StartWrited = false;
            _Checksum = InitialChecksum;
            MREEnded();
        }

        protected virtual void MREEnded()
        {
        }

        #endregion

        #region Stream

        protected override void Dispose(bool disposing)
        {
            Flush();
            base.Dispose(disposing);
        }

        public override bool CanRead
        {
            get { return _PhisicalStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return _PhisicalStream.CanWrite; }
        }

        /// <summary>
        /// The clone copies framing and read state but gets a fresh VirtualStream, so bytes
        /// buffered here are not carried over.
        /// </summary>
        public MREStream Clone()
        {
            return new MREStream(_PhisicalStream)
                {
                    _Checksum = _Checksum,
                    _StartWrited = _StartWrited,
                    _EndWrited = _EndWrited,
                    _StartReaded = _StartReaded,
                    _EndReaded = _EndReaded,
                    _ValuePrev = _ValuePrev,
                    _MsgType = _MsgType,
                    _MREPacketID = _MREPacketID,
                    _DeviceID = _DeviceID
                };
        }

        /// <summary>
        /// The trailer must be appended before the batch buffer is written out, or it would stay
        /// unsent.
        /// </summary>
        public override void Flush()
        {
            WriteEnd();
            _virtualStream.Flush();
            _PhisicalStream.Flush();
        }

        public override long Length
        {
            get { return _PhisicalStream.Length; }
        }

        public override long Position
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool EndReaded
        {
            get { return _EndReaded; }
        }

        /// <summary>
        /// Reads one physical byte at a time until count payload bytes arrive or a frame ends. Any
        /// exception or end of stream returns -1 at once.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int RB = 0;
            while (RB < count)
            {
                int RBsingle = -1;

                try
                {
                    RBsingle = _PhisicalStream.ReadByte();
                }
                catch
                {
                }
                if (RBsingle < 0)
                    return RBsingle;
                var TmpByte = (byte) RBsingle;

                // A single 0x10 is held in _ValuePrev; the next byte decides whether it was an
                // escape, a start or an end.
                if (TmpByte == Control)
                {
                    if (_ValuePrev == Control)
                    {
                        buffer[RB + offset] = TmpByte;
                        RB++;
                        _ValuePrev = 0;
                    }
                    else
                        _ValuePrev = Control;
                }
                else if (TmpByte == Start && _ValuePrev == Control)
                {
                    // A start sequence enables payload collection and restarts the checksum.
                    _StartReaded = true;
                    _EndReaded = false;
                    _ValuePrev = 0;
                    _Checksum = InitialChecksum;
                }
                else if (TmpByte == End && _ValuePrev == Control)
                {
                    _EndReaded = true;
                    _ValuePrev = 0;
                    if (RB == 0) // the checksum ended the previous read, and is already in _Checksum
                    {
                        // Earlier reads already XORed every byte, the checksum included, into
                        // _Checksum, so a matching checksum leaves 0.
                        if (_Checksum != 0)
                            throw new ZaldaroClientException(60005, "Invalid checksum");
                        return 0;
                    }
                    // The last stored byte is the checksum. The XOR of the seed and the other
                    // bytes must equal it, and it is left out of the returned count.
                    for (int i = 0; i < RB - 1; i++)
                        _Checksum ^= buffer[offset + i];
                    if (_Checksum != buffer[offset + RB - 1])
                        throw new ZaldaroClientException(60005, "Invalid checksum");
                    return RB - 1;
                }
                else if (!_StartReaded)
                {
                    // Bytes before the first start sequence are discarded.
                    _ValuePrev = TmpByte;
                }
                else
                {
                    buffer[RB + offset] = TmpByte;
                    RB++;
                    _ValuePrev = TmpByte;
                }
            }

            // A read that fills count before the end folds its bytes in here, so the final check
            // covers payloads split across calls.
            for (int i = 0; i < RB; i++)
                _Checksum ^= buffer[offset + i];

            return RB;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each 0x10 is doubled on output, while the unescaped value goes into the checksum.
        /// Nothing reaches the physical stream until VirtualStream fills or Flush runs.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            WriteStart();
            for (int i = 0; i < count; i++)
            {
                var CValue = buffer[i + offset];
                if (CValue == Control)
                    _virtualStream.Append(Control);
                _virtualStream.Append(CValue);
                _Checksum ^= CValue;
            }
        }

        #endregion

        #region Class VirtualStream

        /// <summary>
        /// Collects outgoing bytes in a 1024-byte array and writes them to the physical stream in
        /// one call when the array fills or on Flush.
        /// </summary>
        public class VirtualStream
        {
            #region Variables

            private readonly Stream _PhisicalS;
            private byte[] buffer = new byte[1024];
            private int length;

            #endregion

            #region Constructor

            public VirtualStream(Stream phisicalStream)
            {
                _PhisicalS = phisicalStream;
            }

            #endregion

            #region Custom Methods

            public void Init()
            {
                buffer.Initialize();
                length = 0;
            }

            /// <summary>
            /// Append the Byte passed to the stream
            /// </summary>
            /// <param name="b">Byte to write</param>
            /// <returns>True if there is free space in the Stream</returns>
            public bool Append(byte b)
            {
                bool ret = true;
                buffer[length] = b;
                length++;

                // Flushes right after the 1024th byte fills the array, so buffer[length] never
                // overruns; ret is always true.
                if (length + 1 > buffer.Length)
                    Flush();

                return ret;
            }

            public void Flush()
            {
                _PhisicalS.Write(buffer, 0, length);
                Init();
            }

            #endregion
        }

        #endregion
    }
}
