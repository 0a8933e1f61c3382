// Stands in for the Zaldaro server: the MRE framing it speaks with the proxy (Zaldaro.BasicServices.Proxy.Socket MREStream.cs,
// MREGenericStream.cs), both directions exactly as STUB-SERVER.md spells them out.
using System;
using System.IO;

namespace ZaldaroServer
{
    /// <summary>A packet the client sent: its header fields and its payload (the encoded messages).</summary>
    class ClientPacket
    {
        public byte Type;
        public ushort PacketId;
        public uint DeviceId;
        public bool AckRequired;
        public byte[] Payload;
    }

    static class Framing
    {
        const byte Control = 0x10, Start = 0x02, End = 0x03, InitialChecksum = 3;
        public const byte AckType = 0x41, MessageType = 0x47;

        /// <summary>
        /// Reads the next client packet: 10 02, 13 escaped header bytes, the escaped body (ack flag, length
        /// high first, payload), the escaped checksum (3 XOR the body bytes), 10 03.
        /// Returns null at the end of the stream; throws InvalidDataException on a malformed packet.
        /// </summary>
        public static ClientPacket Read(Stream s)
        {
            int prev = -1, b;
            while ((b = s.ReadByte()) >= 0 && !(prev == Control && b == Start))
                prev = b;
            if (b < 0)
                return null;

            byte[] header = ReadEscaped(s, 13);
            var p = new ClientPacket
            {
                Type = header[0],
                PacketId = (ushort)(header[1] << 8 | header[2]),
                DeviceId = (uint)(header[9] << 24 | header[10] << 16 | header[11] << 8 | header[12]),
            };
            if (p.Type != MessageType)
                throw new InvalidDataException("Unexpected packet type 0x" + p.Type.ToString("X2"));

            byte checksum = InitialChecksum;
            Func<byte> next = () => { byte v = ReadEscaped(s); checksum ^= v; return v; };
            p.AckRequired = next() != 0;
            int length = next() << 8;
            length |= next();
            p.Payload = new byte[length];
            for (int i = 0; i < length; i++)
                p.Payload[i] = next();
            byte expected = checksum;
            if (ReadEscaped(s) != expected)
                throw new InvalidDataException("Invalid checksum in packet " + p.PacketId);
            if (s.ReadByte() != Control || s.ReadByte() != End)
                throw new InvalidDataException("Missing end of packet " + p.PacketId);
            return p;
        }

        static byte[] ReadEscaped(Stream s, int count)
        {
            var buffer = new byte[count];
            for (int i = 0; i < count; i++)
                buffer[i] = ReadEscaped(s);
            return buffer;
        }

        static byte ReadEscaped(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            if (b != Control) return (byte)b;
            b = s.ReadByte();
            if (b == Control) return Control;
            throw new InvalidDataException("Unexpected control sequence 10 " + (b < 0 ? "EOF" : b.ToString("X2")));
        }

        /// <summary>The acknowledgement of a client packet (type 0x41, the acknowledged packet id).</summary>
        public static byte[] Ack(ushort packetId, uint deviceId, ushort ackedPacketId)
        {
            return Frame(AckType, packetId, deviceId, new[] { (byte)(ackedPacketId >> 8), (byte)ackedPacketId });
        }

        /// <summary>
        /// A packet of messages (type 0x47): ack flag 0, payload length high first, payload.
        /// </summary>
        public static byte[] Messages(ushort packetId, uint deviceId, byte[] payload)
        {
            if (payload.Length > ushort.MaxValue)
                throw new InvalidOperationException("Payload too long for one packet: " + payload.Length);
            var body = new byte[3 + payload.Length];
            body[1] = (byte)(payload.Length >> 8);
            body[2] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, body, 3, payload.Length);
            return Frame(MessageType, packetId, deviceId, body);
        }

        /// <summary>
        /// Server to client: 10 02, then type, packet id, 6 date bytes, device id and body, every byte
        /// escaped; the checksum (3 XOR every byte after 10 02), escaped; 10 03.
        /// </summary>
        static byte[] Frame(byte type, ushort packetId, uint deviceId, byte[] body)
        {
            DateTime now = DateTime.UtcNow;
            var content = new MemoryStream();
            content.WriteByte(type);
            content.WriteByte((byte)(packetId >> 8));
            content.WriteByte((byte)packetId);
            foreach (int v in new[] { now.Year - 1900, now.Month, now.Day, now.Hour, now.Minute, now.Second })
                content.WriteByte((byte)v);
            for (int shift = 24; shift >= 0; shift -= 8)
                content.WriteByte((byte)(deviceId >> shift));
            content.Write(body, 0, body.Length);

            var frame = new MemoryStream();
            frame.WriteByte(Control);
            frame.WriteByte(Start);
            byte checksum = InitialChecksum;
            foreach (byte v in content.ToArray())
            {
                WriteEscaped(frame, v);
                checksum ^= v;
            }
            WriteEscaped(frame, checksum);
            frame.WriteByte(Control);
            frame.WriteByte(End);
            return frame.ToArray();
        }

        static void WriteEscaped(Stream s, byte v)
        {
            if (v == Control) s.WriteByte(Control);
            s.WriteByte(v);
        }
    }
}
