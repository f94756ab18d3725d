using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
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
        private readonly int m_Port;

        static PbxFixture()
        {
            // Mono's HttpWebRequest is asynchronous inside; on a thread where a control installed
            // a WinForms synchronization context, its continuations wait for a message loop that
            // is not running, and the request hangs until its timeout. The product itself never
            // uses the context, so the tests' threads go without it.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        public PbxFixture()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = m_Port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            m_Process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(RepoRoot, "stubs/pbx/bin/Debug/net48/PbxStandIn.exe") + "\" " + port)
            {
                UseShellExecute = false
            });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// One request to the control interface, on a connection of its own.
        /// </summary>
        public string Control(string command)
        {
            using (var client = new TcpClient("127.0.0.1", m_Port))
            using (var stream = client.GetStream())
            {
                var request = Encoding.ASCII.GetBytes("GET /control/" + command + " HTTP/1.0\r\nHost: 127.0.0.1\r\n\r\n");
                stream.Write(request, 0, request.Length);
                string response = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                if (!response.StartsWith("HTTP/1.1 200") && !response.StartsWith("HTTP/1.0 200"))
                    throw new InvalidOperationException(response);
                return response.Substring(response.IndexOf("\r\n\r\n") + 4);
            }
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
