/*
 * Drives the survey-level commands of the local RPC end to end: file upload and download,
 * projects, environment and devices, position, real-time data, NTRIP mountpoints and support logs.
 * Results are checked through answers, pushes, SDK sessions of other users, the file system, or a
 * tap on the RPC's survey proxy. The tap uses reflection to swap the private proxy inside the
 * RPC's SDK session for a RealProxy that records each call the server answered, so tests can read
 * arguments the stub server never returns. Everything opened goes on a stack torn down last-in
 * first-out, and temp paths are deleted afterwards. Passwords follow the convention of the user
 * name with 1 appended.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using Xunit;
using zaldaro_enterprise;
using zaldaro_service;
using Zaldaro.BasicServices.Access;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.Access;
using Zaldaro.SurveyServices.Proxy;
using Zaldaro.SurveyServicesModel;

namespace ZaldaroBackend.Tests
{
    /// <summary>
    /// Jobs 10-18 of JOBS.md through the RPC as a local client reaches them:
    /// RpcClient -> BaseServiceProxy -> SDK -> proxy -> stub server, with the pushes they make.
    /// </summary>
    [Collection("stubs")]
    public class RpcJobsSurveyTests : IDisposable
    {
        /// <summary>
        /// The ID the RPC uses for the company inbox, the root of the inbox tree.
        /// </summary>
        const ulong CompanyInbox = ulong.MaxValue;
        /// <summary>
        /// Where the stub server's FTP files land; the support-info test looks for uploaded dumps
        /// in its dumps folder.
        /// </summary>
        static readonly string FtpRoot = System.Environment.GetEnvironmentVariable("ZALDARO_FTP_ROOT") ?? "/tmp/zaldaro-ftp";

        /// <summary>
        /// A stack, so Dispose closes the most recently opened first.
        /// </summary>
        readonly Stack<IDisposable> _Owned = new Stack<IDisposable>();
        /// <summary>
        /// Only paths are recorded: some files are never created and some are removed by an upload,
        /// and File.Delete does not throw for a missing file.
        /// </summary>
        readonly List<string> _TempFiles = new List<string>();

        #region Helpers

        /// <summary>An RPC client logged in as the user (the RPC ends that user's older sessions).</summary>
        RpcClient Rpc(string user)
        {
            RpcClient client = new RpcClient();
            _Owned.Push(client);
            // The password is the user name followed by 1.
            Assert.Equal(ZaldaroConnectionStatus.CONNECTED, client.Login(user, user + "1").status);
            return client;
        }

        /// <summary>An SDK session of the user, beside the others.</summary>
        ZaldaroSurveyService Sdk(string user)
        {
            ZaldaroSurveyService service = new ZaldaroSurveyService();
            _Owned.Push(service);
            service.Login(user, user + "1", ServiceType.eStField);
            return service;
        }

        string TempPath()
        {
            // A fresh GUID name in the temp folder; the file itself is not created here.
            string path = Path.Combine(Path.GetTempPath(), "rpcjobs-" + Guid.NewGuid().ToString("N") + ".txt");
            _TempFiles.Add(path);
            return path;
        }

        static string Unique(string prefix) { return prefix + " " + Guid.NewGuid().ToString("N"); }

        static void WaitUntil(Func<bool> done, string what)
        {
            // Polls every 50 ms for up to 20 s, for effects that reach the server after the
            // answer.
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Not in time: " + what);
                Thread.Sleep(50);
            }
        }

        static ZaldaroCommand DeviceCommand(string deviceID, ZaldaroDeviceState state)
        {
            ZaldaroEnvironment environment = new ZaldaroEnvironment();
            // One device whose state decides the effect: Connected attaches it to the session and
            // Disconnected detaches it.
            environment.devices.Add(new ZaldaroDeviceInfo { id = deviceID, name = "Rover", SN = "SN1", type = "GNSS", state = state });
            return new ZaldaroCommand { environment = environment };
        }

        static ZaldaroCommand ApplicationCommand()
        {
            // Carries the application and machine info that the RPC turns into a SetSessionInfo
            // call, as the environment test checks.
            return new ZaldaroCommand { environment = new ZaldaroEnvironment {
                application = new ZaldaroApplicationInfo { name = "FieldApp", sn = "A1", version = "2.0" },
                machine = new ZaldaroDeviceInfo { id = "PC1", name = "Tablet", type = "T10", HW_revision = "R2" } } };
        }

        static ZaldaroCommand RelayStreamCommand(string mountpoint, double latitude, double longitude)
        {
            ZaldaroMountPoints mountpoints = new ZaldaroMountPoints();
            // A single relay stream whose mountpoint name is also its ID.
            mountpoints.dataStreams.Add(new ZaldaroRelayStream
            {
                id = mountpoint, mountpointName = mountpoint, position = new ZaldaroPosition { latitude = latitude, longitude = longitude },
                format = "RTCM 3", authentication = MountPointAuthenticationType.AuthN, carrier = 2, comprEncryp = "none", Nmea = 1, solution = 0,
            });
            return new ZaldaroCommand { mountpoints = mountpoints };
        }

        /// <summary>The device of the user's session on the observer's project ("" or null for none).</summary>
        static string DeviceOf(ZaldaroSurveyService observer, string user)
        {
            // Single requires the user to have exactly one connection on the observer's project;
            // otherwise it throws, and WaitUntil does not catch that.
            return observer.GetProjectConnections().Single(c => c.UserSession.Username == user).ConnectedDevice.DeviceID;
        }

        static ZaldaroSurveyService ServiceOf(RpcClient client)
        {
            // Reads the BaseServiceProxy's private SDK session; it changes when the RPC logs in
            // again, which the revalidation test relies on.
            return (ZaldaroSurveyService)typeof(BaseServiceProxy).GetField("m_service", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client.Proxy);
        }

        /// <summary>
        /// Sits between the RPC's SDK session and its survey proxy: forwards every call and records
        /// those the server answered, for the requests whose values the stub keeps but never hands out.
        /// </summary>
        sealed class SurveyProxyTap : RealProxy
        {
            /// <summary>
            /// The real proxy every forwarded call reaches.
            /// </summary>
            readonly ISurveyServiceProxy _Inner;
            /// <summary>
            /// Answered calls in the order they returned; Next consumes them.
            /// </summary>
            readonly BlockingCollection<IMethodCallMessage> _Calls = new BlockingCollection<IMethodCallMessage>();

            SurveyProxyTap(ISurveyServiceProxy inner) : base(typeof(ISurveyServiceProxy)) { _Inner = inner; }

            public static SurveyProxyTap On(RpcClient client)
            {
                ZaldaroSurveyService service = ServiceOf(client);
                // The SDK session's private survey proxy field; replacing its value routes every
                // later call of that session through Invoke.
                FieldInfo field = typeof(ZaldaroSurveyService).GetField("_SurveyProxy", BindingFlags.NonPublic | BindingFlags.Instance);
                // Only calls made after the tap is installed are recorded.
                SurveyProxyTap tap = new SurveyProxyTap((ISurveyServiceProxy)field.GetValue(service));
                field.SetValue(service, tap.GetTransparentProxy());
                return tap;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                try
                {
                    // The real call runs first; a call is recorded only when it returned normally.
                    object result = call.MethodBase.Invoke(_Inner, call.Args);
                    _Calls.Add(call);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    // A failing call hands back its inner exception, so the SDK sees the same
                    // exception it would without the tap, and nothing is recorded.
                    return new ReturnMessage(ex.InnerException, call);
                }
            }

            /// <summary>The arguments of the next answered call of the method.</summary>
            public object[] Next(string method)
            {
                IMethodCallMessage call;
                // Calls of other methods are taken and discarded until the named one appears; each
                // take waits up to 20 s, so every unrelated call restarts that wait.
                while (_Calls.TryTake(out call, 20000))
                    if (call.MethodName == method)
                        return call.Args;
                throw new TimeoutException("The server answered no " + method + " in time.");
            }
        }

        #endregion

        [Fact]
        public void SendFilesUploadsToTheInboxWithProgressEndingAtTotalAndRemovesTheLocalFile()
        {
            RpcClient alice = Rpc("alice");
            string path = TempPath();
            // 5000 zero bytes; only the file's name is checked in the inbox listing afterwards.
            File.WriteAllBytes(path, new byte[5000]);
            ZaldaroSendFiles send = new ZaldaroSendFiles();
            send.inboxes.Add(CompanyInbox);
            // remove_after_success asks the RPC to delete the local file after a successful
            // upload.
            send.files.Add(new FileToSend { filename = path, remove_after_success = true });

            // The answer only accepts the request; the upload then reports through
            // file_transfer_progress pushes.
            Assert.Null(alice.Call(new ZaldaroCommand { send_files = send }).send_files.error);

            // Waits for the push where value reached total, or one with an error, so a failing
            // upload also ends the wait.
            ZaldaroProgress last = alice.WaitPush(p => p.file_transfer_progress != null
                && (p.file_transfer_progress.value == p.file_transfer_progress.total || p.file_transfer_progress.error != null)).file_transfer_progress;
            Assert.Null(last.error);
            Assert.Equal(Path.GetFileName(path), last.file);
            // The removal follows the last progress push, hence the polling.
            WaitUntil(() => !File.Exists(path), "the local file removed after the upload");
            ZaldaroInboxFiles listed = alice.Call(new ZaldaroCommand { inbox_files = new ZaldaroInboxFiles { inbox_id = CompanyInbox } }).inbox_files;
            Assert.Contains(listed.files, f => f.name == Path.GetFileName(path));

            // an upload that fails (a newer login of alice ended the RPC's session) keeps the file
            string kept = TempPath();
            File.WriteAllBytes(kept, new byte[10]);
            // The same request is reused with a new file and remove_after_success still set, so a
            // kept file shows that a failed upload skips the removal.
            send.files[0].filename = kept;
            ZaldaroSurveyService newer = new ZaldaroSurveyService();
            _Owned.Push(newer);
            newer.Login("alice", "alice1", ServiceType.eStField, true);
            alice.Call(new ZaldaroCommand { send_files = send });
            // The request is still answered; the failure shows only as an error in a progress
            // push.
            Assert.NotNull(alice.WaitPush(p => p.file_transfer_progress != null && p.file_transfer_progress.error != null).file_transfer_progress.error);
            Thread.Sleep(500); // the clean-up follows the error push
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void RecvFileDownloadsByIdWithProgressEndingWithThePath()
        {
            RpcClient alice = Rpc("alice");
            ZaldaroSurveyService bob = Sdk("bob");
            // The ASCII text "0;1;...;399;", so the downloaded bytes can be compared exactly.
            byte[] content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 400).Select(i => i + ";")));
            string source = TempPath();
            File.WriteAllBytes(source, content);
            using (ZaldaroFile file = new ZaldaroFile(source))
                bob.UploadFiles(new[] { file }, new[] { bob.ObjectInbox });
            // The ID is found by file name, which TempPath makes unique.
            ulong id = bob.ObjectInbox.ListFiles().Single(f => f.Name == Path.GetFileName(source)).Id;
            string target = TempPath();

            Assert.Null(alice.Call(new ZaldaroCommand { recv_file = new ZaldaroRecvFile { file_id = id, path = target } }).recv_file.error);

            ZaldaroProgress last = alice.WaitPush(p => p.file_import_progress != null
                && (p.file_import_progress.value == p.file_import_progress.total || p.file_import_progress.error != null)).file_import_progress;
            Assert.Null(last.error);
            // The final progress push carries the local path written and the file's name on the
            // server.
            Assert.Equal(target, last.path);
            Assert.Equal(Path.GetFileName(source), last.file);
            Assert.Equal(content, File.ReadAllBytes(target));
        }

        [Fact]
        public void ProjectCreatesListsAndConnectsAndOtherUsersHearOfTheNewProject()
        {
            RpcClient alice = Rpc("alice");
            RpcClient bob = Rpc("bob");
            string name = Unique("RpcJobs");

            // A project command with only a name creates a project, and the answer lists just that
            // project.
            ZaldaroProject created = alice.Call(new ZaldaroCommand { project = new ZaldaroProject { name = name } }).project;

            Assert.Null(created.error);
            ZaldaroProjectInfo info = created.projects.Single();
            Assert.Equal(name, info.name);
            // The other RPC client hears of the new project through a project push.
            bob.WaitPush(p => p.project != null);
            // An empty project command lists projects; the new one appears with the same ID, name
            // and inbox ID.
            Assert.Contains(bob.Call(new ZaldaroCommand { project = new ZaldaroProject() }).project.projects,
                p => p.id == info.id && p.name == name && p.inbox_id == info.inbox_id);
            // A project command with an ID connects the session to that project and answers with
            // it.
            ZaldaroProject connected = bob.Call(new ZaldaroCommand { project = new ZaldaroProject { id = info.id } }).project;
            Assert.Null(connected.error);
            Assert.Equal(name, connected.projects.Single().name);
            ZaldaroSurveyService carol = Sdk("carol");
            // A third session joins the project and must see the RPC session among its
            // connections, which shows the connect took effect on the server.
            carol.ConnectToProject(info.id);
            Assert.Contains(carol.GetProjectConnections(), c => c.UserSession.Username == "bob");
        }

        [Fact]
        public void EnvironmentSetsTheSessionInfoAndAttachesThenDetachesTheDevice()
        {
            RpcClient alice = Rpc("alice");
            ZaldaroSurveyService bob = Sdk("bob");
            Project project = bob.CreateProject(Unique("RpcJobs env"));
            bob.ConnectToProject(project.ProjectID);
            // Connecting to the project first lets the SDK user watch the device through its
            // project connections.
            Assert.Null(alice.Call(new ZaldaroCommand { project = new ZaldaroProject { id = project.ProjectID } }).project.error);
            // Installed after the connect, so the first recorded SetSessionInfo comes from the
            // application command.
            SurveyProxyTap tap = SurveyProxyTap.On(alice);
            string deviceID = Guid.NewGuid().ToString("N");

            Assert.Null(alice.Call(ApplicationCommand()).environment.error);
            object[] info = tap.Next("SetSessionInfo");
            // Index 2 holds the computer info and index 3 the application info.
            Assert.Equal("PC1", ((ComputerInfo)info[2]).MachineID);
            Assert.Equal("FieldApp", ((ApplicationInfo)info[3]).Name);
            // Software is built from serial and version: "A1" and "2.0" give "A1 ver.2.0".
            Assert.Equal("A1 ver.2.0", ((ApplicationInfo)info[3]).Software);

            Assert.Null(alice.Call(DeviceCommand(deviceID, ZaldaroDeviceState.Connected)).environment.error);
            // The attach reaches the server after the answer, so the observer's view is polled.
            WaitUntil(() => DeviceOf(bob, "alice") == deviceID, "the device attached");
            Assert.Null(alice.Call(DeviceCommand(deviceID, ZaldaroDeviceState.Disconnected)).environment.error);
            // A detached device shows as an empty or null device ID.
            WaitUntil(() => string.IsNullOrEmpty(DeviceOf(bob, "alice")), "the device detached");
        }

        [Fact]
        public void PositionReportsLatitudeLongitudeAndTheTimeOfDay()
        {
            RpcClient alice = Rpc("alice");
            // Installed before the position command, so its SetDeviceCurrentPos call is recorded.
            SurveyProxyTap tap = SurveyProxyTap.On(alice);

            // timeUTC is in seconds of the day: 3723 is 1 h 2 min 3 s.
            ZaldaroPosition answer = alice.Call(new ZaldaroCommand { position = new ZaldaroPosition { latitude = 45.5, longitude = 9.25, timeUTC = 3723 } }).position;

            Assert.Null(answer.error);
            object[] args = tap.Next("SetDeviceCurrentPos");
            Wgs84Position position = (Wgs84Position)args[1];
            DateTime time = (DateTime)args[2];
            Assert.Equal(45.5, position.Latitude);
            Assert.Equal(9.25, position.Longitude);
            // Only the time of day comes from timeUTC; the date part is not checked.
            Assert.Equal(new TimeSpan(1, 2, 3), time.TimeOfDay);
            Assert.Equal(DateTimeKind.Utc, time.Kind);
        }

        [Fact]
        public void RealTimeRequestOfAnotherSessionIsPushedAcknowledgedAndCarriesTheDataUntilStopped()
        {
            RpcClient alice = Rpc("alice");
            string deviceID = Guid.NewGuid().ToString("N");
            // The SDK user requests a real-time session on the device that the RPC attaches here.
            Assert.Null(alice.Call(DeviceCommand(deviceID, ZaldaroDeviceState.Connected)).environment.error);
            ZaldaroSurveyService bob = Sdk("bob");
            RealTimeSession session = null;
            // RequestRTSession throws DeviceManagerException until the device reaches the server,
            // so it is retried until it succeeds.
            WaitUntil(() => { try { session = bob.RequestRTSession(deviceID); return true; } catch (DeviceManagerException) { return false; } },
                "the device attached");
            BlockingCollection<string> data = new BlockingCollection<string>();
            // Subscribed before any data is sent, so the line cannot be missed.
            session.OnRealTimeData += line => data.Add(line);

            // The other session's request arrives as a real_time push that is turned on and
            // carries a non-empty uid.
            ZaldaroRealTime on = alice.WaitPush(p => p.real_time != null).real_time;
            Assert.True(on.turned_on);
            Assert.False(string.IsNullOrEmpty(on.uid));
            // The asker's session turns Started without any command from the test; the RPC
            // acknowledges the push by itself.
            WaitUntil(() => session.Status == RealTimeSession.SessionStatus.Started, "the RPC acknowledged the start");
            // A real_time command with a package sends one line of data; the answer stays turned
            // on.
            Assert.True(alice.Call(new ZaldaroCommand { real_time = new ZaldaroRealTime { turned_on = true, package = "$GPGGA,1" } }).real_time.turned_on);
            string received;
            Assert.True(data.TryTake(out received, 20000), "no real-time data reached the asker");
            Assert.Equal("$GPGGA,1", received);

            // Closing on the asker's side reaches the RPC as a push that is turned off, and the
            // RPC's acknowledgement leaves the session Closed.
            session.Close();
            Assert.False(alice.WaitPush(p => p.real_time != null).real_time.turned_on);
            WaitUntil(() => session.Status == RealTimeSession.SessionStatus.Closed, "the RPC acknowledged the stop");
        }

        [Fact]
        public void MountpointsServeRelayServerAndClientSessionsWithStartedAndEndedPushes()
        {
            // The first client asks for casters and listens for pushes; the second acts as the
            // relay server.
            RpcClient bob = Rpc("bob");
            RpcClient alice = Rpc("alice");
            // Short unique names; the activated name appends an A so it differs from the
            // registered one.
            string mountpoint = "RJ" + Guid.NewGuid().ToString("N").Substring(0, 8), activated = mountpoint + "A";
            // A mountpoints command with only a request position asks for the casters near that
            // position.
            ZaldaroCommand requestCasters = new ZaldaroCommand { mountpoints = new ZaldaroMountPoints { requestPosition = new ZaldaroPosition { latitude = 45.5, longitude = 9.2 } } };

            Assert.Null(bob.Call(requestCasters).mountpoints.error);
            // The request gets an answer, followed later by a mountpoints push.
            Assert.Null(bob.WaitPush(p => p.mountpoints != null).mountpoints.error);

            // Sending a relay stream registers it, and the answer is a single caster holding that
            // mountpoint.
            ZaldaroNTRIPCaster caster = alice.Call(RelayStreamCommand(mountpoint, 45.5, 9.2)).mountpoints.casters.Single();
            Assert.Equal(mountpoint, caster.mountpoints.Single().name);
            ZaldaroMountPoints listCommand = new ZaldaroMountPoints();
            // A caster with the identifier and an empty host asks for that caster's data streams.
            listCommand.casters.Add(new ZaldaroNTRIPCaster { identifier = caster.identifier, host = "" });
            Assert.Equal(mountpoint, alice.Call(new ZaldaroCommand { mountpoints = listCommand }).mountpoints.dataStreams.Single().mountpointName);
            // Activating under another name is answered with the caster whose only mountpoint
            // carries that name.
            ZaldaroMountPoints active = alice.Call(new ZaldaroCommand { mountpoints = new ZaldaroMountPoints { activateMountPointName = activated } }).mountpoints;
            Assert.Null(active.error);
            Assert.Equal(activated, active.casters.Single().mountpoints.Single().name);

            // The listener receives a push for the caster with the activated mountpoint and the
            // position sent at registration.
            ZaldaroMountPoint started = bob.WaitPush(p => p.mountpoints != null && p.mountpoints.casters.Any(c => c.identifier == caster.identifier))
                .mountpoints.casters.Single().mountpoints.Single();
            Assert.Equal(activated, started.name);
            Assert.Equal(45.5, started.position.latitude);
            // Asking again now includes the active mountpoint among the pushed casters.
            bob.Call(requestCasters);
            Assert.Equal(activated, bob.WaitPush(p => p.mountpoints != null && p.mountpoints.casters.Any(c => c.identifier == caster.identifier))
                .mountpoints.casters.Single(c => c.identifier == caster.identifier).mountpoints.Single().name);
            // Logging the relay server out ends its mountpoint, which reaches the listener as an
            // inactive mountpoint.
            alice.Call(new ZaldaroCommand { logout = new ZaldaroLogout() });
            bob.WaitPush(p => p.mountpoints != null && p.mountpoints.inactiveMountpoints.Contains(activated));
        }

        [Fact]
        public void MountpointsInRelayOnlyModeZeroThePositions()
        {
            // This user's company works in RelayOnly mode, as the session login test checks.
            RpcClient dave = Rpc("dave");
            string mountpoint = "RO" + Guid.NewGuid().ToString("N").Substring(0, 8);

            ZaldaroNTRIPCaster caster = dave.Call(RelayStreamCommand(mountpoint, 45.5, 9.2)).mountpoints.casters.Single();
            Assert.Null(dave.Call(new ZaldaroCommand { mountpoints = new ZaldaroMountPoints { activateMountPointName = mountpoint } }).mountpoints.error);

            // In that mode the answer carries no position for the mountpoint.
            Assert.Null(caster.mountpoints.Single().position);
            // A separate SDK session reads what the server kept: 0, 0 instead of the 45.5, 9.2
            // that was sent.
            Wgs84Position kept = Sdk("dave").GetRelayDataStreams(caster.identifier).Single().Position;
            Assert.Equal(0.0, kept.Latitude);
            Assert.Equal(0.0, kept.Longitude);
        }

        [Fact]
        public void SupportInfoUploadsTheLogFileToTheServer()
        {
            RpcClient alice = Rpc("alice");
            // A unique text identifies this run's dump among the dumps of earlier runs.
            string path = TempPath(), text = Unique("support log");
            File.WriteAllText(path, text);

            Assert.Null(alice.Call(new ZaldaroCommand { support_info = new ZaldaroSupportInfo { filename = path } }).support_info.error);

            // Dump names start with the user name and eLogsDump; at least one of them must hold
            // exactly the text.
            Assert.Contains(Directory.GetFiles(Path.Combine(FtpRoot, "dumps"), "alice_eLogsDump_*"), f => File.ReadAllText(f) == text);
        }

        [Fact]
        public void SessionRevalidationLogsInAgainAndReappliesTheEnvironmentAndProject()
        {
            RpcClient alice = Rpc("alice");
            ZaldaroSurveyService bob = Sdk("bob");
            Project project = bob.CreateProject(Unique("RpcJobs revalidation"));
            bob.ConnectToProject(project.ProjectID);
            string deviceID = Guid.NewGuid().ToString("N");
            // Application, device and project are all set before the session is lost, so their
            // re-application can be checked later.
            Assert.Null(alice.Call(ApplicationCommand()).environment.error);
            Assert.Null(alice.Call(DeviceCommand(deviceID, ZaldaroDeviceState.Connected)).environment.error);
            Assert.Null(alice.Call(new ZaldaroCommand { project = new ZaldaroProject { id = project.ProjectID } }).project.error);
            WaitUntil(() => DeviceOf(bob, "alice") == deviceID, "the device attached");
            // The SDK session before the loss; it is owned here so it is still disposed after the
            // RPC replaces it.
            ZaldaroSurveyService before = ServiceOf(alice);
            _Owned.Push(before);

            // the server ends the RPC's session (a newer login of alice disconnects it) ...
            ZaldaroSurveyService newer = new ZaldaroSurveyService();
            _Owned.Push(newer);
            newer.Login("alice", "alice1", ServiceType.eStField, true);
            // The server no longer accepts the RPC's old session, so commands are answered with an
            // error.
            Assert.NotNull(alice.Call(new ZaldaroCommand { contacts = new ZaldaroContact() }).contacts.error);
            // Losing the session also removed the RPC user from the project.
            Assert.DoesNotContain(bob.GetProjectConnections(), c => c.UserSession.Username == "alice");
            // ... and the SDK's keep-alive fails twice, as its timer would run it
            MethodInfo heartbeat = typeof(ZaldaroBasicService).GetMethod("SessionHeartbeatTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            heartbeat.Invoke(before, new object[] { null });
            heartbeat.Invoke(before, new object[] { null });

            // Revalidation put a new SDK session into the BaseServiceProxy.
            Assert.NotSame(before, ServiceOf(alice));
            // The new session answers commands again.
            Assert.Null(alice.Call(new ZaldaroCommand { contacts = new ZaldaroContact() }).contacts.error);
            // Device and project were applied again, so the observer sees the same device.
            WaitUntil(() => DeviceOf(bob, "alice") == deviceID, "alice back on the project with her device");
        }

        [Fact]
        public void LocalFilesThatCannotBeReadOrWrittenGiveErrors()
        {
            RpcClient alice = Rpc("alice");
            // The path is registered but never created.
            string missing = TempPath();
            ZaldaroSendFiles send = new ZaldaroSendFiles();
            send.inboxes.Add(CompanyInbox);
            send.files.Add(new FileToSend { filename = missing });

            // Each command reports its failure in its own answer, and none of them throws.
            ZaldaroErrorDescribtion sendError = alice.Call(new ZaldaroCommand { send_files = send }).send_files.error;
            ZaldaroErrorDescribtion supportError = alice.Call(new ZaldaroCommand { support_info = new ZaldaroSupportInfo { filename = missing } }).support_info.error;
            // The target lies inside a folder that does not exist, so the download cannot be
            // written.
            ZaldaroErrorDescribtion recvError = alice.Call(new ZaldaroCommand { recv_file = new ZaldaroRecvFile { file_id = 1, path = Path.Combine(missing, "x.txt") } }).recv_file.error;

            // The send error names the missing path.
            Assert.Contains(missing, sendError.message);
            Assert.NotNull(supportError);
            Assert.NotNull(recvError);
            // The local checks fail before any transfer starts, so no progress is pushed.
            Assert.Empty(alice.Pushed(p => p.file_transfer_progress != null || p.file_import_progress != null));
        }

        [Fact]
        public void RecvFileOfAnUnknownIdPushesAnErrorProgress()
        {
            RpcClient alice = Rpc("alice");

            // The request is answered; the unknown ID shows up only in a progress push.
            alice.Call(new ZaldaroCommand { recv_file = new ZaldaroRecvFile { file_id = 999999999, path = TempPath() } });

            ZaldaroProgress progress = alice.WaitPush(p => p.file_import_progress != null).file_import_progress;
            Assert.NotNull(progress.error);
            // A failed download reports value -1.
            Assert.Equal(-1, progress.value);
        }

        [Fact]
        public void ActivatingAMountpointWithoutARelayServerSessionGivesAnError()
        {
            RpcClient alice = Rpc("alice");

            // No relay stream was sent on this session, so there is nothing to activate.
            ZaldaroMountPoints answer = alice.Call(new ZaldaroCommand { mountpoints = new ZaldaroMountPoints { activateMountPointName = "NONE" } }).mountpoints;

            Assert.NotNull(answer.error);
            // The error answer carries no casters.
            Assert.Empty(answer.casters);
        }

        public void Dispose()
        {
            // Pops until empty, so the newest item is disposed first; each failure is swallowed so
            // the rest still close.
            while (_Owned.Count > 0)
            {
                try { _Owned.Pop().Dispose(); }
                catch (Exception) { }
            }
            foreach (string path in _TempFiles)
                File.Delete(path);
        }
    }
}
