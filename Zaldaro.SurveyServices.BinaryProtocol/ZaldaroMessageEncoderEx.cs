/*
 * Writes the relay data structures used by the relay session messages onto a binary stream.
 * EncodeRelayCaster writes a caster's host details, then its mountpoints through EncodeMountPoint,
 * then its data streams through EncodeRelayDataStream. Each list is preceded by a 16-bit count.
 * The statement order in each method is the wire layout, so a reader must take the fields in
 * exactly this order.
 */
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.SurveyServicesModel;

//******************************
//disable  warning on deprecated NtripVersion methods
#pragma warning disable 612, 618
//******************************

namespace Zaldaro.SurveyServices.BinaryProtocol
{
    public class ZaldaroMessageEncoderEx
    {
        public static void EncodeRelayDataStream(Stream ByteStream, RelayDataStream rds)
        {
            // A null stream is written as a default RelayDataStream, so the output always has the
            // full field layout.
            if(rds==null){
                rds = new RelayDataStream();
            }

            // A missing position is replaced with (200, 200) and assigned to the passed object, so
            // the caller's instance keeps that position after encoding.
            if(rds.Position==null){
                rds.Position = new Wgs84Position(200,200);
            }
            // Authentication, Fee and NtripVersion go out as single bytes, and Carrier, Nmea and
            // Solution as 16-bit values, so their values must fit those widths. Bitrate is widened
            // to 64 bits.
            ByteStream.WriteByte((byte)rds.Authentication);
            ZaldaroMessageEncoder.Write(ByteStream, (ulong)rds.Bitrate);
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)rds.Carrier);
            ZaldaroMessageEncoder.Write(ByteStream, rds.ComprEncryp);
            ZaldaroMessageEncoder.Write(ByteStream, rds.Country);
            ByteStream.WriteByte((byte)rds.Fee);
            ZaldaroMessageEncoder.Write(ByteStream, rds.Format);
            ZaldaroMessageEncoder.Write(ByteStream, rds.FormatDetails);
            ZaldaroMessageEncoder.Write(ByteStream, rds.Generator);
            ZaldaroMessageEncoder.Write(ByteStream, rds.Identifier);
            ZaldaroMessageEncoder.Write(ByteStream, rds.Mountpoint);
            ZaldaroMessageEncoder.Write(ByteStream, rds.NavSystem);
            ZaldaroMessageEncoder.Write(ByteStream, rds.Network);
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)rds.Nmea);
            ZaldaroMessageEncoder.Write(ByteStream, rds.Position.Latitude);
            ZaldaroMessageEncoder.Write(ByteStream, rds.Position.Longitude);
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)rds.Solution);
            ByteStream.WriteByte((byte)rds.NtripVersion);
            ZaldaroMessageEncoder.Write(ByteStream, rds.CorrectionDataAge);
		}
        /// <summary>
        /// Called from EncodeRelayCaster once per mountpoint, after the mountpoint count has been
        /// written.
        /// </summary>
        internal static void EncodeMountPoint(Stream ByteStream, MountPoint mp)
        {
            ZaldaroMessageEncoder.Write(ByteStream, mp.Format);
            ZaldaroMessageEncoder.Write(ByteStream, mp.Identifier);
            ZaldaroMessageEncoder.Write(ByteStream, mp.Name);
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)mp.Nmea);
            ZaldaroMessageEncoder.Write(ByteStream, mp.Password);
            ZaldaroMessageEncoder.Write(ByteStream, mp.User);
        }
        /// <summary>
        /// Both ports are narrowed to 16 bits. Mountpoints must be non-null, while a null
        /// DataStreams array is written as a count of zero.
        /// </summary>
        internal static void EncodeRelayCaster(Stream ByteStream, RelayCaster rc)
        {
            ZaldaroMessageEncoder.Write(ByteStream, rc.FallbackHost);
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)rc.FallbackPort);
            ZaldaroMessageEncoder.Write(ByteStream, rc.Host);
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)rc.Port);
            ZaldaroMessageEncoder.Write(ByteStream, rc.Identifier);
            ZaldaroMessageEncoder.Write(ByteStream, (ushort)rc.Mountpoints.Length);
            for (int i = 0; i < rc.Mountpoints.Length; i++)
            {
                EncodeMountPoint(ByteStream, rc.Mountpoints[i]);
            }
            ushort streamCount = 0;
            if (rc.DataStreams != null)
            {
                streamCount = (ushort)rc.DataStreams.Length;
            }
            ZaldaroMessageEncoder.Write(ByteStream, streamCount);
            // Each stream goes through EncodeRelayDataStream, so null entries are also written
            // with defaults.
            for (int i = 0; i < streamCount; i++)
            {
                EncodeRelayDataStream(ByteStream, rc.DataStreams[i]);
            }
        }
    }
}
