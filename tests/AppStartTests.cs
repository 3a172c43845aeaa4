/*
 * Runs the whole app inside the test process as a separate process would run it. App gives each
 * start its own config and data folders with a conf.ini, resets the app's and the engine's statics
 * by reflection, starts the host, and then steps frames until a condition holds. A test begins
 * with Fresh or Install, may call Restart on the same folders any number of times to make later
 * starts, and ends in End, which its Dispose calls. The tests share environment variables,
 * statics, Console.Out and the player loop, so they belong to the one non-parallel "App"
 * collection. AppConsoleTests also captures console output from its constructor on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MiverelApplication.State;
using MiverelApplication.Utility;
using Newtonsoft.Json;
using ObneTro.Host;
using ObneTro.Lib.Utility.CommandLine;
using ObneTro.Lib.Utility.FileIO;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Application = UnityEngine.Application;
using Text = UnityEngine.UI.Text;

namespace Tests
{
    /// <summary>Tests of the app through its host. They share the engine's global state, so they run alone, one by one.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<BackendFixture> { }

    /// <summary>
    /// The app as a process runs it: its own folders (XDG_CONFIG_HOME for conf.ini and the special folder,
    /// XDG_DATA_HOME for the data path), engine and app statics as at a process start, the host's start
    /// (scene table, first scene) and the frame loop.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// NewProcess must also reach private statics, which Public alone would miss.
        /// </summary>
        const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly string[] Folders = { "XDG_CONFIG_HOME", "XDG_DATA_HOME" };
        /// <summary>
        /// This is read once, when App is first used and before any Fresh overwrites the variables,
        /// so End can restore the test process's values. The config entry comes from
        /// TestEnvironment.ConfigHome rather than from the variable.
        /// </summary>
        static readonly string[] Outside = { TestEnvironment.ConfigHome, Environment.GetEnvironmentVariable("XDG_DATA_HOME") };
        public static string Home { get; private set; }
        /// <summary>
        /// Only valid once Fresh has set Home; it lies under the config folder that Fresh exports
        /// as XDG_CONFIG_HOME.
        /// </summary>
        public static string ConfPath => Path.Combine(Home, "config/obnetro GmbH/MIVEREL KAWSAY/conf.ini");
        public static ApplicationUtility Utility => ApplicationUtility.Instance;
        /// <summary>
        /// Reads ApplicationUtility's private static applicationState, so tests can see and edit
        /// state fields that have no public accessor; if the field is missing, GetField returns
        /// null and the GetValue call throws.
        /// </summary>
        public static ApplicationState State => (ApplicationState)typeof(ApplicationUtility).GetField("applicationState", Statics).GetValue(null);
        /// <summary>
        /// Names of the loaded scenes in load order, such as "001-Loading, 002"; tests compare this
        /// whole string.
        /// </summary>
        public static string Scenes => string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
        /// <summary>
        /// Null when the object or its Text component is missing, so Until conditions can test for
        /// it before the view exists without throwing.
        /// </summary>
        public static string Text(string path) => GameObject.Find(path)?.GetComponent<Text>()?.text;

        /// <summary>conf.ini pointing at the backend replacement: group 7-NBTK11OK, user tag 10, a place in Hamburg.</summary>
        public static Dictionary<string, object> Conf(string url) => new Dictionary<string, object>
        {
            ["BackendUrl"] = url, ["NewsUrl"] = url.Replace("/skBackend/api/v1", "/data:ajax-json/ask"),
            ["Group"] = "7-NBTK11OK", ["UserTags"] = new[] { 10 }, ["Latitude"] = 53.55, ["Longitude"] = 9.99,
        };

        /// <summary>New folders with conf.ini (Conf(url) unless given), then Restart.</summary>
        public static void Fresh(string url, Dictionary<string, object> conf = null, params string[] args)
        {
            // A GUID name gives every Fresh call an empty home, so no test sees another test's
            // conf.ini, state files or images.
            Home = Path.Combine(Path.GetTempPath(), "miverel-app-" + Guid.NewGuid().ToString("N"));
            // Both folder variables are set before Restart, so the app's statics, once
            // reinitialised, resolve their paths inside Home.
            Environment.SetEnvironmentVariable(Folders[0], Path.Combine(Home, "config"));
            Environment.SetEnvironmentVariable(Folders[1], Path.Combine(Home, "data"));
            // Creates the whole chain of config folders down to the one that holds conf.ini.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfPath));
            // A conf passed by the caller replaces Conf(url) whole and is not merged with it, so
            // it must carry BackendUrl and the other keys itself.
            File.WriteAllText(ConfPath, JsonConvert.SerializeObject(conf ?? Conf(url)));
            Restart(args);
        }

        /// <summary>A new process on the same folders with the command line args: every static of the app and
        /// the engine as at a start (subscriptions of the old app dropped), then the host starts. No frame runs yet.</summary>
        public static void Restart(params string[] args)
        {
            // Statics are reset before Host.Start, so the static initialisers and the first scene
            // see the new command line and the current folders.
            NewProcess(args);
            Host.Start();
        }

        /// <summary>The app's statics as in a new process, with this command line; nothing loaded yet.</summary>
        public static void NewProcess(params string[] args)
        {
            // Drops the frame callbacks that the previous start registered, so old components no
            // longer run.
            PlayerLoop.Reset();
            // Nulls the backing fields of these two static events on Application, so handlers of
            // the previous app instance no longer fire.
            foreach (string name in new[] { "deepLinkActivated", "logMessageReceivedThreaded" })
                typeof(Application).GetField(name, Statics).SetValue(null, null);
            // Covers constructed generic base types defined in the app assembly, whose statics
            // exist per closed type and are not in GetTypes, together with every type that has no
            // open generic parameters. Distinct resets each type once.
            var app = typeof(ApplicationStart).Assembly;
            foreach (var type in app.GetTypes().Select(t => t.BaseType).Where(t => t != null && t.IsConstructedGenericType && t.Assembly == app)
                         .Concat(app.GetTypes().Where(t => !t.ContainsGenericParameters)).Distinct())
            {
                // Constants and RVA-backed fields are left as they are. Every other static is set
                // to its type's default: a zeroed struct or null.
                foreach (var field in type.GetFields(Statics).Where(f => !f.IsLiteral && (f.Attributes & FieldAttributes.HasFieldRVA) == 0))
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                // The static constructor then runs again, so field initialisers give fresh values,
                // as at a first use.
                type.TypeInitializer?.Invoke(null, null);
            }
            // Shaped like a process's argv, with the program name first, so "-code x" comes after
            // the exe name.
            typeof(CommandLine).GetField("args", Statics).SetValue(null, new[] { "MIVEREL KAWSAY.exe" }.Concat(args).ToArray());
        }

        /// <summary>Frames at the real pace until done; false when it did not come within the seconds.</summary>
        public static bool Until(Func<bool> done, double seconds = 20)
        {
            // Checks done before every frame and ticks once after each false check. It returns
            // false only when the wall-clock deadline has passed and done is still false, so slow
            // backend answers count against the 20 s.
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !done(); Host.Tick())
                if (DateTime.UtcNow > end) return false;
            return true;
        }

        /// <summary>A first start gone through the how-to (Done), then quit: the next Restart is a later start.</summary>
        public static void Install(string url, Dictionary<string, object> conf = null)
        {
            // The first start must reach 009-InitGroups with a user id and group 7 loaded before
            // the how-to can be closed.
            Fresh(url, conf);
            Assert.True(Until(() => Scenes.EndsWith("009-InitGroups") && Utility.User.UserId > 0 && Utility.Groups.GetGroup(7) != null));
            Host.Execute("click HowTo/Done");
            // Quitting saves the state (see PauseAndQuit), so the next Restart loads it as a later
            // start.
            Host.Execute("quit");
        }

        /// <summary>The engine emptied, the folders of the test process back, the app's folders removed.</summary>
        public static void End()
        {
            // Resets the loop before the folders go, so nothing still running writes into Home
            // while it is deleted.
            PlayerLoop.Reset();
            for (int i = 0; i < Folders.Length; i++) Environment.SetEnvironmentVariable(Folders[i], Outside[i]);
            // Delete errors are swallowed, so a file still held open does not fail the test's
            // Dispose.
            try { Directory.Delete(Home, true); }
            catch (Exception) { }
        }
    }

    /// <summary>An App test that reads the console (the app's log, the backend's requests), captured from its start.</summary>
    public abstract class AppConsoleTests : IDisposable
    {
        protected readonly string url;
        readonly StringWriter log = new StringWriter();
        /// <summary>
        /// Whatever Console.Out was when the test was built; Dispose puts it back.
        /// </summary>
        readonly TextWriter synced, console = Console.Out;

        protected AppConsoleTests(BackendFixture backend)
        {
            url = backend.Server.BaseUrl;
            // The synchronised wrapper serialises writes from the app and from the backend's
            // threads; Output locks the same wrapper to read.
            Console.SetOut(synced = TextWriter.Synchronized(log));
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // Clears the camera image that scan tests point the webcam at, so later tests get no
            // scan.
            Environment.SetEnvironmentVariable(WebCamTexture.CameraVariable, null);
            App.End();
        }

        /// <summary>The console output so far, read under the writers' lock.</summary>
        protected string Output { get { lock (synced) return log.ToString(); } }
    }

    [Collection("App")]
    public class AppStartTests : IDisposable
    {
        readonly string url;
        /// <summary>
        /// The backend fixture is shared by the whole collection; only its base URL is kept.
        /// </summary>
        public AppStartTests(BackendFixture backend) { url = backend.Server.BaseUrl; }
        public void Dispose() => App.End();

        /// <summary>
        /// The navigation bar title shows the active theme's name in capitals, for example "KLIMA
        /// BERLIN" where EventView/Name shows "Klima Berlin".
        /// </summary>
        static string NavigationBar => App.Text("NavigationBar/Main/TextBtn/Text");

        [Fact]
        public void FirstStart_LoadsConfGroupCreatesUserOpensHowToThenInitGroups()
        {
            App.Fresh(url);

            Assert.True(App.Until(() => App.Utility.User.UserId > 0 && App.Utility.Groups.GetGroup(7) != null));
            // On a first start, 008 opens before the group scene, and 002 never loads.
            Assert.Equal("001-Loading, 008, 009-InitGroups", App.Scenes);
            Assert.Equal("Bürgerforum Nord", App.Utility.Groups.GetGroup(7).name);
            Assert.Equal(new[] { "7-NBTK11OK" }, App.Utility.General.PersistentGroups);
            Assert.Equal(new[] { 10 }, App.State.general.persistentUserTags);
            // conf.ini holds doubles, but the app keeps the place as nullable floats, so the
            // expected value is 53.55f and 9.99f.
            Assert.Equal(Tuple.Create<float?, float?>(53.55f, 9.99f), App.Utility.General.GeoLocation);
            Assert.Equal(url, App.Utility.Backend.Url);
        }

        [Fact]
        public void LaterStart_Opens002_GlobalThemeStartViewPendingVoteLists_After5sGroupsAndNews()
        {
            App.Install(url);
            // A pending mood saved before the restart must be sent by the later start; an empty
            // list in the Until below shows that it went out.
            App.State.moods.sendPendingMoods.Add(new Mood
            {
                clusterCode = "hafenHamburg", mood = MoodValue.Good, userId = App.Utility.User.UserId,
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            });
            App.Utility.Save();
            App.Restart();

            var themes = App.Utility.Themes;
            Assert.True(App.Until(() => App.State.moods.sendPendingMoods.Count == 0 && themes.CurrentThemes().Any() && themes.NearbyThemes().Any()));
            Assert.Equal("001-Loading, 002", App.Scenes);
            Assert.Equal("MIVEREL WELTWEIT", NavigationBar);
            Assert.Equal("miverelGlobal", themes.ActiveTheme.code);
            Assert.NotNull(GameObject.Find("ThemesView")); // the start view THEMES, shown after the global theme
            Assert.Equal("hafenHamburg", themes.NearbyThemes()[0].code); // nearest to the place in conf.ini
            var group = App.Utility.Groups.GetGroup(7);

            // One frame of 5 s lets the delayed refresh of groups and news run. The group object
            // is replaced, so the != below compares references.
            Host.Frames(1, 5);
            Assert.True(App.Until(() => App.Utility.Groups.GetGroup(7) != group && themes.GetTheme("miverelGlobal").numberOfNews == 3));
        }

        [Fact]
        public void StartedAsTheTrayStartsIt_OpensTheCodesThemeOnce_WithANewGroup_OnceTheGroupHasLoaded()
        {
            // A first start whose -group is the conf.ini group, already loading: the code stays the start theme.
            App.Fresh(url, null, "-group", "7-NBTK11OK", "-code", "buergerforumNord");
            // Here -group names the conf.ini group, which is already loading, so no second group
            // load takes place.
            Assert.True(App.Until(() => App.Scenes.EndsWith("009-InitGroups") && App.Utility.Groups.GetGroup(7) != null));
            Host.Execute("click HowTo/Done");
            Assert.True(App.Until(() => App.Text("EventView/Name") == "Bürgerforum Nord"));
            Host.Execute("quit");

            // Only -code is given now: the theme opens, but StartTheme stays null, so it is not
            // kept for later starts.
            App.Restart("-code", "klimaBerlin");

            Assert.True(App.Until(() => NavigationBar == "KLIMA BERLIN"));
            Assert.Equal("Klima Berlin", App.Text("EventView/Name"));
            Assert.Null(App.Utility.Settings.StartTheme);
            Host.Execute("quit");
            App.Restart();
            // A plain restart and two short frames show the global theme again, confirming that
            // the code from the previous start was not stored.
            Host.Frames(2, 0.1f);
            Assert.Equal("MIVEREL WELTWEIT", NavigationBar);
            Host.Execute("quit");

            // Group 4 is not in conf.ini, so spieltagElbe can open only after group 4 has been
            // loaded with this command line.
            App.Restart("-group", "4-Z7VJVKNE", "-code", "spieltagElbe");
            Assert.True(App.Until(() => NavigationBar == "SPIELTAG SV ELBE"));
            Assert.Equal("Sportverein Elbe", App.Utility.Groups.GetGroup(4).name);
        }

        [Fact]
        public void PauseAndQuit_SaveStateEncryptedAndLog_NextStartLoadsIt()
        {
            App.Install(url);
            App.Restart();
            Assert.True(App.Until(() => App.Scenes == "001-Loading, 002"));
            string data = App.Utility.General.DataPath, special = App.Utility.General.DataPathToSpecialFolder;
            var files = new[] { Path.Combine(special, "ApplicationState.jer"), Path.Combine(data, "ApplicationState.jer"), Path.Combine(data, "ApplicationState.bak"), Path.Combine(data, "log.txt") };
            // The files are deleted first, so only the pause can make them exist again.
            foreach (string file in files) File.Delete(file);

            Host.Execute("pause");
            Assert.True(App.Until(() => files.All(File.Exists)));
            // The special-folder copy must not contain a theme code in plain text, as it does in
            // the JSON before encryption.
            Assert.DoesNotContain("miverelGlobal", File.ReadAllText(files[0]));
            Host.Execute("resume");
            // Set after resume, so only the save at quit can carry it into the next start.
            App.Utility.Settings.StartView = StartView.SEARCH;
            Host.Execute("quit");
            App.Restart();
            Assert.True(App.Until(() => App.Scenes == "001-Loading, 002"));
            Assert.Equal(StartView.SEARCH, App.Utility.Settings.StartView);
        }

        [Fact]
        public void TrayWithTheAppBesideIt_StartsItWithTheNextCluster_AppShowsThatTheme()
        {
            var conf = App.Conf(url);
            App.Install(url, conf);
            // LastCluster is buergerforumNord, yet the test waits for HAFENGEBURTSTAG, the title
            // of hafenHamburg, the next theme.
            conf["LastCluster"] = "buergerforumNord";
            File.WriteAllText(App.ConfPath, JsonConvert.SerializeObject(conf));
            string bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "../../../bin"));
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "Miverel-Kawsay-Service.exe")}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8,
            };
            // The child process gets this test's folder variables, so the tray and the app it
            // starts use this Home.
            foreach (string folder in new[] { "XDG_CONFIG_HOME", "XDG_DATA_HOME" }) start.EnvironmentVariables[folder] = Environment.GetEnvironmentVariable(folder);
            var lines = new BlockingCollection<string>();
            using (var tray = Process.Start(start))
            {
                // The app started by the tray shares the tray's input and output.
                tray.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
                tray.BeginOutputReadLine();
                try
                {
                    bool shown = false;
                    for (var end = DateTime.UtcNow.AddSeconds(60); !shown && DateTime.UtcNow < end;)
                    {
                        // An empty line is written each round. Output lines are then taken with up
                        // to 500 ms wait each until the title line shows up, or until 60 s have
                        // passed.
                        tray.StandardInput.WriteLine();
                        while (!shown && lines.TryTake(out string line, 500)) shown = line.EndsWith("NavigationBar/Main/TextBtn/Text: HAFENGEBURTSTAG");
                    }
                    Assert.True(shown);
                    tray.StandardInput.WriteLine("quit");
                    // App.Until serves only as a 20 s timed loop here; each check waits up to 100
                    // ms for a line that reports the saved state.
                    Assert.True(App.Until(() => lines.TryTake(out string line, 100) && line.Contains("Successful saving application state")));
                }
                finally
                {
                    // The tray is killed only if it is still running, and its input is then
                    // closed.
                    if (!tray.HasExited) tray.Kill();
                    tray.StandardInput.Close();
                }
            }
        }

        /// <summary>
        /// Each row gives the kind of file (ok, damaged or none) at the special folder, the local
        /// .jer and the .bak. Each file holds a different start view, so the expected view shows
        /// which file was loaded. On Android the special folder is skipped; "none,none,none" gives
        /// the default THEMES.
        /// </summary>
        [Theory]
        [InlineData(RuntimePlatform.WindowsPlayer, "ok,ok,ok", StartView.SEARCH)]
        [InlineData(RuntimePlatform.WindowsPlayer, "damaged,ok,ok", StartView.NEARBY)]
        [InlineData(RuntimePlatform.WindowsPlayer, "none,damaged,ok", StartView.EVENT)]
        [InlineData(RuntimePlatform.WindowsPlayer, "none,none,none", StartView.THEMES)]
        [InlineData(RuntimePlatform.Android, "ok,ok,ok", StartView.NEARBY)]
        [InlineData(RuntimePlatform.IPhonePlayer, "ok,damaged,ok", StartView.EVENT)]
        public void StateLoad_SpecialFolderThenLocalThenBackup_DamagedFallsBack(RuntimePlatform platform, string files, StartView loaded)
        {
            App.Fresh(url);
            string data = App.Utility.General.DataPath;
            var paths = new[] { Path.Combine(App.Utility.General.DataPathToSpecialFolder, "ApplicationState.jer"), Path.Combine(data, "ApplicationState.jer"), Path.Combine(data, "ApplicationState.bak") };
            var views = new[] { StartView.SEARCH, StartView.NEARBY, StartView.EVENT };
            string[] kinds = files.Split(',');
            for (int i = 0; i < 3; i++)
            {
                var state = new ApplicationState();
                state.settings.startView = views[i];
                // Written encrypted, as the app's own save writes it; "damaged" is plain text that
                // cannot be read back.
                if (kinds[i] == "ok") FileIO.WriteStringToFileEncrypt(paths[i], state.ToJson(), true);
                if (kinds[i] == "damaged") File.WriteAllText(paths[i], "damaged");
            }
            App.Restart();
            // Set after Restart and before StartView is read; the view loaded depends on which
            // platform is in force then.
            Application.platform = platform;

            Assert.Equal(loaded, App.Utility.Settings.StartView);
        }

        /// <summary>
        /// The command line always holds "-code klimaBerlin". Only Windows players read it, the
        /// mobile platforms take the code from the deep link's query, and the other platforms and
        /// an iPhone without a link leave StartTheme null.
        /// </summary>
        [Theory]
        [InlineData(RuntimePlatform.WindowsPlayer, "", "klimaBerlin")]
        [InlineData(RuntimePlatform.Android, "https://resources.mood-app.example/?code=lesenacht", "lesenacht")]
        [InlineData(RuntimePlatform.IPhonePlayer, "https://resources.mood-app.example/?code=lesenacht", "lesenacht")]
        [InlineData(RuntimePlatform.IPhonePlayer, "", null)]
        [InlineData(RuntimePlatform.WindowsEditor, "", null)]
        [InlineData(RuntimePlatform.LinuxPlayer, "", null)]
        public void StartParameters_CommandLineOnWindows_DeepLinkOnMobile_NoneElsewhere(RuntimePlatform platform, string link, string theme)
        {
            App.Fresh(url, null, "-code", "klimaBerlin");
            Application.platform = platform;
            Application.absoluteURL = link;

            // Evaluated directly, without frames, after platform and link are set.
            MiverelStartParameter.Evaluate();

            Assert.Equal(theme, App.Utility.Settings.StartTheme);
        }
    }
}
