using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// Shared test setup: a temporary XDG_CONFIG_HOME (ApplicationData under Mono) and XDG_DATA_HOME (persistentDataPath)
    /// set before any conf.ini or data file code runs,
    /// and free ports for the backend replacement.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string ConfigHome = NewConfigHome();

        static string NewConfigHome()
        {
            string dir = Path.Combine(Path.GetTempPath(), "miverel-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(dir, true);
            return dir;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
