using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ObneTro.Miverel.WinService
{
    internal static class Program
    {
        private static Mutex _Mutex = null;
        private static FileStream _Lock = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Only the first instance keeps running; a second launch returns here without showing
            // anything.
            bool isNew;
            // This line of code checks for a global mutex:
            _Mutex = new Mutex(true, "MyApplicationMutex", out isNew);
            // The mutex is held in a static field so it stays owned for the whole process
            // lifetime.
            if (!isNew) return;
            // Mono keeps named mutexes inside one process: a locked file in the config folder
            // stands for it across processes.
            Directory.CreateDirectory(Util.GetConfigPath());
            try
            {
                _Lock = new FileStream(Path.Combine(Util.GetConfigPath(), "service.lock"), FileMode.OpenOrCreate);
                _Lock.Lock(0, 1);
            }
            catch (IOException) { return; }

            // Any exception escaping the message loop ends the app, but the user first sees a
            // bilingual box with the message and stack trace.
            try
            {
                Application.Run(new MiverelSysTray());
            }
            catch (Exception e)
            {
                MessageBox.Show($"Miverel-Kaway-Service has an error please copy these message (ctrl + c) and send it to support@vendor.example{Environment.NewLine}Miverel-Kaway-Service wurde unerwartet beendet, bitte kopieren (strg + c) sie diese Nachricht und senden sie an support@vendor.example:{Environment.NewLine}{Environment.NewLine}{e.Message}{Environment.NewLine}{e.StackTrace}", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
