/*
 * Reads back-to-back messages from a stream and provides the static primitive readers the message
 * classes use. Decode clears earlier results and runs DecodeStream. That loop reads a one-byte
 * type through GetMessageType and has ZaldaroMessageObjectFactory build the message from the
 * stream, until the type is None. End of stream, or an exception while reading the type byte, ends
 * the loop, and such exceptions are kept in Errors. Exceptions raised while building a message are
 * not caught here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol.Messages;

namespace Zaldaro.BasicServices.BinaryProtocol
{
    public class ZaldaroMessageDecoder
    {
        protected Stream m_stream;
        /// <summary>
        /// Errors returns this same list rather than a copy, so callers see it cleared by the next
        /// Decode.
        /// </summary>
        private List<Exception> m_Errors = new List<Exception>();
        protected List<ZaldaroMessage> m_loggedMessages = new List<ZaldaroMessage>();

        public ZaldaroMessageDecoder(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// Reads logged message from stream
        /// The format is:
        /// byte : message type.
        /// ...  : depends wich message type is logged.
        /// </summary>
        /// <returns>ZaldaroMessage</returns>

        protected ZaldaroMessage ComputeLogMessage()
        {
            short msgType = GetMessageType();
            if (msgType == (short)BasicServiceMessages.None)
                return null;

            // Create an instance of the log message (and read it)
            return ZaldaroMessageObjectFactory.CreateZaldaroMessage(msgType, m_stream);
        }

        /// <summary>
        /// This method fills the logged messages with the informations in the stream. 
        /// </summary>
        public void Decode()
        {
            // Prepare informations
            m_loggedMessages.Clear();
            // Both lists are cleared first, so each call reports only what this pass read. The
            // stream position is not reset.
            m_Errors.Clear();

            DecodeStream();
        }

        /// <summary>
        /// This method is the good place to reimplemente if the protocol change.
        /// It control the appening of the logged message (with ComputeLogMessage)
        /// </summary>
        protected virtual void DecodeStream()
        {
            while (true)
            {
                ZaldaroMessage message = ComputeLogMessage();

                if (message == null)
                    break;

                m_loggedMessages.Add(message);
            }
        }

        /// <summary>
        /// Reads message type from stream
        /// </summary>
        /// <returns>Logtype</returns>
        private short GetMessageType()
        {
            try
            {
                // ReadByte returns -1 at end of stream and 0 to 255 otherwise, so message type
                // codes on the wire fit in one byte even though they are handled as short.
                int type = m_stream.ReadByte();

                // If stream doesn't containts enought bytes
                // we reach the end of log.
                if (type >= 0)
                    return (byte)type;
            }
            catch (Exception e)
            {
                m_Errors.Add(e);
            }

            return (short)BasicServiceMessages.None; // Unknown type, leading to stop computation
        }

        #region STATIC METHODS TO DECODE PRIMITIVE TYPES
        public static string ReadString(Stream ByteStream) {

            // The length prefix works as follows. A zero byte means an empty string. With the high
            // bit clear, the byte itself is the length, from 1 to 127. With the high bit set, its
            // low seven bits are the high byte and the next byte is the low byte: 81 2C gives
            // 0x012C, which is 300 bytes, up to a maximum of 32767.
            byte firstByte = (byte)ByteStream.ReadByte();
            if (firstByte == 0)  
                return "";

            UInt16 len;
            byte[] data = new byte[2];
            if ((firstByte & 0x80) != 0x80)
            {
                data[0] = firstByte;
            }
            else
            {
                data[1] = firstByte = (byte)(firstByte & 0x7F);
                data[0] = (byte)ByteStream.ReadByte();
            }
            
            // data holds the low byte at index 0 and the high byte at index 1, which BitConverter
            // reads in that sense on a little-endian machine.
            len = BitConverter.ToUInt16(data, 0);
            if (len > Int16.MaxValue)
            {
                data[0] &= 0x7F;
                len = BitConverter.ToUInt16(data, 0);
            }

            data = new byte[len];

            // A single Read must return every byte. A shorter result, as a network stream can
            // give, throws instead of reading again.
            int l = ByteStream.Read(data, 0, len);

            if (l != len)
                throw new Exception("Invalid string length");

            return Encoding.UTF8.GetString(data, 0, l);
        }

        /// <summary>
        /// Reads eight bytes in machine byte order; fewer than eight from one Read throws.
        /// ReadLong, ReadUShort and ReadDouble follow the same pattern with their own sizes and
        /// types.
        /// </summary>
        public static UInt64 ReadULong(Stream ByteStream) {
            byte[] bytes = new byte[8];
            int len = ByteStream.Read(bytes, 0, 8);
            if (len != 8)
                throw new Exception("Invalid length");
            return BitConverter.ToUInt64(bytes, 0);
        }

        public static Int64 ReadLong(Stream ByteStream)
        {
            byte[] bytes = new byte[8];
            int len = ByteStream.Read(bytes, 0, 8);
            if (len != 8)
                throw new Exception("Invalid length");
            return BitConverter.ToInt64(bytes, 0);
        }

        public static UInt16 ReadUShort(Stream ByteStream) {
            byte[] bytes = new byte[2];
            int len = ByteStream.Read(bytes, 0, 2);
            if (len != 2)
                throw new Exception("Invalid length");
            return BitConverter.ToUInt16(bytes, 0);
        }

        public static DateTime ReadDateTime(Stream ByteStream)
        {
            byte[] bytes = new byte[8];
            int len = ByteStream.Read(bytes, 0, 8);
            if (len != 8)
                throw new Exception("Invalid length");
            // The eight bytes are a tick count passed to the DateTime constructor. The result has
            // DateTimeKind.Unspecified, and a value outside DateTime's range throws
            // ArgumentOutOfRangeException.
            long ticks = BitConverter.ToInt64(bytes, 0);
            return new DateTime(ticks);
        }

        public static double ReadDouble(Stream ByteStream) {
            byte[] bytes = new byte[8];
            int len = ByteStream.Read(bytes, 0, 8);
            if (len != 8)
                throw new Exception("Invalid length");
            return BitConverter.ToDouble(bytes, 0);
        }

        #endregion

        #region ACCESSORS
        public List<Exception> Errors { get { return m_Errors; } }
        /// <summary>
        /// Returns a copy, unlike Errors, so callers cannot alter the decoded list.
        /// </summary>
        public ZaldaroMessage[] LoggedMessages { get { return m_loggedMessages.ToArray(); } }
        #endregion
    }
}
