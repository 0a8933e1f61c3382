/*
 * Encodes protocol messages, decodes them again and compares everything public on both sides.
 * RoundTrip encodes one message into a memory stream, and Decode reads the bytes back and requires
 * that the decoder logged no errors. Dump then turns both objects into text, so any value that
 * changes on the wire shows up in the assertion. Other tests check a stream of several messages up
 * to a type-0 end mark, the escaping done by the internal MRE packet stream, and that every
 * message type id is unique and fits in one byte. The constructor has both proxies register their
 * message types before any decoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.Access;
using Zaldaro.SurveyServices.BinaryProtocol;
using Zaldaro.SurveyServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServicesModel;
using MemberInfo = Zaldaro.SurveyServices.BinaryProtocol.MemberInfo;

namespace ZaldaroBackend.Tests
{
    /// <summary>
    /// Each message family goes through ZaldaroMessageEncoder.Encode and back through ZaldaroMessageDecoder
    /// (as the proxy decodes an MRE packet) and must come out as the same type with the same values.
    /// </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so this runs before every test. Repeated calls
        /// cost nothing because class constructors run only once.
        /// </summary>
        public ProtocolTests() { Protocol.EnsureInitialized(); }

        /// <summary>
        /// Milliseconds are included because Dump compares ticks, so a round trip that lost
        /// sub-second precision would fail.
        /// </summary>
        static readonly DateTime T1 = new DateTime(2021, 3, 4, 5, 6, 7, 890);
        static readonly DateTime T2 = new DateTime(2021, 3, 4, 4, 6, 7, 890);
        static readonly DateTime T3 = new DateTime(2020, 12, 31, 23, 59, 59);

        [Fact]
        public void SessionMessagesRoundTrip()
        {
            var login = RoundTrip(new LoginRequest(3, "jdoe", "s3cr3t", ServiceType.eStField, true));
            Assert.True(login.DisconnectExistingSession);
            Assert.Equal(3, login.MsgVersion);

            var ui = new UserInfo { Company = "ACME", Login = "jdoe", Role = "admin", Name = "John", Surname = "Doe", LoggedServices = 0x06 };
            // Every byte of the 64-bit session id differs, so any byte-order mistake changes the
            // value and fails the Dump comparison.
            Assert.Equal(0x06, RoundTrip(new LoginResponse(7, 0x1122334455667788UL, ui)).UserInformation.LoggedServices);

            var ex = RoundTrip(new ZaldaroExceptionResponse(9, new ZaldaroException(10042, "Bad session", "session 12 expired"))).ZaldaroEx;
            Assert.Equal(10042, ex.Code);
            Assert.Equal("Bad session", ex.Message);
            Assert.Equal("session 12 expired", ex.DetailedMessage);

            Assert.Equal(SDKMode.eSDKModeRelayOnly, RoundTrip(new SDKModeResponse(11, SDKMode.eSDKModeRelayOnly)).Mode);
        }

        [Fact]
        public void ChatMessagesRoundTrip()
        {
            // longer than 127 UTF-8 bytes: the string length takes two bytes
            string body = string.Concat(Enumerable.Repeat("año ", 40));
            // "año " is 5 UTF-8 bytes because ñ takes two. Forty copies are therefore 160
            // characters but 200 bytes, so the length prefix has to follow the byte count.
            Assert.Equal(body, RoundTrip(new ChatMsgRequest(5, 77, body)).Msg);

            var n = RoundTrip(new ChatMsgNotification(new TextMessage(new SessionInfo("alice", ServiceType.eStOffice), "hi"),
                                                      900, 77, new[] { "alice", "bob", "carol" }, T1, T2));
            // This constructor takes no version argument, so the version 2 checked here comes from
            // the message itself.
            Assert.Equal(2, n.MsgVersion);
            Assert.Equal(ServiceType.eStOffice, n.Msg.Sender.ServiceType);
            Assert.Equal(T2, n.UTCTimestamp);

            // The flag is sent with both values, so each encoding of it is decoded at least once.
            RoundTrip(new UserChatStatusNotification(T1, 77, new[] { "dave", "erin" }, true, T2));
            RoundTrip(new UserChatStatusNotification(T1, 78, new[] { "dave" }, false, T2));
            RoundTrip(new ChatClosedNotification(T1, 77, T2));
        }

        [Fact]
        public void FileMessagesRoundTrip()
        {
            var files = new[]
            {
                new ZaldaroFileInfo { Id = 1, Name = "a", Extension = "txt", Type = "doc", Description = "first",
                                      TransferDate = T1, InsertionDate = T2, UTCTransferDate = T3, UTCInsertionDate = T1.AddDays(1) },
                new ZaldaroFileInfo { Id = 2, Name = "b", Extension = "jpg", Type = "img", Description = "second",
                                      TransferDate = T3, InsertionDate = T1, UTCTransferDate = T2, UTCInsertionDate = T3.AddDays(1) },
            };
            Assert.Equal(T1.AddDays(1), RoundTrip(new ListFileResponse(3, 4, files)).Files[0].UTCInsertionDate);

            var upload = new UploadFilesRequest(5, "batch.zip");
            upload.AddFile("a.txt", 10);
            // 5000000000 exceeds uint.MaxValue (4294967295), so file sizes need all 64 bits. The
            // second inbox id has its top bit set, which would read as negative in a signed long.
            upload.AddFile("b.jpg", 5000000000);
            upload.AddInbox(100);
            upload.AddInbox(0x8000000000000001UL);
            var up = RoundTrip(upload);
            Assert.Equal(5000000000UL, up.Files["b.jpg"]);
            Assert.Equal(new[] { 100UL, 0x8000000000000001UL }, up.DestinationInboxes);

            RoundTrip(new DownloadFileResponse(6, "ftp/123.bin", "report.pdf", 123456789012));

            var company = new CompanyInfoEx
            {
                Address = "1 Main St", BillingAddress = "PO 2", City = "Town", Country = "ES", Email = "a@b.c", Fax = "1",
                Name = "ACME", Phone = "2", ShippingAddress = "Dock 3", State = "MD", ZipCode = "28001", StorageTotalQuota = 5000000000000,
            };
            // IsType demands the exact runtime type, so the decoder must rebuild a CompanyInfoEx.
            // The 5000000000000 quota again needs more than 32 bits.
            var info = Assert.IsType<CompanyInfoEx>(RoundTrip(new GetCompanyInfoResponse(8, company)).CompanyInformation);
            Assert.Equal(5000000000000UL, info.StorageTotalQuota);
        }

        [Fact]
        public void ProjectMessagesRoundTrip()
        {
            var p1 = new ProjectInfo { Name = "Bridge", ProjectID = 11, ProjectInboxID = 111 };
            var p2 = new ProjectInfo { Name = "Tunnel", ProjectID = 12, ProjectInboxID = 112 };

            var projects = new GetProjectsResponse(1);
            projects.AddProject(p1);
            projects.AddProject(p2);
            Assert.Equal(new[] { "Bridge", "Tunnel" }, RoundTrip(projects).Projects.Select(p => p.Name));

            RoundTrip(new CreateProjectResponse(2, p1));
            Assert.Equal(12UL, RoundTrip(new OpenProjectResponse(3, p2)).Project.ProjectID);
            // A null project must come back as null, not as an empty ProjectInfo.
            Assert.Null(RoundTrip(new OpenProjectResponse(4, null)).Project);
            RoundTrip(new ProjectCreatedNotificationMsg(p1));

            var added = RoundTrip(new UserAddedToProjectNotificationMsg(p2, new MemberInfo { UserLogin = "bob", InboxID = 222 }));
            Assert.Equal("Tunnel", added.ProjectInformation.Name);
            Assert.Equal(222UL, added.ProjectMember.InboxID);
        }

        [Fact]
        public void DeviceAndRealTimeMessagesRoundTrip()
        {
            var device = new DeviceInfo("Rover", "dev-1", "SN42", "GX5", "GNSS", "1.2.3", "B");

            Assert.True(RoundTrip(new AttachLocalizationDeviceRequest(5, device, true)).Integrated);
            Assert.False(RoundTrip(new AttachLocalizationDeviceRequest(5, device, false)).Integrated);

            // Dump prints doubles in round-trip format, so losing any of the seven decimals on the
            // wire would show.
            var pos = RoundTrip(new SetDeviceCurrentPosRequest(5, new Wgs84Position(43.2630126, -2.9349852), T1));
            Assert.Equal(-2.9349852, pos.Position.Longitude);

            Assert.Equal("bob", RoundTrip(new RealTimeStartRequestNotificationMsg(new SessionInfo("bob", ServiceType.eStEnterprise))).SenderSessionInfo.Username);
            Assert.Equal(RealTimeSession.SessionStatus.Closing,
                         RoundTrip(new RealTimeStatusNotificationMsg("guid-1", RealTimeSession.SessionStatus.Closing)).Status);
            Assert.Equal("$GPGGA,1,2,3*4F", RoundTrip(new SendRealTimeData(5, "$GPGGA,1,2,3*4F")).RealTimeData);

            var connection = new ProjectConnectionInfo
            {
                UserSession = new SessionInfo("carol", ServiceType.eStField),
                ConnectedDevice = device,
                ConnectedProject = new ProjectInfo { Name = "Bridge", ProjectID = 11, ProjectInboxID = 111 },
            };
            Assert.Equal("Bridge", RoundTrip(new DeviceStatusNotificationMsg(connection)).ProjectConnection.ConnectedProject.Name);
            // The first message has already been encoded, so clearing the project affects only the
            // second one. That message checks that the device survives without a project.
            connection.ConnectedProject = null;
            var noProject = RoundTrip(new DeviceStatusNotificationMsg(connection)).ProjectConnection;
            Assert.Null(noProject.ConnectedProject);
            Assert.Equal("SN42", noProject.ConnectedDevice.SN);
        }

        [Fact]
        public void RelayMessagesRoundTrip()
        {
            var stream = NewRelayDataStream("RTCM3_A");
            var init = RoundTrip(new InitRelayServerSessionRequest(5, new Wgs84Position(40.4, -3.7), stream));
            Assert.Equal(123456789L, init.RelayDataStream.CorrectionDataAge);

            var caster = NewRelayCaster();
            // Two casters, each holding a mountpoint array and a data-stream array, put nested
            // arrays inside an array.
            var response = RoundTrip(new StartRelayClientSessionResponse(6, new[] { caster, NewRelayCaster() }));
            Assert.Equal(2, response.RelayCasters.Length);
            Assert.Equal("pw", response.RelayCasters[0].Mountpoints[1].Password);

            Assert.Equal("caster.example", RoundTrip(new RelayServerSessionStartedNotificationMsg(caster)).RelayCaster.Host);
        }

        [Fact]
        public void SeveralMessagesInOneStreamDecodeInOrderUpToTheEndMark()
        {
            // A mix of basic and survey messages, some with nested arrays and optional parts. Each
            // message must consume exactly its own bytes for the next one to decode.
            var sent = new ZaldaroMessage[]
            {
                new LoginRequest(3, "jdoe", "pw", ServiceType.eStField, false),
                new StartRelayClientSessionResponse(2, new[] { NewRelayCaster() }),
                new ChatMsgRequest(5, 77, "hello"),
                new InitRelayServerSessionRequest(5, new Wgs84Position(1, 2), NewRelayDataStream("X")),
                new DeviceStatusNotificationMsg(new ProjectConnectionInfo
                {
                    UserSession = new SessionInfo("carol", ServiceType.eStField),
                    ConnectedDevice = new DeviceInfo("Rover", "dev-1", "SN42", "GX5", "GNSS", "1.2.3", "B"),
                }),
                new ChatClosedNotification(T1, 77, T2),
            };
            var bytes = new MemoryStream();
            foreach (var m in sent) ZaldaroMessageEncoder.Encode(m, bytes);
            bytes.WriteByte(0);                       // type 0 ends the packet: what follows is not read
            // Trailing bytes after the end mark must be ignored, since Decode fails on any logged
            // decoder error.
            bytes.Write(new byte[] { 9, 1, 2 }, 0, 3);

            var decoded = Decode(bytes.ToArray());

            // Types and dumps are compared as sequences, so count and order must match as well.
            Assert.Equal(sent.Select(m => m.GetType()), decoded.Select(m => m.GetType()));
            Assert.Equal(sent.Select(Dump), decoded.Select(Dump));
        }

        [Fact]
        public void AnMREPacketEscapesTheControlByteInItsHeaderAsInItsBody()
        {
            // packet id 16 (0x0010): its low byte is the control byte and goes out doubled
            var frame = new MemoryStream();
            // MREGenericStream is not public, so it is created through reflection with the packet
            // id, two further arguments as given, and the stream that receives the frame. The
            // check below runs after the using block has disposed it.
            Type mre = typeof(Zaldaro.BasicServices.Proxy.Socket.ZaldaroSocketServiceProxy).Assembly.GetType("Zaldaro.BasicServices.Proxy.Socket.MREGenericStream");
            using (var packet = (Stream)Activator.CreateInstance(mre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                                                                 new object[] { (short)0x10, 1u, false, frame }, null))
                packet.Write(new byte[] { 0x10 }, 0, 1);

            // BitConverter.ToString writes hyphen-separated hex, so this prefix fixes the first
            // six bytes of the frame.
            Assert.StartsWith("10-02-47-00-10-10-", BitConverter.ToString(frame.ToArray()));
        }

        [Fact]
        public void MessageTypeIdsAreUniqueAndFitTheTypeByte()
        {
            // The factory keeps its table private; it registers every concrete ZaldaroMessage of these two
            // assemblies (Initializer.Initialize of both BinaryProtocol assemblies), so the same types are enumerated here.
            var ids = new[] { typeof(ZaldaroMessage).Assembly, typeof(Zaldaro.SurveyServices.BinaryProtocol.Initializer).Assembly }
                .SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(ZaldaroMessage)))
                .Select(t => new { t.Name, ((ZaldaroMessage)Activator.CreateInstance(t, nonPublic: true)).MessageType })
                .ToList();

            // Type 0 ends a packet, so ids must lie between 1 and 255 to fit the single type byte
            // without meaning the end mark.
            Assert.DoesNotContain(ids, x => x.MessageType < 1 || x.MessageType > 255);
            // Each id shared by more than one type becomes an "id: names" string, so a failure
            // names the clashing types.
            Assert.Empty(ids.GroupBy(x => x.MessageType).Where(g => g.Count() > 1)
                            .Select(g => g.Key + ": " + string.Join(", ", g.Select(x => x.Name))));
        }

        // ---------------------------------------------------------------- helpers

        static RelayDataStream NewRelayDataStream(string mountpoint) => new RelayDataStream
        {
            Authentication = AuthenticationType.D, Bitrate = 9600, Carrier = 2, ComprEncryp = "none", Country = "ESP",
            Fee = FeeType.Y, Format = "RTCM 3.2", FormatDetails = "1004(1),1006(10)", Generator = "gen", Identifier = "Madrid",
            Mountpoint = mountpoint, NavSystem = "GPS+GLO", Network = "net", Nmea = 1, Position = new Wgs84Position(40.41, -3.70),
            Solution = 1, NtripVersion = 2, CorrectionDataAge = 123456789,
        };

        /// <summary>
        /// Mountpoint 0 has empty user and password and mountpoint 1 has non-empty ones, so both
        /// empty and filled strings pass through the encoder.
        /// </summary>
        static RelayCaster NewRelayCaster() => new RelayCaster
        {
            FallbackHost = "fallback.example", FallbackPort = 2102, Host = "caster.example", Port = 2101, Identifier = "C1",
            Mountpoints = new[]
            {
                new MountPoint { Format = "RTCM3", Identifier = "M1", Name = "MP1", Nmea = 1, Password = "", User = "" },
                new MountPoint { Format = "CMR", Identifier = "M2", Name = "MP2", Nmea = 0, Password = "pw", User = "usr" },
            },
            DataStreams = new[] { NewRelayDataStream("MP1") },
        };

        static ZaldaroMessage[] Decode(byte[] bytes)
        {
            // The decoder reads the whole stream in one call, and any error it logged fails the
            // test before the messages are returned.
            var decoder = new ZaldaroMessageDecoder(new MemoryStream(bytes));
            decoder.Decode();
            Assert.Empty(decoder.Errors);
            return decoder.LoggedMessages;
        }

        /// <summary>Encodes one message, decodes it, checks the type and every public value, returns the decoded one.</summary>
        static T RoundTrip<T>(T msg) where T : ZaldaroMessage
        {
            var bytes = new MemoryStream();
            ZaldaroMessageEncoder.Encode(msg, bytes);
            // Single fails unless the bytes decode to exactly one message. After IsType has
            // checked the exact type, the cast on return cannot fail.
            var decoded = Assert.Single(Decode(bytes.ToArray()));
            Assert.IsType(msg.GetType(), decoded);
            Assert.Equal(Dump(msg), Dump(decoded));
            return (T)decoded;
        }

        /// <summary>Text of the runtime type and public values of an object graph (dates as ticks: the wire drops Kind).</summary>
        static string Dump(object o)
        {
            var sb = new StringBuilder();
            Dump(o, sb, 0);
            return sb.ToString();
        }

        /// <summary>
        /// Case order matters. String, DateTime, Enum and double must come before the broader
        /// IFormattable and IEnumerable cases, because a string is an IEnumerable of chars and a
        /// DateTime is IFormattable. IDictionary must come before IEnumerable and ZaldaroException
        /// before Exception. The depth limit ends a cyclic graph with an exception instead of
        /// endless recursion.
        /// </summary>
        static void Dump(object o, StringBuilder sb, int depth)
        {
            if (depth > 10) throw new InvalidOperationException("object graph too deep");
            switch (o)
            {
                case null: sb.Append("null"); return;
                case string s: sb.Append('"').Append(s).Append('"'); return;
                case DateTime d: sb.Append(d.Ticks); return;
                case Enum e: sb.Append(e.GetType().Name).Append('.').Append(e); return;
                case double v: sb.Append(v.ToString("R", CultureInfo.InvariantCulture)); return;
                // Remaining primitives such as int, long, ulong and byte print with the invariant
                // culture. bool is not IFormattable, so it needs its own case.
                case IFormattable f when o.GetType().IsPrimitive: sb.Append(f.ToString(null, CultureInfo.InvariantCulture)); return;
                case bool b: sb.Append(b); return;
                case ZaldaroException z: sb.Append(z.GetType().Name).Append('(').Append(z.Code).Append(',').Append(z.Message).Append(',').Append(z.DetailedMessage).Append(')'); return;
                case Exception x: sb.Append(x.GetType().Name).Append('(').Append(x.Message).Append(')'); return;
                case IDictionary dict:
                    sb.Append('{');
                    foreach (DictionaryEntry kv in dict) { Dump(kv.Key, sb, depth + 1); sb.Append('='); Dump(kv.Value, sb, depth + 1); sb.Append(';'); }
                    sb.Append('}');
                    return;
                case IEnumerable list:
                    sb.Append('[');
                    foreach (var item in list) { Dump(item, sb, depth + 1); sb.Append(';'); }
                    sb.Append(']');
                    return;
            }
            // Anything else is dumped by reflection as its type name followed by every readable
            // non-indexer public property and every public field, each dumped recursively. Nested
            // projects, devices and casters are therefore compared in full.
            var type = o.GetType();
            sb.Append(type.Name).Append('{');
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                sb.Append(p.Name).Append('=');
                Dump(p.GetValue(o), sb, depth + 1);
                sb.Append(';');
            }
            foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                sb.Append(f.Name).Append('=');
                Dump(f.GetValue(o), sb, depth + 1);
                sb.Append(';');
            }
            sb.Append('}');
        }
    }
}
