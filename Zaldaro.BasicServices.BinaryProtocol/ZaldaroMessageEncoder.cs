using System;
using System.IO;
using System.Text;

namespace Zaldaro.BasicServices.BinaryProtocol
{
    /// <summary>
    /// Counterpart of ZaldaroMessageDecoder. Numbers are written with BitConverter in host byte
    /// order, and strings get a one- or two-byte length prefix.
    /// </summary>
    public class ZaldaroMessageEncoder
    {
        public static void Encode(Messages.ZaldaroMessage msg, Stream stream)
        {
            // The type goes out as a single byte, so MessageType must fit in 0..255 for the
            // decoder to read it back.
            stream.WriteByte((byte)msg.MessageType);
            msg.ToStream(stream);
        }

        static public void Write(Stream ByteStream, string str)
        {
            // Null and empty both become a single zero byte, so null decodes as "".
            if (string.IsNullOrEmpty(str))
            {
                ByteStream.WriteByte(0);
                return;
            }

            // Both checks are needed: the first limits characters, and the second limits UTF-8
            // bytes, which can be several per character. 0x7FFF keeps the top bit of the two-byte
            // prefix free as the long-form flag.
            if (str.Length > 0x7fff) throw new Exception("String is too long to be encoded.");
            byte[] Arg = UTF8Encoding.UTF8.GetBytes(str);
            if (Arg.Length > 0x7fff) throw new Exception("String is too long to be encoded.");

            if (Arg.Length < 128)
            { // Si el tamaño es menor de 128 bytes, cabe y no hace falta mas headers
                ByteStream.WriteByte((byte)Arg.Length);
                ByteStream.Write(Arg, 0, Arg.Length);
                return;
            }

            // For a 300-byte string: GetBytes gives 0x2C 0x01, so the stream gets 0x81 0x2C.
            byte[] ArgLen = BitConverter.GetBytes((UInt16)Arg.Length);
            ArgLen[1] |= 128; // Ponemos el primero a uno para avisar de que usa 2 bytes.
            // El orden en el que se ponen es al revés (Little endian / Big endian), el FIRST debe ir en segundo lugar
            ByteStream.WriteByte(ArgLen[1]);
            ByteStream.WriteByte(ArgLen[0]);
            ByteStream.Write(Arg, 0, Arg.Length);
         }
        static public void Write(Stream ByteStream, UInt64 Value)
        {
            byte[] Arg = BitConverter.GetBytes(Value);
            ByteStream.Write(Arg, 0, Arg.Length);
        }

        static public void Write(Stream ByteStream, DateTime dt) { Write(ByteStream, dt.Ticks); }
        static public void Write(Stream ByteStream, UInt16 Value)
        {
            byte[] Arg = BitConverter.GetBytes(Value);
            ByteStream.Write(Arg, 0, Arg.Length);
        }
        static public void Write(Stream ByteStream, Double Value)
        {
            byte[] Arg = BitConverter.GetBytes(Value);
            ByteStream.Write(Arg, 0, Arg.Length);
        }
        static public void Write(Stream ByteStream, Int64 Value)
        {
            byte[] Arg = BitConverter.GetBytes(Value);
            ByteStream.Write(Arg, 0, Arg.Length);
        }
    }
}
