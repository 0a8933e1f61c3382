/*
 * Tests the Zaldaro survey SDK's public calls against running stub servers, using two logged-in
 * users, alice and bob. Each test instance creates a project with a unique name and connects both
 * users to it, so what alice does can be checked from bob's client. The tests cover real-time
 * device sessions, the project connection list, relay casters, storage accounting and company
 * information. Dispose logs both clients out and then disposes them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.Access;
using Zaldaro.SurveyServicesModel;

namespace ZaldaroBackend.Tests
{
    /// <summary>
    /// The SDK's own public calls (ZaldaroSurveyService), through the proxy and the stub server.
    /// </summary>
    [Collection("stubs")]
    public class SdkTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so both clients are already logged
        /// in when the constructor creates the project.
        /// </summary>
        readonly ZaldaroSurveyService _Alice = Login("alice", "alice1");
        readonly ZaldaroSurveyService _Bob = Login("bob", "bob1");
        readonly Project _Project;

        public SdkTests()
        {
            // A Guid in "N" format gives 32 hex digits with no dashes, so every test instance gets
            // its own project and no test sees another's leftovers.
            _Project = _Alice.CreateProject("Sdk " + Guid.NewGuid().ToString("N"));
            _Alice.ConnectToProject(_Project.ProjectID);
            // Both users must join the same project, because bob looks up alice's device and
            // connection through it.
            _Bob.ConnectToProject(_Project.ProjectID);
        }

        static ZaldaroSurveyService Login(string user, string password)
        {
            ZaldaroSurveyService service = new ZaldaroSurveyService();
            service.Login(user, password, ServiceType.eStField);
            return service;
        }

        /// <summary>
        /// Only the device ID is random, so every call attaches a device that no earlier test has
        /// used.
        /// </summary>
        static string AttachDevice(ZaldaroSurveyService service)
        {
            string deviceID = Guid.NewGuid().ToString("N");
            service.AttachLocalizationDevice(new DeviceInfo("Rover", deviceID, "SN", "R1", "GNSS", "1.0", "A"), true);
            return deviceID;
        }

        [Fact]
        public void RequestRTSessionDeliversTheDeviceDataAndItsStatusChanges()
        {
            string deviceID = AttachDevice(_Alice);
            // The handler for the start request blocks on this event until bob has subscribed to
            // the session. This keeps Started and the data lines from being raised before anyone
            // listens.
            ManualResetEvent attached = new ManualResetEvent(false);
            string asker = null;
            _Alice.OnRealTimeStartRequest += sender =>
            {
                asker = sender.Username;
                attached.WaitOne(20000); // the proxy may deliver Started before RequestRTSession returns
                _Alice.AckRealTimeDataStartRequest();
                _Alice.SendRTData("$GPGGA,1");
                _Alice.SendRTData("$GPGGA,2");
            };
            _Alice.OnRealTimeStopRequest += () => _Alice.AckRealTimeDataStopRequest();

            // Callbacks arrive on thread-pool threads, so results are collected in concurrent
            // queues and read only after the wait handles are set.
            var statuses = new System.Collections.Concurrent.ConcurrentQueue<RealTimeSession.SessionStatus>();
            var data = new System.Collections.Concurrent.ConcurrentQueue<string>();
            ManualResetEvent twoLines = new ManualResetEvent(false), closed = new ManualResetEvent(false);
            RealTimeSession session = _Bob.RequestRTSession(deviceID);
            session.OnStatusChanged += () => { statuses.Enqueue(session.Status); if (session.Status == RealTimeSession.SessionStatus.Closed) closed.Set(); };
            // The event is set when the second line arrives, which is the count alice sends.
            session.OnRealTimeData += line => { data.Enqueue(line); if (data.Count == 2) twoLines.Set(); };
            // This is set only after both handlers are attached, which releases alice's blocked
            // start-request handler.
            attached.Set();

            Assert.True(twoLines.WaitOne(20000), "no real-time data arrived");
            session.Close();
            Assert.True(closed.WaitOne(20000), "the session did not close");
            Assert.Equal("bob", asker);
            Assert.Equal(new[] { "$GPGGA,1", "$GPGGA,2" }, data.OrderBy(line => line)); // each packet is delivered on its own thread-pool item
            Assert.Equal(new[] { RealTimeSession.SessionStatus.Started, RealTimeSession.SessionStatus.Closed }, statuses.OrderBy(status => status).ToArray());
            session.Close(); // once more, after the Closed push: nothing left to close

            // no session has that device: the server's device error comes back typed
            Assert.Throws<DeviceManagerException>(() => _Bob.RequestRTSession("no-such-device"));
        }

        [Fact]
        public void GetProjectConnectionsListsTheSessionsOnTheProjectWithTheirDevices()
        {
            string deviceID = AttachDevice(_Alice);

            // Called from bob's client, so it only passes if another user's session and device on
            // the project are listed.
            ProjectConnection[] connections = _Bob.GetProjectConnections();

            ProjectConnection alice = connections.Single(c => c.UserSession.Username == "alice");
            Assert.Equal(deviceID, alice.ConnectedDevice.DeviceID);
            Assert.Equal(_Project.ProjectID, alice.ConnectedProject.ProjectID);
            Assert.Contains(connections, c => c.UserSession.Username == "bob");
        }

        [Fact]
        public void StartRelayServerSessionHandsOutACasterThatRelayClientsSeeUntilItStops()
        {
            Wgs84Position position = new Wgs84Position(45.5, 9.2);
            RelayDataStream stream = new RelayDataStream { Identifier = "BASE1", Mountpoint = "BASE1", Format = "RTCM 3", Position = position };

            RelayCaster caster = _Alice.StartRelayServerSession(position, stream);

            // The relay client list is taken twice, before and after the server session stops, to
            // show the caster disappears once it stops.
            Assert.Contains(_Bob.StartRelayClientSession(position), c => c.Identifier == caster.Identifier);
            _Alice.StopRelayServerSession();
            Assert.DoesNotContain(_Bob.StartRelayClientSession(position), c => c.Identifier == caster.Identifier);
            _Bob.StopRelayClientSession();
        }

        [Fact]
        public void GetStorageInformationCountsTheUploadedBytes()
        {
            // Usage is read by alice before the upload and by bob after it, so the test expects
            // both users to see one shared counter.
            ulong total, usedBefore, usedAfter;
            _Alice.GetStorageInformation(out total, out usedBefore);
            string path = Path.GetTempFileName();
            // The file holds 1234 zero bytes. For example, if usedBefore were 5000, usedAfter must
            // be 6234.
            File.WriteAllBytes(path, new byte[1234]);
            using (ZaldaroFile file = new ZaldaroFile(path))
                _Alice.UploadFiles(new[] { file }, new[] { _Project.ProjectInbox });
            // Deleted only after the using block has disposed the ZaldaroFile that wraps it.
            File.Delete(path);

            _Bob.GetStorageInformation(out total, out usedAfter);

            // This is the same total quota the company information reports in the test below.
            Assert.Equal(100000000UL, total);
            Assert.Equal(usedBefore + 1234, usedAfter);
        }

        [Fact]
        public void CompanyInformationNamesTheCompanyWithItsQuota()
        {
            CompanyInfoEx company = Assert.IsType<CompanyInfoEx>(_Bob.CompanyInformation);

            Assert.Equal("Acme", company.Name);
            Assert.Equal(100000000UL, company.StorageTotalQuota);
        }

        public void Dispose()
        {
            // Both clients are logged out before either one is disposed.
            _Alice.Logout();
            _Bob.Logout();
            _Alice.Dispose();
            _Bob.Dispose();
        }
    }
}
