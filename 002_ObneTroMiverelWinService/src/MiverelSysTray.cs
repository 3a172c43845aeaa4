/*
 * Runs as a hidden window whose tray icon starts the voting application with a cluster code,
 * rotating through a list of clusters fetched from the backend. On construction it points the REST
 * client at the configured backend, refreshes the cluster list, builds the menu, subscribes to
 * session logon and unlock, and opens the application once. Each opening records the time and the
 * next cluster in the shared configuration and closes running instances. It then starts a new
 * instance with "-code <cluster>" and refreshes the list again. Logon or unlock reopen it only
 * after the configured timeout has passed since the last vote.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Application = System.Windows.Forms.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using Form = System.Windows.Forms.Form;
using MenuItem = System.Windows.Forms.MenuItem;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace ObneTro.Miverel.WinService
{
    class MiverelSysTray : Form
    {
        private readonly ApplicationConfig _config = ApplicationConfig.Instance;
        private readonly NotifyIcon _trayIcon;
        private Process _miverelProcess;
        private const string applicationName = "MIVEREL KAWSAY";
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The backend URL is set before RequestCluster so that its request goes to the configured
        /// address. The final OpenMiverel call opens the application at start-up without the
        /// timeout check.
        /// </summary>
        public MiverelSysTray()
        {
            // Updates configuration
            RestApi.externalUrl = _config.BackendUrl;

            // Grab clusters from API
            RequestCluster();

            ContextMenu trayMenu = new ContextMenu();
            trayMenu.MenuItems.Add("Abstimmen", OpenMiverel);
            trayMenu.MenuItems.Add("Beenden", OnExit);

            _trayIcon = new NotifyIcon
            {
                Text = applicationName,
                Icon = Properties.Resources.miverel,
                ContextMenu = trayMenu,
                Visible = true,
            };

            SystemEvents.SessionSwitch += OnSessionSwitch;
            OpenMiverel(null, null);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Hides the form so that only the tray icon is shown.
            Visible = false;
            ShowInTaskbar = false;

            base.OnLoad(e);
        }

        private void OnExit(object sender, EventArgs e)
        {
            Application.Exit();
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Release the icon resource.
                _trayIcon.Dispose();
            }

            base.Dispose(isDisposing);
        }

        private void RequestCluster()
        {
            string[] clusters = RestApi.GetCluster(_config.Group);

            // A failed or empty response keeps the stored list, so rotation continues over the
            // last known clusters.
            if (clusters == null || clusters.Length == 0) return;

            _config.Cluster = new System.Collections.Generic.List<string>(clusters);
            // This Save also writes the Lastvote and LastCluster set by OpenMiverel, since they
            // live on the same cached object. In this class they reach the file only here, after a
            // non-empty list arrives.
            ApplicationConfig.Save();
        }

        private string GetLastVotedCluster()
        {
            if (!string.IsNullOrWhiteSpace(_config.LastCluster))
            {
                return _config.LastCluster;
            }

            return null;
        }

        /// <summary>
        /// Round-robin over the saved clusters, wrapping at the end. An unknown last cluster gives
        /// IndexOf -1, so it restarts at index 0. "miverelGlobal" is used when no list is stored.
        /// </summary>
        private string GetNextCluster(string lastCluster)
        {
            if (_config.Cluster.Count <= 0) return "miverelGlobal";

            if (string.IsNullOrWhiteSpace(lastCluster))
            {
                return _config.Cluster[0];
            }

            // Example: with Cluster [a, b, c] and LastCluster "c", IndexOf gives 2, so index
            // becomes 3 and wraps to 0, and "a" is returned.
            int index = _config.Cluster.IndexOf(_config.LastCluster) + 1;

            if (index >= _config.Cluster.Count) index = 0;

            return _config.Cluster[index];
        }

        private void OpenMiverelAutomatic()
        {
            // Example: with Lastvote 1000 and Timeout 5400, the application is reopened only once
            // the Unix time reaches 6400.
            if ((_config.Lastvote + _config.Timeout) > Util.GetUnixTime()) return;

            OpenMiverel(null, null);
        }

        private void OpenMiverel(object sender, EventArgs e)
        {
            // The time is recorded before the path check, so the timeout restarts even when the
            // application is not found.
            _config.Lastvote = Util.GetUnixTime();

            string nextCluster = GetNextCluster(GetLastVotedCluster());
            _config.LastCluster = nextCluster;

            string appPath = Util.GetMiverelAppPath();
            if (appPath == null) return;

            // Close running processes
            Process[] processes = Util.GetMiverelAppProcesses();
            // Waits for each running instance to exit after asking it to close its main window; an
            // instance that ignores the request is ended after a while.
            foreach (Process process in processes)
            {
                Util.CloseProcess(process);
                process.Dispose();
            }

            // One Process object is created on first use and reused; only its arguments change
            // between starts.
            if (_miverelProcess == null)
            {
                _miverelProcess = Util.CreateProcess(appPath);
            }

            _miverelProcess.StartInfo.Arguments = $"-code {nextCluster}";
            // Failures to start the process or bring its window forward are ignored, and
            // RequestCluster still runs afterwards.
            try
            {
                _miverelProcess.Start();
                SetForegroundWindow(_miverelProcess.MainWindowHandle);
            }catch { }

            RequestCluster();
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                // Logon and unlock both go through the timeout check; other session changes are
                // ignored.
                case SessionSwitchReason.SessionLogon:
                    OpenMiverelAutomatic();
                    break;

                case SessionSwitchReason.SessionUnlock:
                    OpenMiverelAutomatic();
                    break;
            }
        }
    }
}
