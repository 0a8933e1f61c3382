/*
 * Reads relay-caster configuration records from a byte stream in a fixed field order.
 * DecodeRelayCaster reads the caster's host settings, then a count-prefixed list of mount points
 * through DecodeMountPoint. If bytes remain after that, it reads a count-prefixed list of data
 * streams through DecodeRelayDataStream. Each trailing section is read only while the stream's
 * Position is below its Length, so the stream must support both properties.
 */
using System;
using System.IO;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.SurveyServicesModel;


namespace Zaldaro.SurveyServices.BinaryProtocol
{
    public static class ZaldaroMessageDecoderEx
    {
        public static RelayDataStream DecodeRelayDataStream(Stream ByteStream)
        {
            RelayDataStream aResult = new RelayDataStream();

            aResult.Position = new Wgs84Position();

            // Authentication and Fee are each one raw byte, cast straight to its enum with no
            // range check.
            aResult.Authentication = (AuthenticationType)ByteStream.ReadByte();
            // Bitrate is read as an unsigned long and cast to ushort, so only the low 16 bits are
            // kept; for example, 70000 becomes 4464.
            aResult.Bitrate = (ushort)ZaldaroMessageDecoder.ReadULong(ByteStream);
            aResult.Carrier = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            aResult.ComprEncryp = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Country = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Fee = (FeeType)ByteStream.ReadByte();
            aResult.Format = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.FormatDetails = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Generator = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Identifier = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Mountpoint = ZaldaroMessageDecoder.ReadString(ByteStream);

            aResult.NavSystem = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Network = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Nmea = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            aResult.Position.Latitude = ZaldaroMessageDecoder.ReadDouble(ByteStream);
            aResult.Position.Longitude = ZaldaroMessageDecoder.ReadDouble(ByteStream);
            aResult.Solution = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            // NtripVersion and CorrectionDataAge are optional. No record length is read, so this
            // test only checks whether any byte remains in the whole stream.
            if (ByteStream.Position < ByteStream.Length)
            {
                try
                {
                    aResult.NtripVersion = (uint)ByteStream.ReadByte();
                }
                catch (Exception)
                {
                    // If reading the version byte throws, version 1 is assumed and decoding goes
                    // on to CorrectionDataAge.
                    aResult.NtripVersion = 1;
                }

                aResult.CorrectionDataAge = ZaldaroMessageDecoder.ReadLong(ByteStream);
            }
            return aResult;
        }

        internal static MountPoint DecodeMountPoint(Stream ByteStream)
        {
            MountPoint aResult = new MountPoint();

            aResult.Format = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Identifier = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Name = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Nmea = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            aResult.Password = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.User = ZaldaroMessageDecoder.ReadString(ByteStream);

            return aResult;
        }

        internal static RelayCaster DecodeRelayCaster(Stream ByteStream)
        {
            RelayCaster aResult = new RelayCaster();

            aResult.FallbackHost = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.FallbackPort = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            aResult.Host = ZaldaroMessageDecoder.ReadString(ByteStream);
            aResult.Port = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            aResult.Identifier = ZaldaroMessageDecoder.ReadString(ByteStream);
            // Mount points are count-prefixed: a count of 2 gives a two-element array filled by
            // two DecodeMountPoint calls, and 0 gives an empty array.
            ushort aMountPointCount = ZaldaroMessageDecoder.ReadUShort(ByteStream);
            aResult.Mountpoints = new MountPoint[aMountPointCount];
            for (int i = 0; i < aMountPointCount; i++)
            {
                aResult.Mountpoints[i] = DecodeMountPoint(ByteStream);
            }

            // If no bytes remain, DataStreams is left as the RelayCaster constructor set it.
            if (ByteStream.Position < ByteStream.Length)
            {
                try
                {
                    ushort aDataStreamCount = ZaldaroMessageDecoder.ReadUShort(ByteStream);
                    aResult.DataStreams = new RelayDataStream[aDataStreamCount];
                    for (int i = 0; i < aDataStreamCount; i++)
                    {
                        aResult.DataStreams[i] = DecodeRelayDataStream(ByteStream);
                    }
                }
                catch
                {
                    // Any failure while reading the data streams, including a list that was only
                    // partly read, is replaced by an empty array, so the caster and its mount
                    // points are still returned.
                    aResult.DataStreams = new RelayDataStream[0];
                }
            }

            return aResult;
        }
    }
}
