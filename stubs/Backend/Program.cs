// Replacement for the MIVEREL backend server (stubs/): console start of the HTTP server and the SMTP receiver.
using System;
using System.IO;
using System.Threading;

namespace MiverelBackend
{
    public static class Program
    {
        /// <summary>
        /// Usage: MiverelBackend.exe [port=8080] [seed.json|-] [smtpPort]. Runs until Ctrl+C, kill or a "quit" line on
        /// stdin (end of stdin does not stop it, so it can run in the background). Received mails go to ./mails.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string seedPath = args.Length > 1 && args[1] != "-" ? args[1] : null;
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit") done.Set();
                }
            }) { IsBackground = true }.Start();

            using (var server = new BackendServer(port, seedPath))
            {
                server.Start();
                Console.WriteLine(server.BaseUrl);
                SmtpReceiver smtp = null;
                if (args.Length > 2)
                {
                    smtp = new SmtpReceiver(int.Parse(args[2]), Path.GetFullPath("mails"));
                    smtp.Start();
                    Console.WriteLine($"SMTP: 127.0.0.1:{args[2]}, mails saved in {Path.GetFullPath("mails")}");
                }
                done.WaitOne();
                smtp?.Stop();
            }
        }
    }
}
