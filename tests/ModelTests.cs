/*
 * Tests client model types directly: a chat created and driven through reflection, the
 * progress-reporting stream, opening a local file, and the proxy's mapping of errors to typed
 * exceptions. The chat tests call the internal chat class's members by name through Call. They
 * record the events it raises in lists and compare those lists at the end. The exception test
 * reaches a protected mapping method through a subclass created without any constructor, after the
 * shared Protocol helper has run the proxy class constructors. T1 has no kind and T2 is marked UTC
 * one hour earlier, and the two serve as a time and UTC-time pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;
using Zaldaro.BasicServices.Access;
using Zaldaro.BasicServices.Proxy.Socket;
using Zaldaro.BasicServicesModel;

namespace ZaldaroBackend.Tests
{
    public class ModelTests
    {
        static readonly DateTime T1 = new DateTime(2021, 3, 4, 5, 6, 7);
        static readonly DateTime T2 = new DateTime(2021, 3, 4, 4, 6, 7, DateTimeKind.Utc);

        // ---------------------------------------------------------------- Chat (the real ChatImpl of Zaldaro.BasicServices.Access)

        // ChatImpl is internal to Zaldaro.BasicServices.Access (no InternalsVisibleTo): it is built and its
        // internal/public members called through reflection, exactly as ZaldaroBasicService calls them.
        static readonly Type ChatImplType =
            typeof(ZaldaroBasicService).Assembly.GetType("Zaldaro.BasicServices.Access.ChatImpl", throwOnError: true);

        /// <summary>
        /// Binds to a three-argument ChatImpl constructor of either visibility. The null first
        /// argument leaves the chat with no service, which is the situation the Leave call in the
        /// closing test relies on.
        /// </summary>
        static Chat NewChat(ulong id, params string[] attendants) =>
            (Chat)Activator.CreateInstance(ChatImplType, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                                           null, new object[] { null, id, attendants }, null);

        /// <summary>
        /// DeclaredOnly limits the lookup to members ChatImpl itself declares. Invoke writes
        /// out-parameter results back into args, and UpdateAttendants is read that way below.
        /// </summary>
        static void Call(Chat chat, string method, object[] args) =>
            ChatImplType.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                        .Invoke(chat, args);

        /// <summary>
        /// Minimal concrete InChatMessage for FireOnMessage to pass on. MarkAsRead does nothing
        /// because the test only checks that the same instance reaches the handler.
        /// </summary>
        sealed class ReceivedMessage : InChatMessage
        {
            public ReceivedMessage() : base(new TextMessage(new SessionInfo("bob", ServiceType.eStField), "hi"), 5, T1, T2) { }
            public override void MarkAsRead() { }
        }

        [Fact]
        public void ChatAttendantUpdatesChangeAttendantsAndRaiseLeavedAndJoined()
        {
            var chat = NewChat(7, "me", "bob");
            var changes = new List<string>();
            // Each raise is recorded as one "leaved|joined" string of comma-joined names, so the
            // raises can be compared in order at the end.
            chat.OnAttendantsChanged += (leaved, joined) => changes.Add(string.Join(",", leaved) + "|" + string.Join(",", joined));

            Call(chat, "AttendantsJoined", new object[] { new[] { "carol", "dave" } });
            Assert.Equal(new[] { "me", "bob", "carol", "dave" }, chat.Attendants);

            Call(chat, "AttendantsLeave", new object[] { new[] { "bob", "dave" } });
            Assert.Equal(new[] { "me", "carol" }, chat.Attendants);

            var args = new object[] { new[] { "me", "erin" }, null, null };   // (Attendants, out Joined, out Leaved)
            Call(chat, "UpdateAttendants", args);
            // Updating from [me, carol] to [me, erin] puts the new erin in the first out slot and
            // the dropped carol in the second.
            Assert.Equal(new[] { "erin" }, args[1]);
            Assert.Equal(new[] { "carol" }, args[2]);
            Assert.Equal(new[] { "me", "erin" }, chat.Attendants);

            // There are three raises in call order. The join fills only the joined side, the leave
            // fills only the leaved side, and the update fills both, with leaved first as the
            // handler parameters are ordered.
            Assert.Equal(new[] { "|carol,dave", "bob,dave|", "carol|erin" }, changes);
        }

        [Fact]
        public void ChatRaisesMessagesAndClosingAndAClosedChatNoLongerLeaves()
        {
            var chat = NewChat(7, "me", "bob");
            InChatMessage received = null;
            var closed = new List<(DateTime, DateTime)>();
            chat.OnMessage += m => received = m;
            chat.OnChatClosed += (t, utc) => closed.Add((t, utc));

            var msg = new ReceivedMessage();
            Call(chat, "FireOnMessage", new object[] { msg });
            Assert.Same(msg, received);

            Call(chat, "ChatClosed", new object[] { T1, T2 });
            Assert.Equal(new[] { (T1, T2) }, closed);
            Assert.Equal(ulong.MaxValue, chat.ID);
            chat.Leave();   // the chat has no service behind it here: leaving must not try to tell the server
        }

        // ---------------------------------------------------------------- files

        [Fact]
        public void StreamWithProgressReportsBytesReadUpToLength()
        {
            var data = Enumerable.Range(0, 10).Select(i => (byte)i).ToArray();
            var stream = new StreamWithProgress(new MemoryStream(data), data.Length);
            var progress = new List<long>();
            stream.ProgressChanged += (sender, e) =>
            {
                Assert.Same(stream, sender);
                Assert.Equal(10, e.Length);
                progress.Add(e.BytesRead);
            };

            var read = new MemoryStream();
            var buffer = new byte[4];
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) read.Write(buffer, 0, n);

            Assert.Equal(data, read.ToArray());
            // Distinct lets a total be reported more than once, such as 10 again on the final
            // read, while still fixing the order.
            Assert.Equal(new long[] { 4, 8, 10 }, progress.Distinct());
            Assert.Equal(10, stream.Position);
        }

        [Fact]
        public void ZaldaroFileOpensALocalFileAndAMissingOneThrows()
        {
            // A fresh directory per run keeps the test apart from leftovers. The finally block
            // removes it whatever the outcome.
            string dir = Path.Combine(Path.GetTempPath(), "ModelTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The space in the name checks that Name is the bare file name, with the directory
                // stripped and the space kept.
                string path = Path.Combine(dir, "survey data.txt");
                File.WriteAllBytes(path, new byte[1234]);
                using (var file = new ZaldaroFile(path))
                {
                    Assert.Equal("survey data.txt", file.Name);
                    Assert.Equal(1234, file.FileStream.Length);
                    var content = new MemoryStream();
                    file.FileStream.CopyTo(content);
                    Assert.Equal(1234, content.Length);
                }
                File.Delete(path);   // the file was released by Dispose (matters on Windows)

                Assert.Throws<FileNotFoundException>(() => new ZaldaroFile(Path.Combine(dir, "missing.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // ---------------------------------------------------------------- exceptions

        // GetZaldaroException / GetTypedZaldaroException are protected and use no instance state: the probe is
        // created without running any constructor (the proxy's would read its settings and start a thread).
        sealed class ExceptionMappingProbe : SurveySocketServiceProxy
        {
            public ZaldaroException Map(Exception ex) => GetZaldaroException(ex);
        }

        [Fact]
        public void ProxyMapsServerErrorCodesToTypedExceptions()
        {
            // RunClassConstructor runs each static constructor at most once, so calling this from
            // several tests is harmless.
            Protocol.EnsureInitialized();
            var probe = (ExceptionMappingProbe)FormatterServices.GetUninitializedObject(typeof(ExceptionMappingProbe));

            // Codes sit on either side of range boundaries. 10999 and 11000 both give
            // SessionException, 20099 and 20100 fall into the two SaleForce types, and 5000 lies
            // outside every listed range and stays a plain ZaldaroException.
            var cases = new (long Code, Type Expected)[]
            {
                (-2, typeof(NotLoggedException)),
                (-3, typeof(SessionTerminatedException)),
                (999, typeof(ServerInternalErrorException)),
                (1000, typeof(ParameterException)),
                (10999, typeof(SessionException)),
                (11000, typeof(SessionException)),
                (20099, typeof(SaleForceAccessException)),
                (20100, typeof(SaleForceOperationException)),
                (30000, typeof(DataManagerException)),
                (31000, typeof(DeviceManagerException)),
                (5000, typeof(ZaldaroException)),
            };
            foreach (var (code, expected) in cases)
            {
                var mapped = probe.Map(new ZaldaroException(code, "msg " + code, "detail " + code));
                Assert.True(expected == mapped.GetType(), code + " mapped to " + mapped.GetType().Name + ", expected " + expected.Name);
                // Code and texts are checked as carried over only for non-negative codes; the
                // negative ones need only the right type.
                if (code >= 0)
                {
                    Assert.Equal(code, mapped.Code);
                    Assert.Equal("msg " + code, mapped.Message);
                    Assert.Equal("detail " + code, mapped.DetailedMessage);
                }
            }

            // A timeout becomes the communication-timeout type, which keeps the original as its
            // inner exception and its message as detail. Any other exception becomes a plain
            // ZaldaroException with code -1 and the original message.
            var timeout = new TimeoutException("no answer");
            var timedOut = Assert.IsType<ZaldaroCommunicationTimeoutException>(probe.Map(timeout));
            Assert.Same(timeout, timedOut.InnerException);
            Assert.Equal("no answer", timedOut.DetailedMessage);

            var other = Assert.IsType<ZaldaroException>(probe.Map(new IOException("socket closed")));
            Assert.Equal(-1, other.Code);
            Assert.Equal("socket closed", other.Message);
        }
    }
}
