using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZaldaroBackend.Tests
{
    /// <summary>
    /// Starts the stand-ins (the FTP server and stubs/ZaldaroServer) with stubs/stubs.sh for the
    /// tests that need them, and stops them afterwards.
    /// </summary>
    public sealed class StubServers : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();

        public StubServers()
        {
            Script("start");
        }

        public void Dispose()
        {
            Script("stop");
        }

        static void Script(string verb)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(RepoRoot, "stubs", "stubs.sh") + "\" " + verb)
            {
                UseShellExecute = false,
            };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("stubs/stubs.sh " + verb + " failed with exit code " + p.ExitCode);
            }
        }

        static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ZaldaroBackend.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    [CollectionDefinition("stubs")]
    public class StubCollection : ICollectionFixture<StubServers>
    {
    }
}
