/*
 * Runs the tray program's jobs against the shared backend replacement, with conf.ini in the
 * temporary config home. Each test writes conf.ini through WriteConf, which also clears the cached
 * ApplicationConfig so the next access or new tray reloads that file; this must happen before the
 * tray is built. Private fields and methods of the tray and of RestApi are reached by reflection,
 * and Saved re-reads conf.ini to see what the tray wrote to disk. The tray built by NewTray is
 * kept in a field and disposed after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MiverelBackend;
using Newtonsoft.Json;
using ObneTro.Miverel.WinService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One backend server per test class, on a free port, started in the constructor and disposed
    /// after the class's tests.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        public readonly BackendServer Server = new BackendServer(TestEnvironment.FreePort());
        public BackendFixture() { Server.Start(); }
        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// The tray program's jobs against the backend replacement, conf.ini in the temporary XDG_CONFIG_HOME.
    /// No "MIVEREL KAWSAY.exe" lies beside the tests, so every open skips the app start.
    /// </summary>
    public class TrayTests : IClassFixture<BackendFixture>, IDisposable
    {
        /// <summary>
        /// Binding flags wide enough to reach private instance and static members through
        /// reflection.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// The cluster list the backend replacement returns for group 7-NBTK11OK, in the order the
        /// tray rotates through.
        /// </summary>
        static readonly string[] Nord = { "miverelGlobal", "buergerforumNord", "hafenHamburg" };
        /// <summary>
        /// A port found free and then left unbound, used where the backend must be unreachable.
        /// </summary>
        readonly string url, deadUrl = $"http://127.0.0.1:{TestEnvironment.FreePort()}/skBackend/api/v1";
        MiverelSysTray tray;

        public TrayTests(BackendFixture backend) { url = backend.Server.BaseUrl; }

        public void Dispose() => tray?.Dispose();

        static string ConfPath(string home) => Path.Combine(home, "obnetro GmbH/MIVEREL KAWSAY/conf.ini");
        static string Conf => ConfPath(TestEnvironment.ConfigHome);
        /// <summary>
        /// Reads conf.ini afresh on each use, so it shows the file, not the cached instance.
        /// </summary>
        static ApplicationConfig Saved => JsonConvert.DeserializeObject<ApplicationConfig>(File.ReadAllText(Conf));

        /// <summary>Writes conf.ini in the given config home and forgets the loaded instance.</summary>
        static void WriteConf(string group, string backendUrl, string[] clusters, string home = null)
        {
            string path = ConfPath(home ?? TestEnvironment.ConfigHome);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Only three keys are written; other settings are left to whatever ApplicationConfig
            // fills in when loading.
            File.WriteAllText(path, JsonConvert.SerializeObject(new { BackendUrl = backendUrl, Group = group, Cluster = clusters }));
            // Without clearing the cached instance, the next ApplicationConfig.Instance would
            // return the config of an earlier test.
            typeof(ApplicationConfig).GetField("_instance", Any).SetValue(null, null);
        }

        MiverelSysTray NewTray(string group, string backendUrl, params string[] clusters)
        {
            WriteConf(group, backendUrl, clusters);
            return tray = new MiverelSysTray();
        }

        T Field<T>(string name) => (T)typeof(MiverelSysTray).GetField(name, Any).GetValue(tray);
        /// <summary>
        /// Single fails the test if the menu has no item or several items with this text.
        /// </summary>
        MenuItem Item(string text) => Field<NotifyIcon>("_trayIcon").ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text);
        /// <summary>
        /// Pass null as target for static methods such as RestApi.GetKey.
        /// </summary>
        static object Call(Type type, object target, string method, params object[] args) => type.GetMethod(method, Any).Invoke(target, args);

        [Fact]
        public void Start_FixesGroupSavesClustersShowsIconAndSkipsMissingApp()
        {
            // A bare group code gets its number prefix, and the stale cluster "alt" is replaced by
            // the backend's list.
            NewTray("NBTK11OK", url, "alt");

            Assert.Equal("7-NBTK11OK", Saved.Group);
            Assert.Equal(Nord, Saved.Cluster);
            var icon = Field<NotifyIcon>("_trayIcon");
            Assert.Equal("MIVEREL KAWSAY", icon.Text);
            Assert.True(icon.Visible);
            Assert.Equal(new[] { "Abstimmen", "Beenden" }, icon.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
            // The first open picked the first cluster, but no app lies beside the tray: nothing is started.
            Assert.Equal(Nord[0], ApplicationConfig.Instance.LastCluster);
            Assert.Null(Util.GetMiverelAppPath());
            Assert.Null(Field<Process>("_miverelProcess"));
        }

        [Fact]
        public void Start_WithoutConf_CreatesIt()
        {
            // Writing and then deleting conf.ini clears the cached instance and leaves no file, so
            // Instance must create one.
            WriteConf(null, null, null);
            File.Delete(Conf);

            Assert.NotNull(ApplicationConfig.Instance);
            // A created conf.ini holds a timeout of 5400 and an empty cluster list.
            Assert.Equal(5400, Saved.Timeout);
            Assert.Empty(Saved.Cluster);
        }

        [Fact]
        public void SecondStart_ExitsAtOnce()
        {
            string home = Path.Combine(TestEnvironment.ConfigHome, "second-start");
            WriteConf("7-NBTK11OK", deadUrl, null, home);
            // Both instances run as separate mono processes sharing their own config home.
            var start = new ProcessStartInfo("mono", $"\"{typeof(MiverelSysTray).Assembly.Location}\"") { UseShellExecute = false };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            var first = Process.Start(start);
            try
            {
                // The first instance has saved conf.ini (with its defaults) once it runs its tray.
                for (int i = 0; i < 200 && !File.ReadAllText(ConfPath(home)).Contains("Timeout"); i++) Thread.Sleep(100);
                var second = Process.Start(start);

                // The second instance must quit within ten seconds while the first keeps running.
                Assert.True(second.WaitForExit(10000));
                Assert.False(first.HasExited);
            }
            finally
            {
                // Killing in finally keeps a stray tray process from outliving a failed assertion.
                first.Kill();
                first.WaitForExit();
            }
        }

        [Fact]
        public void Abstimmen_OpensNextClusterInTurn()
        {
            NewTray("7-NBTK11OK", url);
            var config = ApplicationConfig.Instance;
            config.Lastvote = 0;

            // The tray's start already opened Nord[0]; each click moves one on, so three clicks
            // run Nord[1], Nord[2] and back to Nord[0].
            Item("Abstimmen").PerformClick();
            Assert.Equal(Nord[1], config.LastCluster);
            Assert.True(config.Lastvote >= Util.GetUnixTime() - 5);
            Item("Abstimmen").PerformClick();
            Item("Abstimmen").PerformClick();
            Assert.Equal(Nord[0], config.LastCluster);

            // A running instance that ignores the request to close does not hold the tray up.
            var ignoring = new ProcessStartInfo("sh", "-c \"trap '' TERM; echo on; while :; do sleep 1; done\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var running = Process.Start(ignoring))
            {
                // Reading that line makes sure the trap is active before closing starts.
                running.StandardOutput.ReadLine();
                // Run on a task with a 20 second limit so a hanging close fails the test instead
                // of blocking it.
                var closing = System.Threading.Tasks.Task.Run(() => Util.CloseProcess(running));
                Assert.True(closing.Wait(20000));
                Assert.True(running.HasExited);
            }
        }

        [Theory]
        [InlineData(SessionSwitchReason.SessionUnlock, 5400, true)]
        [InlineData(SessionSwitchReason.SessionLogon, 6000, true)]
        [InlineData(SessionSwitchReason.SessionUnlock, 100, false)]
        [InlineData(SessionSwitchReason.SessionLock, 6000, false)]
        public void SessionSwitch_OpensOnlyOnLogonOrUnlockAfterTimeout(SessionSwitchReason reason, long secondsAgo, bool opens)
        {
            NewTray("7-NBTK11OK", url);
            var config = ApplicationConfig.Instance;
            // Lastvote is set this many seconds back; 5400 and 6000 count as long enough, 100 does
            // not.
            long lastvote = config.Lastvote = Util.GetUnixTime() - secondsAgo;

            // The handler is private; a null sender is passed along with the event arguments.
            Call(typeof(MiverelSysTray), tray, "OnSessionSwitch", null, new SessionSwitchEventArgs(reason));

            // Opening moves from Nord[0], picked at start, to Nord[1] and updates Lastvote; a lock
            // or too short a gap changes neither.
            Assert.Equal(opens ? Nord[1] : Nord[0], config.LastCluster);
            Assert.Equal(opens, config.Lastvote != lastvote);
        }

        [Theory]
        [InlineData("7-NBTK11OK", false)] // backend down
        [InlineData("9-WRONGTOK", true)]  // error answer: the key opens no group
        [InlineData("ABCDEFGH", true)]    // group without a dash
        public void FailedFetch_KeepsSavedClusters(string group, bool backendUp)
        {
            // Whether the backend is down or answers with an error, the saved clusters stay and
            // the first of them is opened.
            NewTray(group, backendUp ? url : deadUrl, "x", "y");

            Assert.Equal(new[] { "x", "y" }, Saved.Cluster);
            Assert.Equal("x", ApplicationConfig.Instance.LastCluster);
        }

        [Fact]
        public void Beenden_EndsTheProgram()
        {
            // The message loop needs an STA thread of its own so Join can time it out.
            var thread = new Thread(() =>
            {
                NewTray("7-NBTK11OK", deadUrl);
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                // The timer clicks Beenden 100 ms into the loop; Application.Run returns only if
                // that ends the program.
                timer.Tick += (s, e) => { timer.Stop(); Item("Beenden").PerformClick(); };
                timer.Start();
                Application.Run(tray);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            Assert.True(thread.Join(20000));
        }

        [Theory]
        [InlineData("NBTK11OK", "7-NBTK11OK")]
        [InlineData("Z7VJVKNE", "4-Z7VJVKNE")]
        [InlineData("BLTGHPZ2", "6-BLTGHPZ2")]
        [InlineData("1TQK9OU8", "2-1TQK9OU8")]
        [InlineData("7-NBTK11OK", "7-NBTK11OK")]
        [InlineData("ABCDEFGH", "ABCDEFGH")]
        [InlineData(null, null)]
        public void GroupFix_GivesBareCodesTheirNumber(string group, string expected)
        {
            // The fix happens on load and is written back to conf.ini, so both the instance and
            // the file carry it.
            WriteConf(group, deadUrl, null);

            Assert.Equal(expected, ApplicationConfig.Instance.Group);
            Assert.Equal(expected, Saved.Group);
        }

        [Theory]
        [InlineData("a,b,c", "a", "b")]
        [InlineData("a,b,c", "c", "a")]    // wraps round
        [InlineData("a,b,c", "zzz", "a")]  // unknown last cluster: starts again
        [InlineData("a,b,c", "", "a")]
        [InlineData("", "a", "miverelGlobal")]
        public void NextCluster_RotatesOverSavedList(string clusters, string last, string expected)
        {
            // RemoveEmptyEntries turns the empty string into an empty cluster list.
            NewTray("7-NBTK11OK", deadUrl, clusters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            ApplicationConfig.Instance.LastCluster = last;

            // Traced: after "c" comes "a", an unknown or empty last cluster starts at "a", and an
            // empty saved list gives "miverelGlobal".
            Assert.Equal(expected, Call(typeof(MiverelSysTray), tray, "GetNextCluster", last));
        }

        [Fact]
        public void Key_IsSha256OfSaltTokenAndTenThousandSecondBucket()
        {
            // Checks Util.Sha256 returns lowercase hex against a known SHA-256 digest.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Util.Sha256("abc"));
            // Unix seconds divided by 10000, so the key stays the same within each bucket of 10000
            // seconds.
            long bucket = Util.GetUnixTime() / 10000;

            // Only the part after the dash goes into the key; a null group leaves the salt and
            // bucket alone.
            Assert.Equal(Util.Sha256("YOUR_KEY_SALT" + "NBTK11OK" + bucket), Call(typeof(RestApi), null, "GetKey", "7-NBTK11OK"));
            Assert.Equal(Util.Sha256("YOUR_KEY_SALT" + bucket), Call(typeof(RestApi), null, "GetKey", new object[] { null }));
            // No group: the key of the built-in group 1 (empty token) opens its clusters.
            RestApi.externalUrl = url;
            Assert.Equal(new[] { "miverelGlobal", "klimaBerlin", "stadtfestDresden" }, RestApi.GetCluster(null));
        }
    }
}
