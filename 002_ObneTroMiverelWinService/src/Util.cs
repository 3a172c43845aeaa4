/*
 * Gathers helpers shared by the tray form and the REST client: Unix time, SHA-256 hex hashing, a
 * text log beside the executable, and the configuration folder. It also finds the voting
 * application and service executables and their running processes. Executables are looked for
 * first beside this program and then in a fixed install folder, and the lookup returns null when
 * neither exists. The process helpers ask a process to close before ending it by force.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace ObneTro.Miverel.WinService
{
    static class Util
    {
        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        private const string applicationName = "MIVEREL KAWSAY";
        private const string serviceName = "Miverel-Kawsay-Service";

        /// <summary>
        /// Appends one line to Log.txt in the program folder, creating the file first when needed.
        /// </summary>
        public static void Log(string messageLine)
        {
            string logPath = Path.Combine(GetApplicationPath(), "Log.txt");
            if (!File.Exists(logPath))
            {
                File.Create(logPath).Dispose();
            }

            StreamWriter file = new StreamWriter(logPath, true);
            file.WriteLine(messageLine);
            file.Close();
        }

        public static long GetUnixTime()
        {
            var epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // The cast truncates fractional seconds toward zero.
            return (long)((DateTime.UtcNow - epochStart).TotalSeconds);
        }

        public static string Sha256(string text)
        {
            StringBuilder Sb = new StringBuilder();

            using (SHA256 hash = new SHA256Managed())
            {
                // The result is 64 lowercase hex characters, two for each hash byte.
                Byte[] result = hash.ComputeHash(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));

                foreach (Byte b in result)
                    Sb.Append(b.ToString("x2"));
            }

            return Sb.ToString();
        }

        public static string GetApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetMiverelAppPath()
        {
            // A copy beside this program takes precedence over the install folder.
            if (File.Exists(Path.Combine(GetApplicationPath(), $"{applicationName}.exe"))) return Path.Combine(GetApplicationPath(),$"{applicationName}.exe");

            string programsPath = Path.Combine("C:/Program Files (x86)/obnetro GmbH/MIVEREL KAWSAY", $"{applicationName}.exe");

            if (!File.Exists(programsPath)) return null;

            return programsPath;
        }

        public static string GetMiverelServicePath()
        {
            if (File.Exists(Path.Combine(GetApplicationPath(), $"{serviceName}.exe"))) return Path.Combine(GetApplicationPath(), $"{serviceName}.exe");

            string programsPath = Path.Combine("C:/Program Files (x86)/obnetro GmbH/MIVEREL KAWSAY", $"{serviceName}.exe");

            if (!File.Exists(programsPath)) return null;

            return programsPath;
        }

        public static string GetConfigPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obnetro GmbH/MIVEREL KAWSAY");
        }

        public static string GetUnityFilesPath()
        {
            // "Low" is appended to the path string itself, so a folder ending in "Local" becomes
            // "LocalLow".
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low", "obnetro GmbH/MIVEREL KAWSAY");
        }

        public static Process[] GetMiverelAppProcesses()
        {
            // GetProcessesByName matches the process name without the ".exe" extension; an empty
            // array means none is running.
            return Process.GetProcessesByName(applicationName);
        }

        public static Process[] GetMiverelServiceProcesses()
        {
            return Process.GetProcessesByName(serviceName);
        }

        public static void CloseProcess(Process process)
        {
            if (process == null) return;

            // An instance without a window, or one that ignores the request, is ended after 5 s.
            process.CloseMainWindow();
            if (!process.WaitForExit(5000)) KillProcess(process);
        }

        public static void KillProcess(Process process)
        {
            if (process == null) return;

            process.Kill();
            // Waits without a time limit for the killed process to exit.
            process.WaitForExit();
        }

        public static Process CreateProcess(string fileName)
        {
            // Returns a Process that has not been started; with a null name no object is created,
            // so callers must check for null.
            if (fileName == null) return null;

            return new Process
            {
                StartInfo = {FileName = fileName},
            };
        }

        public static void StartMiverelService()
        {
            // Without a path no Process is created, so nothing is started.
            Process p = CreateProcess(GetMiverelServicePath());
            p?.Start();
        }
    }
}
