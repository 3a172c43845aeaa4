// Replacement for the mail server of the error reports (stubs/): a small SMTP receiver on 127.0.0.1 that keeps
// every message it gets (no STARTTLS, any AUTH LOGIN/PLAIN accepted).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MiverelBackend
{
    public class SmtpReceiver : IDisposable
    {
        readonly TcpListener listener;
        readonly string folder;
        readonly List<string> messages = new List<string>();

        /// <summary>
        /// With a folder, each message is also saved there as mail-N.eml.
        /// </summary>
        public SmtpReceiver(int port, string folder = null)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.folder = folder;
        }

        /// <summary>
        /// The raw text of each message received (headers and body, dots unstuffed), in order.
        /// </summary>
        public IReadOnlyList<string> Messages
        {
            get { lock (messages) return messages.ToArray(); }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() => Talk(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Stop();

        public void Dispose() => Stop();

        void Talk(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                try
                {
                    writer.WriteLine("220 127.0.0.1 MIVEREL SMTP replacement ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string command = line.Split(' ')[0].ToUpperInvariant();
                        switch (command)
                        {
                            case "EHLO":
                                writer.WriteLine("250-127.0.0.1");
                                writer.WriteLine("250 AUTH LOGIN PLAIN");
                                break;
                            // Any mechanism, not only LOGIN and PLAIN, ends in 235 here; a
                            // standard SMTP server answers an unsupported mechanism with 504.
                            case "AUTH":
                                string[] parts = line.Split(' ');
                                if (parts.Length > 1 && parts[1].ToUpperInvariant() == "LOGIN")
                                {
                                    if (parts.Length < 3)
                                    {
                                        writer.WriteLine("334 VXNlcm5hbWU6");
                                        reader.ReadLine();
                                    }
                                    writer.WriteLine("334 UGFzc3dvcmQ6");
                                    reader.ReadLine();
                                }
                                else if (parts.Length < 3)
                                {
                                    writer.WriteLine("334 ");
                                    reader.ReadLine();
                                }
                                writer.WriteLine("235 2.7.0 Authentication successful");
                                break;
                            case "DATA":
                                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                var text = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    text.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                                }
                                Store(text.ToString());
                                writer.WriteLine("250 2.0.0 Ok: queued");
                                break;
                            case "QUIT":
                                writer.WriteLine("221 2.0.0 Bye");
                                return;
                            case "HELO":
                            // MAIL, RCPT and DATA are taken in any order and addresses go
                            // unchecked; SMTP answers DATA without prior MAIL and RCPT with 503.
                            case "MAIL":
                            case "RCPT":
                            case "RSET":
                            case "NOOP":
                                writer.WriteLine("250 2.0.0 Ok");
                                break;
                            default:
                                writer.WriteLine("502 5.5.2 Command not recognized");
                                break;
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        void Store(string message)
        {
            lock (messages)
            {
                messages.Add(message);
                if (folder != null)
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, $"mail-{messages.Count}.eml"), message);
                }
            }
            Console.WriteLine($"SMTP: message {messages.Count} received ({message.Length} characters).");
        }
    }
}
