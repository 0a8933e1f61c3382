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

        readonly bool _StartedHere;

        /// <summary>Starts the stand-ins unless they already run; only those started here are stopped.</summary>
        public StubServers()
        {
            _StartedHere = Script("status") != 0;
            if (_StartedHere && Script("start") != 0)
                throw new InvalidOperationException("stubs/stubs.sh start failed");
        }

        public void Dispose()
        {
            if (_StartedHere)
                Script("stop");
        }

        static int Script(string verb)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(RepoRoot, "stubs", "stubs.sh") + "\" " + verb)
            {
                UseShellExecute = false,
            };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder. If the solution file is never found,
            // GetDirectoryName returns null at the root and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "ZaldaroBackend.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    /// <summary>
    /// Tests in the "stubs" collection share one StubServers instance.
    /// </summary>
    [CollectionDefinition("stubs")]
    public class StubCollection : ICollectionFixture<StubServers>
    {
    }
}
