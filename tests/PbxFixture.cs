using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the PBX stand-in (stubs/pbx) on a free loopback port for the tests that share it,
    /// and drives its control interface.
    /// </summary>
    public class PbxFixture : IDisposable
    {
        public static readonly string RepoRoot = findRoot();
        public readonly string Url;
        private readonly Process m_Process;

        public PbxFixture()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            m_Process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(RepoRoot, "stubs/pbx/bin/Debug/net48/PbxStandIn.exe") + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            m_Process.StandardOutput.ReadLine();
        }

        public string Control(string command)
        {
            using (var client = new WebClient())
                return client.DownloadString(Url + "control/" + command);
        }

        public void Dispose()
        {
            if (!m_Process.HasExited)
                m_Process.Kill();
        }

        private static string findRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Dorvilor.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    [CollectionDefinition("Registry")]
    public class RegistryCollection : ICollectionFixture<PbxFixture>
    {
    }
}
