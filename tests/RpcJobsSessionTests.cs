/*
 * Drives the session-level commands of the local RPC end to end. Each test opens an RpcClient
 * logged in as the RPC user, often beside an SDK session of a second user. It then sends framed
 * commands and checks both the answers and what the other side sees through SDK events or RPC
 * pushes. One test instead starts the RPC executable as a process and talks to its fixed port over
 * a raw socket. Everything a test opens goes into a list that Dispose tears down in reverse, and
 * message texts carry a per-test GUID so texts left on the server by earlier runs cannot match.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ProtoBuf;
using Xunit;
using zaldaro_enterprise;
using zaldaro_service;
using Zaldaro.BasicServices.Access;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.Access;
using Zaldaro.SurveyServicesModel;
using ErrorType = zaldaro_enterprise.ZaldaroErrorDescribtion.ErrorType;

namespace ZaldaroBackend.Tests
{
    /// <summary>
    /// JOBS.md jobs 1 to 9 (start, login, logout, contacts, chat, message, read_messages, inbox,
    /// inbox_files) through the RPC as a local client uses it: RpcClient -> BaseServiceProxy -> SDK ->
    /// proxy -> stub server. The other user is the SDK itself. The RPC user is carol (Acme).
    /// </summary>
    [Collection("stubs")]
    public class RpcJobsSessionTests : IDisposable
    {
        /// <summary>
        /// Filled in opening order; Dispose walks it backwards.
        /// </summary>
        readonly List<IDisposable> _Open = new List<IDisposable>();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own value.
        /// </summary>
        readonly string _Unique = Guid.NewGuid().ToString("N");

        RpcClient Carol()
        {
            RpcClient client = new RpcClient();
            _Open.Add(client);
            // Asserting here stops any test at a failed login before it sends anything else.
            Assert.Equal(ZaldaroConnectionStatus.CONNECTED, client.Login("carol", "carol1").status);
            return client;
        }

        ZaldaroSurveyService Sdk(string user, string password)
        {
            ZaldaroSurveyService service = new ZaldaroSurveyService();
            _Open.Add(service);
            service.Login(user, password, ServiceType.eStField);
            return service;
        }

        static Func<ZaldaroCommand, bool> ChatPush(ulong chatID, Func<ZaldaroChat, bool> match)
        {
            // The SDK chat ID is a ulong; it is cast to uint to compare with the push's chat ID,
            // as the tests do elsewhere.
            return p => p.chat != null && p.chat.chatID == (uint)chatID && match(p.chat);
        }

        static Func<ZaldaroCommand, bool> StatusPush(string user, ZaldaroConnectionStatus status)
        {
            // Matches a contacts push whose user list holds this user with this status; other
            // users in the same push do not matter.
            return p => p.contacts != null && p.contacts.users.Any(u => u.username == user && u.status == status);
        }

        static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            // Waits up to 20 s for an item queued by an SDK event handler; getting nothing fails
            // the test instead of blocking.
            Assert.True(items.TryTake(out item, 20000), "the SDK received nothing in time");
            return item;
        }

        [Fact]
        public void StartServesLocalClientsLogsTheServerAndStopsAfterTheLastClientLeaves()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "rpcLog.txt");
            // Runs the RPC executable under mono from the test assembly's folder, with the path
            // quoted so a folder containing spaces stays one argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "EnterpriseRPC.exe") + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = dir,
            };
            using (Process rpc = Process.Start(psi))
            {
                try
                {
                    using (TcpClient client = ConnectToRpc())
                    {
                        // Logging in over the raw socket shows the process serves a local client
                        // before its log is checked.
                        ZaldaroCommand answer = Ask(client.GetStream(), new ZaldaroCommand { login = new ZaldaroLogin { username = "carol", password = "carol1" } });
                        Assert.Equal(ZaldaroConnectionStatus.CONNECTED, answer.login.status);
                        // FileShare.ReadWrite and Delete let the test open the log while the
                        // running process may still have it open for writing.
                        using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                            Assert.Contains("Server configuration:127.0.0.1 (Socket Survey)", new StreamReader(stream).ReadToEnd());
                    }
                    // Leaving the using block closed the only client; the process must then exit
                    // on its own within 60 s.
                    Assert.True(rpc.WaitForExit(60000), "the RPC did not stop after its client left");
                }
                finally
                {
                    // A process that did not exit is killed, so a failed assertion does not leave
                    // it holding the port.
                    if (!rpc.HasExited)
                        rpc.Kill();
                }
            }

            // once stopped, the listener lets go of the port
            TCPServerThread server = new TCPServerThread();
            // Starting and stopping an in-process TCPServerThread must free the port: if it were
            // still bound, starting the listener on 62048 below would throw.
            server.Start();
            server.Stop();
            TcpListener again = new TcpListener(IPAddress.Loopback, 62048);
            again.Start();
            again.Stop();
        }

        static TcpClient ConnectToRpc()
        {
            // Retries while the started process is not yet listening: up to 101 attempts 200 ms
            // apart, about 20 s, after which the last SocketException is rethrown.
            for (int attempt = 0; ; attempt++)
            {
                // The receive timeout makes Ask's blocking reads fail after 30 s instead of
                // hanging if no answer comes.
                TcpClient client = new TcpClient { ReceiveTimeout = 30000 };
                try
                {
                    client.Connect("127.0.0.1", 62048);
                    return client;
                }
                catch (SocketException)
                {
                    // A client whose connect failed is closed, and a fresh one is made for the
                    // next attempt.
                    client.Close();
                    if (attempt == 100)
                        throw;
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>Writes a command to a raw RPC connection and reads until its answer comes back.</summary>
        static ZaldaroCommand Ask(NetworkStream stream, ZaldaroCommand request)
        {
            // Uses the fixed time 7; only one request is in flight on this raw connection, so the
            // time alone identifies its answer.
            Serializer.SerializeWithLengthPrefix(stream, new ProtoCommand { time = 7, request = request }, PrefixStyle.Fixed32);
            while (true)
            {
                ProtoCommand answer = Serializer.DeserializeWithLengthPrefix<ProtoCommand>(stream, PrefixStyle.Fixed32);
                // Pushes and frames with other times are read and skipped until the answer with
                // time 7 arrives.
                if (answer.time == 7 && answer.response != null)
                    return answer.response;
            }
        }

        [Fact]
        public void LoginAnswersConnectedWithTheUserInfoAndTheModeOfTheUsersCompany()
        {
            RpcClient client = new RpcClient();
            _Open.Add(client);

            ZaldaroLogin carol = client.Login("carol", "carol1");
            Assert.Equal(ZaldaroConnectionStatus.CONNECTED, carol.status);
            Assert.Null(carol.error);
            // The mode follows the user's company: the first user's company is served fully, the
            // second one's only as a relay.
            Assert.Equal(ZaldaroServiceMode.Full, carol.mode);
            Assert.Equal(new[] { "carol", "Carol", "Cooper", "Surveyor", "Acme" },
                new[] { carol.user_info.username, carol.user_info.name, carol.user_info.surname, carol.user_info.role, carol.user_info.company });

            // The same connection logs in again as another user and gets that user's mode.
            ZaldaroLogin dave = client.Login("dave", "dave1");
            Assert.Equal(ZaldaroConnectionStatus.CONNECTED, dave.status);
            Assert.Equal(ZaldaroServiceMode.RelayOnly, dave.mode);
        }

        [Fact]
        public void LoginWithAWrongPasswordAnswersDisconnectedWithASessionError()
        {
            RpcClient client = new RpcClient();
            _Open.Add(client);

            // A wrong password still gets an answer rather than an exception: DISCONNECTED with an
            // error.
            ZaldaroLogin login = client.Login("carol", "not-carol1");

            Assert.Equal(ZaldaroConnectionStatus.DISCONNECTED, login.status);
            Assert.Equal(ErrorType.eSessionError, login.error.errorType);
        }

        [Fact]
        public void LogoutEndsTheSessionOnTheServerAndLaterCommandsAreNotLogged()
        {
            RpcClient carol = Carol();
            ZaldaroSurveyService bob = Sdk("bob", "bob1");
            ManualResetEvent carolLeft = new ManualResetEvent(false);
            // The SDK status event shows when the server ends the RPC user's session; only the
            // offline event for that user sets it.
            bob.OnUserStathusChanged += (time, session, online, utc) => { if (session.Username == "carol" && !online) carolLeft.Set(); };

            // The logout answer carries no error, but the server may end the session after
            // answering, hence the wait on the event.
            Assert.Null(carol.Call(new ZaldaroCommand { logout = new ZaldaroLogout() }).logout.error);

            Assert.True(carolLeft.WaitOne(20000), "the server did not end carol's session");
            ZaldaroContact contacts = carol.Call(new ZaldaroCommand { contacts = new ZaldaroContact() }).contacts;
            // After logout the RPC still answers commands but reports that nobody is logged in.
            Assert.Equal(ErrorType.eNotLoggedError, contacts.error.errorType);
        }

        [Fact]
        public void ContactsListsTheCompanysUsersAndPushesWhenAnotherUserLogsInOrOut()
        {
            RpcClient carol = Carol();
            ZaldaroSurveyService bob = Sdk("bob", "bob1");
            // Waiting for the SDK user's CONNECTED push first ensures that the contacts list below
            // already shows that user online.
            carol.WaitPush(StatusPush("bob", ZaldaroConnectionStatus.CONNECTED));

            List<ZaldaroUserInfo> users = carol.Call(new ZaldaroCommand { contacts = new ZaldaroContact() }).contacts.users;

            // Sorted before comparing, since the order is not part of the check; the list must
            // hold exactly these three users.
            Assert.Equal(new[] { "alice", "bob", "carol" }, users.Select(u => u.username).OrderBy(u => u));
            ZaldaroUserInfo bobInfo = users.Single(u => u.username == "bob");
            Assert.Equal(new[] { "Bob", "Baker", "Surveyor", "Acme" }, new[] { bobInfo.name, bobInfo.surname, bobInfo.role, bobInfo.company });
            Assert.Equal(ZaldaroConnectionStatus.CONNECTED, bobInfo.status);
            Assert.Equal(ZaldaroConnectionStatus.CONNECTED, users.Single(u => u.username == "carol").status);

            bob.Logout();
            // Logging the SDK user out must produce a push marking that user DISCONNECTED.
            carol.WaitPush(StatusPush("bob", ZaldaroConnectionStatus.DISCONNECTED));
        }

        [Fact]
        public void ChatCreatesAChatWithTheRecipientsAndLeavingItClosesItForTheOthers()
        {
            RpcClient carol = Carol();
            ZaldaroSurveyService bob = Sdk("bob", "bob1");
            BlockingCollection<Chat> bobsChats = new BlockingCollection<Chat>();
            bob.OnNewChat += chat => bobsChats.Add(chat);

            // chatID 0 with recipients asks for a new chat; the answer carries the ID the server
            // gave it.
            ZaldaroChat created = carol.Call(new ZaldaroCommand { chat = new ZaldaroChat { chatID = 0, newRecipients = { "bob" } } }).chat;

            Assert.Null(created.error);
            Chat bobsChat = Take(bobsChats);
            Assert.Equal(created.chatID, (uint)bobsChat.ID);
            // The creator is an attendant too, so the SDK user's chat lists both users.
            Assert.Equal(new[] { "bob", "carol" }, bobsChat.Attendants.OrderBy(a => a));
            ManualResetEvent closed = new ManualResetEvent(false);
            // Subscribed before the leave is sent, so the close event cannot be missed.
            bobsChat.OnChatClosed += (time, utc) => closed.Set();

            // Leaving is the same chat command carrying the chat's ID and the leaver in
            // leftRecipients.
            carol.Call(new ZaldaroCommand { chat = new ZaldaroChat { chatID = created.chatID, leftRecipients = { "carol" } } });

            Assert.True(closed.WaitOne(20000), "bob's chat did not close when carol left it");
            // The RPC user also gets a push of its own leave.
            carol.WaitPush(ChatPush(created.chatID, c => c.leftRecipients.Contains("carol")));
        }

        [Fact]
        public void ChatPushesAChatAnotherUserOpensWithItsAttendantsThenWhoLeftAndTheClosing()
        {
            RpcClient carol = Carol();
            ZaldaroSurveyService bob = Sdk("bob", "bob1");

            Chat chat = bob.CreateChat(new[] { "carol" });
            // The first push for the chat names who opened it; the RPC user is not among the new
            // recipients.
            ZaldaroChat opened = carol.WaitPush(ChatPush(chat.ID, c => c.newRecipients.Count > 0)).chat;
            Assert.Equal(new[] { "bob" }, opened.newRecipients);
            Assert.Empty(opened.leftRecipients);
            ulong chatID = chat.ID;

            chat.Leave();

            // The other user's leave arrives as a push naming only that user; a second push then
            // names the RPC user, closing the chat on its side.
            carol.WaitPush(ChatPush(chatID, c => c.leftRecipients.SequenceEqual(new[] { "bob" })));
            carol.WaitPush(ChatPush(chatID, c => c.leftRecipients.Contains("carol")));
            // the server opens a chat with a message that has no text: it is not pushed as a message
            Assert.Empty(carol.Pushed(p => p.message != null && p.message.chatID == (uint)chatID));
        }

        [Fact]
        public void MessageIsSaidInPartsOf4096AndMessagesFromOthersArePushed()
        {
            RpcClient carol = Carol();
            ZaldaroSurveyService bob = Sdk("bob", "bob1");
            Chat chat = bob.CreateChat(new[] { "carol" });
            BlockingCollection<InChatMessage> bobHeard = new BlockingCollection<InChatMessage>();
            chat.OnMessage += message => bobHeard.Add(message);
            uint chatID = (uint)chat.ID;

            string hello = "hello " + _Unique;
            ulong helloID = chat.Say(hello).MessageID;
            // Takes the first message push for this chat; because the empty opening message is not
            // pushed, this is the hello.
            ZaldaroMessage pushed = carol.WaitPush(p => p.message != null && p.message.chatID == chatID).message;

            // Text, sender and SDK message ID all arrive unchanged.
            Assert.Equal(new object[] { hello, "bob", helloID }, new object[] { pushed.message, pushed.from, pushed.messageID });
            // datetime is in Unix seconds and is checked within a minute of the test's clock.
            Assert.InRange(pushed.datetime, UnixNow() - 60, UnixNow() + 60);

            // 500 copies of ten digits joined by single spaces: 5000 + 499 = 5499 characters, more
            // than one 4096-character part.
            string longText = string.Join(" ", Enumerable.Repeat("0123456789", 500));
            ZaldaroMessage said = carol.Call(new ZaldaroCommand { message = new ZaldaroMessage { chatID = chatID, message = longText } }).message;

            Assert.Null(said.error);
            // Exactly two parts are taken, and ordering them by message ID puts the first part
            // first.
            InChatMessage[] parts = new[] { Take(bobHeard), Take(bobHeard) }.OrderBy(m => m.MessageID).ToArray();
            // The parts rejoin to the exact text, so no character is lost or added at the split.
            Assert.Equal(longText, parts[0].Message.MessageBody + parts[1].Message.MessageBody);
            Assert.InRange(parts[0].Message.MessageBody.Length, 1, 4096);
            // The answer reports the ID of the last part.
            Assert.Equal(said.messageID, parts[1].MessageID);
            Assert.Equal("carol", parts[1].Message.Sender.Username);
            // Marks the pushed hello read, so later logins of the RPC user do not receive it as
            // unread.
            carol.Call(new ZaldaroCommand { read_messages = new ZaldaroReadMessages { ids = { helloID } } });
        }

        static long UnixNow()
        {
            // Unix time in whole seconds, the unit of the pushed datetime.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        [Fact]
        public void ReadMessagesMarksPushedMessagesReadOnTheServer()
        {
            RpcClient carol = Carol();
            ZaldaroSurveyService bob = Sdk("bob", "bob1");
            ulong messageID = bob.CreateChat(new[] { "carol" }).Say("read me " + _Unique).MessageID;
            carol.WaitPush(p => p.message != null && p.message.messageID == messageID);
            // A second SDK session of the same user reads the server's unread history without
            // going through the RPC.
            ZaldaroSurveyService carolsOtherSession = Sdk("carol", "carol1");
            Func<bool> unread = () => carolsOtherSession.GetUnreadChatMessageHistory().Values
                .SelectMany(events => events.OfType<ChatHistoryEventMessage>()).Any(e => e.Message.MessageID == messageID);
            // Checked before marking, so the test shows a change rather than a message that was
            // never unread.
            Assert.True(unread());

            carol.Call(new ZaldaroCommand { read_messages = new ZaldaroReadMessages { ids = { messageID } } });

            DateTime end = DateTime.UtcNow.AddSeconds(20);
            // The server may apply the mark after answering, so the history is polled every 100 ms
            // for up to 20 s.
            while (unread() && DateTime.UtcNow < end)
                Thread.Sleep(100);
            Assert.False(unread(), "the message is still unread on the server");
        }

        [Fact]
        public void InboxAnswersTheInboxTreeThenPushesTheMessagesThatArrivedWhileAway()
        {
            ZaldaroSurveyService bob = Sdk("bob", "bob1");
            // A new project gives this run its own inbox, which is then found by ID among the
            // inboxes of earlier runs.
            Project project = bob.CreateProject("RpcInbox " + _Unique);
            bob.ConnectToProject(project.ProjectID);
            string text = "while away " + _Unique;
            // Sent before the RPC user logs in, so it is a message that arrived while that user
            // was away.
            ulong messageID = bob.CreateChat(new[] { "carol" }).Say(text).MessageID;
            RpcClient carol = Carol();

            ZaldaroInbox company = carol.Call(new ZaldaroCommand { inbox = new ZaldaroInbox() }).inbox;

            // The company inbox is the root: ID ulong.MaxValue, the company's name, type Company.
            Assert.Equal(new object[] { ulong.MaxValue, "Acme", "Company" }, new object[] { company.id, company.name, company.inbox_type });
            ZaldaroInbox projectInbox = company.subInboxes.Single(i => i.id == project.ProjectInbox.ID);
            Assert.Equal(new[] { project.Name, "Project" }, new[] { projectInbox.name, projectInbox.inbox_type });
            // The project's only member inbox belongs to the project's creator: a User inbox with
            // no children.
            ZaldaroInbox member = Assert.Single(projectInbox.subInboxes);
            Assert.Equal(new object[] { "bob", "User", 0 }, new object[] { member.name, member.inbox_type, member.subInboxes.Count });

            // The message sent while away arrives as a push after the inbox answer.
            ZaldaroMessage pushed = carol.WaitPush(p => p.message != null && p.message.messageID == messageID).message;
            Assert.Equal(new[] { text, "bob" }, new[] { pushed.message, pushed.from });
            // Its chat is pushed too, with the sender among the new recipients.
            Assert.Contains("bob", carol.WaitPush(ChatPush(pushed.chatID, c => c.newRecipients.Count > 0)).chat.newRecipients);
            // read what was pushed (earlier runs' messages too), so that later logins do not get it again
            ZaldaroReadMessages read = new ZaldaroReadMessages();
            // The current message ID is added explicitly because WaitPush removed its push, so
            // Pushed no longer returns it.
            read.ids.AddRange(carol.Pushed(p => p.message != null).Select(p => p.message.messageID).Concat(new[] { messageID }));
            carol.Call(new ZaldaroCommand { read_messages = read });
        }

        [Fact]
        public void InboxFilesListsTheFilesOfAnInbox()
        {
            ZaldaroSurveyService bob = Sdk("bob", "bob1");
            Project project = bob.CreateProject("RpcFiles " + _Unique);
            // A unique file name, so the listed file is this run's.
            string path = Path.Combine(Path.GetTempPath(), "rpc-files-" + _Unique + ".txt");
            File.WriteAllText(path, "inbox files");
            using (ZaldaroFile file = new ZaldaroFile(path))
                bob.UploadFiles(new[] { file }, new[] { project.ProjectInbox });
            // Deleted once uploaded; the listing below comes from the server, not the disk.
            File.Delete(path);
            RpcClient carol = Carol();

            // The RPC user logs in only after the upload has returned.
            ZaldaroInboxFiles listed = carol.Call(new ZaldaroCommand { inbox_files = new ZaldaroInboxFiles { inbox_id = project.ProjectInbox.ID } }).inbox_files;

            Assert.Null(listed.error);
            Assert.Equal(project.ProjectInbox.ID, listed.inbox_id);
            zaldaro_enterprise.ZaldaroFileInfo info = Assert.Single(listed.files);
            // The extension is reported without its dot.
            Assert.Equal(new[] { Path.GetFileName(path), "txt" }, new[] { info.name, info.ext });
            Assert.NotEqual(0UL, info.id);
        }

        [Fact]
        public void InboxFilesOfAnUnknownInboxListsTheCompanyInbox()
        {
            RpcClient carol = Carol();

            // An ID next to the company inbox's ulong.MaxValue that matches no project inbox of
            // these tests.
            ZaldaroInboxFiles listed = carol.Call(new ZaldaroCommand { inbox_files = new ZaldaroInboxFiles { inbox_id = ulong.MaxValue - 1 } }).inbox_files;

            Assert.Null(listed.error);
            // An unknown inbox falls back to the company inbox, ID ulong.MaxValue, without an
            // error.
            Assert.Equal(ulong.MaxValue, listed.inbox_id);
        }

        public void Dispose()
        {
            // Closes what was opened last first; SDK sessions are logged out before being
            // disposed.
            foreach (IDisposable open in Enumerable.Reverse(_Open))
            {
                // Each teardown is caught on its own, so one failure does not leave the rest open.
                try
                {
                    ZaldaroSurveyService service = open as ZaldaroSurveyService;
                    if (service != null)
                        service.Logout();
                    open.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
