// Example of the SDK's own public calls (ZaldaroSurveyService), run against the stand-ins
// (bash stubs/stubs.sh start): two users of the same company; the first one's device sends
// real-time data to the second one, then the project connections, the storage figures, the
// company and a relay server session.
using System;
using System.Threading;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.Access;
using Zaldaro.SurveyServicesModel;

namespace SdkExample
{
    /// <summary>
    /// Drives two logged-in service objects through one run. The device side answers real-time
    /// requests from its event handlers, while the asking side opens a session and blocks until
    /// that session reports Closed. The asker's data handler counts the lines and closes the
    /// session at the third one, which sets the wait handle that Main waits on. The run then reads
    /// back connections, storage and company through the asker, and opens and stops a relay session
    /// on the device. A ZaldaroException becomes exit code 1, and the finally block logs out and
    /// disposes both objects.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // A random suffix keeps the device ID and the project name distinct between runs; the
            // "N" format gives 32 hex digits without dashes, and only the first 8 are kept.
            string deviceID = "GNSS-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            ZaldaroSurveyService device = new ZaldaroSurveyService();
            ZaldaroSurveyService asker = new ZaldaroSurveyService();
            try
            {
                device.Login("alice", "alice1", ServiceType.eStField);
                asker.Login("bob", "bob1", ServiceType.eStOffice);
                Project project = device.CreateProject("Example " + deviceID);
                device.ConnectToProject(project.ProjectID);
                asker.ConnectToProject(project.ProjectID);

                // the device side: acknowledge the request and send a few lines
                device.AttachLocalizationDevice(new DeviceInfo("Rover", deviceID, "SN-1", "R1", "GNSS", "1.0", "A"), true);
                // Both device handlers are attached before the asker sends its request, so the
                // start request finds them in place.
                device.OnRealTimeStartRequest += delegate(SessionInfo sender)
                {
                    Console.WriteLine("Device: real-time data asked by {0}", sender.Username);
                    device.AckRealTimeDataStartRequest();
                    for (int i = 1; i <= 3; i++)
                        device.SendRTData(string.Format("$GPGGA,line {0}", i));
                };
                device.OnRealTimeStopRequest += delegate() { device.AckRealTimeDataStopRequest(); };

                // the asking side
                int lines = 0;
                // Starts unsignalled; only the status handler sets it, and only when the session
                // reports Closed.
                ManualResetEvent closed = new ManualResetEvent(false);
                RealTimeSession session = asker.RequestRTSession(deviceID);
                session.OnStatusChanged += delegate()
                {
                    Console.WriteLine("Asker: session status {0}", session.Status);
                    if (session.Status == RealTimeSession.SessionStatus.Closed)
                        closed.Set();
                };
                session.OnRealTimeData += delegate(string data)
                {
                    Console.WriteLine("Asker: data {0}", data);
                    // Interlocked keeps the count exact if the handler is invoked from several
                    // threads; only the call that brings the count to exactly 3 closes the
                    // session, so later lines do not close it again.
                    if (Interlocked.Increment(ref lines) == 3)
                        session.Close();
                };
                // Waits at most 30000 ms, that is 30 seconds; on timeout it only prints a message
                // and the run carries on.
                if (!closed.WaitOne(30000))
                    Console.WriteLine("Asker: the session did not close in time.");

                // A connection's project or device can be null, and the conditionals print "no
                // project" or "none" for those.
                foreach (ProjectConnection connection in asker.GetProjectConnections())
                    Console.WriteLine("Connection: {0} on {1} with device {2}", connection.UserSession.Username,
                        connection.ConnectedProject == null ? "no project" : connection.ConnectedProject.Name,
                        connection.ConnectedDevice == null ? "none" : connection.ConnectedDevice.DeviceID);

                ulong total, used;
                asker.GetStorageInformation(out total, out used);
                Console.WriteLine("Storage: {0} of {1} bytes used", used, total);
                Console.WriteLine("Company: {0}", asker.CompanyInformation.Name);

                // The stream reuses the device ID as its identifier, with the same coordinates,
                // 45.5 and 9.2, that are passed as the session position.
                RelayDataStream stream = new RelayDataStream { Identifier = deviceID, Mountpoint = "BASE", Format = "RTCM 3", Position = new Wgs84Position(45.5, 9.2) };
                RelayCaster caster = device.StartRelayServerSession(new Wgs84Position(45.5, 9.2), stream);
                Console.WriteLine("Relay server session: caster {0} at {1}:{2}", caster.Identifier, caster.Host, caster.Port);
                device.StopRelayServerSession();
                Console.WriteLine("Relay server session stopped.");
                return 0;
            }
            catch (ZaldaroException ex)
            {
                Console.WriteLine("Error {0}: {1}", ex.Code, ex.Message);
                return 1;
            }
            finally
            {
                // Each object is logged out before it is disposed.
                asker.Logout();
                device.Logout();
                asker.Dispose();
                device.Dispose();
            }
        }
    }
}
