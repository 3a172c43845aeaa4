/*
 * Tests library components and app parts on the stubbed engine's frame loop, and separately the
 * library helpers that need no engine state. LibraryComponentTests resets PlayerLoop for each
 * test. Its Frames helper advances in steps of 0.02 s, so 50 frames make one second, and timed
 * movements, rotations and scans are checked at known points of their duration. Child adds a named
 * child object with one component, as a scene would provide it. LibraryHelperTests covers the
 * update runner, list moves, file IO, URL and command-line parsing, the state machine, the
 * observer, time and JSON helpers, and state merging. Some tests reach into private statics by
 * reflection and restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using ElbeNo.Pattern;
using Newtonsoft.Json;
using ObneTro.Lib.Service.AppUpdater;
using ObneTro.Lib.Unity.StartParameter;
using ObneTro.Lib.Unity.Transform.Movement;
using ObneTro.Lib.Unity.Transform.Rotation;
using ObneTro.Lib.Unity.UI.Tabbar;
using ObneTro.Lib.Utility;
using ObneTro.Lib.Utility.CommandLine;
using ObneTro.Lib.Utility.Extensions;
using ObneTro.Lib.Utility.FileIO;
using ObneTro.Lib.Utility.Pattern.State;
using ObneTro.Lib.Utility.Url;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using ObneTro.Miverel.Obsolete;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using AppConfig = ObneTro.Miverel.ApplicationConfig;
using TrayConfig = ObneTro.Miverel.WinService.ApplicationConfig;
using Params = System.Collections.Generic.Dictionary<string, string>;

namespace Tests
{
    /// <summary>The Lib components and app parts as scenes use them, on the frame loop.</summary>
    [Collection("App")]
    public class LibraryComponentTests
    {
        public LibraryComponentTests()
        {
            // The value is discarded; only the read of TestEnvironment.ConfigHome is needed.
            _ = TestEnvironment.ConfigHome;
            // Starts each test with a fresh frame loop.
            PlayerLoop.Reset();
        }

        static void Frames(int count)
        {
            // Each frame advances 0.02 s of game time, so 25 frames make 0.5 s.
            for (int i = 0; i < count; i++) PlayerLoop.Step(0.02f);
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            // A child named as the component expects it, so components that look up children by
            // name can find it.
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        [Theory, InlineData(0f), InlineData(0.5f)]
        public void SimpleMovement_Toogle(float duration)
        {
            var move = new GameObject("Panel").AddComponent<SimpleMovement>();
            move.duration = duration;
            move.target = new Vector2(0.5f, 0.25f);
            // The first frame runs Start.
            Frames(1);
            move.Toogle();
            Frames(1);
            move.Toogle(); // ignored while a move runs; a jump (duration 0) has already ended
            // 40 frames are 0.8 s, longer than the 0.5 s move. The normalized target (0.5, 0.25)
            // ends as position (540, 480). With duration 0, the second toggle has already jumped
            // back to (0, 0).
            Frames(40);
            var at = (Mathf.Round(move.transform.position.x), Mathf.Round(move.transform.position.y));
            Assert.Equal(duration == 0 ? (0f, 0f) : (540f, 480f), at);
            move.Toogle();
            Frames(40);
            Assert.Equal(duration == 0 ? 540 : 0, move.transform.position.x, 2);
            move.Toogle();
            Frames(5);
            // The assertions show that argument 1 ends at the target and 0 at the start, even when
            // the call interrupts a running move.
            move.StartMoving(duration == 0 ? 1 : 0); // a new target while the move runs
            Frames(40);
            Assert.Equal(duration == 0 ? 540 : 0, move.transform.position.x, 2);
        }

        [Theory, InlineData(typeof(RotateAroundX), 0), InlineData(typeof(RotateAroundY), 1), InlineData(typeof(RotateAroundZ), 2)]
        public void RotateAround_TurnsItsAxis(Type type, int axis)
        {
            var rotation = (Rotation)new GameObject("Panel").AddComponent(type);
            rotation.degree = 90;
            rotation.duration = 1;
            var t = rotation.transform;
            Func<float[]> angles = () => new[] { t.localEulerAngles.x, t.localEulerAngles.y, t.localEulerAngles.z };
            Frames(1); // Start; rotateAtStart is off
            rotation.StartRotation();
            Frames(25);
            // 25 frames are half of the 1 s rotation, so half of 90 degrees.
            Assert.Equal(45f, angles()[axis], 2);
            Frames(40);
            Assert.Equal(90f, angles()[axis], 3);
            rotation.StartRotation(0, 30); // duration 0: all at once
            Frames(1);
            // 90 plus 30 gives 120 within one frame.
            Assert.Equal(120f, angles()[axis], 3);
            Assert.Equal(120f, angles()[0] + angles()[1] + angles()[2], 3); // the other axes stay 0
            rotation.StartRotation(1, -90); // back, over 1 s as well
            Frames(25);
            // Half a second of the -90 turn goes from 120 to 75; after it ends, the angle is 30.
            Assert.Equal(75f, angles()[axis], 2);
            Frames(40);
            Assert.Equal(30f, angles()[axis], 3);
        }

        [Fact]
        public void RotateAroundXYZ_TurnsXThenYThenZ()
        {
            var rotation = new GameObject("Panel").AddComponent<RotateAroundXYZ>();
            rotation.rotationX = 90;
            rotation.rotationY = 45;
            rotation.rotationZ = 30;
            Func<Vector3> angles = () =>
            {
                var e = rotation.transform.localEulerAngles;
                return new Vector3(Mathf.Round(e.x * 10) / 10, Mathf.Round(e.y * 10) / 10, Mathf.Round(e.z * 10) / 10);
            };
            Frames(1);
            rotation.StartRotation(); // each axis takes rotationSpeed = 1 s
            Frames(25);
            // After 0.5 s only X has moved, halfway to 90.
            Assert.Equal(new Vector3(45, 0, 0), angles());
            Frames(50);
            // At 1.5 s X is done, Y is moving and Z has not started.
            Assert.True(angles().y > 0 && angles().z == 0);
            Frames(100);
            // After 3.5 s all three axes, 1 s each, have finished.
            Assert.Equal(new Vector3(90, 45, 30), angles());
            rotation.StartRotation(2, new Vector3(0, 0, 10)); // 10 degrees in 2 s
            Frames(50);
            // Half of the 2 s turn adds 5 degrees to Z's 30.
            Assert.Equal(new Vector3(90, 45, 35), angles());
            Frames(100);
            Assert.Equal(new Vector3(90, 45, 40), angles());
            rotation.StartRotation(2, new Vector3(0, 0, -10)); // back, 10 degrees in 2 s
            Frames(50);
            Assert.Equal(new Vector3(90, 45, 35), angles());
        }

        [Fact]
        public void Tab_Width115Percent()
        {
            var go = new GameObject("Tab");
            var layout = go.AddComponent<LayoutElement>();
            var tab = go.AddComponent<Tab>();
            tab.text = Child<Text>(go, "Text");
            tab.text.rectTransform.sizeDelta = new Vector2(100, 30);
            Frames(1);
            // The preferred width is 1.15 times the text width: 100 gives 115 and 200 gives 230.
            Assert.Equal(115f, layout.preferredWidth, 3);
            tab.text.rectTransform.sizeDelta = new Vector2(200, 30);
            // The width follows a text resize on the next frames.
            Frames(2);
            Assert.Equal(230f, layout.preferredWidth, 3);
        }

        [Fact]
        public void SliderExtension_OnClick()
        {
            var go = new GameObject("Switch");
            var slider = go.AddComponent<Slider>();
            var extension = go.AddComponent<SliderExtension>();
            // OnClick switches between the ends: from 0 to 1 and from 1 back to 0. A middle value
            // such as 0.5 also goes to 0.
            extension.OnClick();
            Assert.Equal(1f, slider.normalizedValue);
            extension.OnClick();
            Assert.Equal(0f, slider.normalizedValue);
            slider.value = 0.5f;
            extension.OnClick();
            Assert.Equal(0f, slider.normalizedValue);
            // With canBeDisabledOnClick false, clicks only set 1, so two clicks from 0 end at 1.
            extension.canBeDisabledOnClick = false;
            extension.OnClick();
            extension.OnClick();
            Assert.Equal(1f, slider.normalizedValue);
        }

        /// <summary>
        /// The scale is 0.25 + 0.75 × value (0.5 gives 0.625). The text is the value as a
        /// percentage with two decimals, and a value of 0 hides the object.
        /// </summary>
        [Theory, InlineData(0.5f, 0.625f, "50.00%", true), InlineData(1f, 1f, "100.00%", true), InlineData(0f, 0.25f, "0.00%", false)]
        public void ResultEmoji_SetValue(float value, float scale, string text, bool shown)
        {
            var go = new GameObject("ResultEmoji");
            var emoji = go.AddComponent<ResultEmoji>();
            // Not assigned to the emoji, so it must be found as the child named "Text".
            var label = Child<Text>(go, "Text");
            emoji.marker = Child<Image>(go, "Marker");
            emoji.SetValue(value);
            Assert.Equal((new Vector3(scale, scale, scale), text, shown), (go.transform.localScale, label.text, go.activeSelf));
            // setMarker switches the marker's active state.
            emoji.setMarker(!shown);
            Assert.Equal(!shown, emoji.marker.gameObject.activeSelf);
        }

        [Fact]
        public void TagGameObj_InitAndWidth()
        {
            var go = new GameObject("Tag");
            var tag = go.AddComponent<TagGameObj>();
            tag.text = Child<Text>(go, "Text");
            tag.lyElement = go.AddComponent<LayoutElement>();
            // An empty name throws ArgumentException.
            Assert.Throws<ArgumentException>(() => tag.Init("", 3));
            tag.isActiveTag = true;
            // An active tag's text shows the count in grey and an " X "; the third argument
            // becomes the id.
            tag.Init("fun", 3, 7);
            Assert.Equal(("    fun     <color=#94A0A4>3</color>  X  ", 7), (tag.text.text, tag.id));
            tag.isActiveTag = false;
            tag.Init("Sport", 0);
            // Without an id argument, the id is the component's own hash code.
            Assert.Equal(("    Sport       ", tag.GetHashCode()), (tag.text.text, tag.id));
            tag.text.rectTransform.sizeDelta = new Vector2(80, 20);
            Frames(1);
            // After a frame the layout's preferred width equals the text width.
            Assert.Equal(80f, tag.lyElement.preferredWidth);
        }

        static void ShowQr(string text)
        {
            // Writes the text as a QR PNG and points the camera variable at that file.
            string file = Path.Combine(TestEnvironment.ConfigHome, text + ".png");
            var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 160, Height = 160 } };
            using (var bmp = writer.Write(text)) bmp.Save(file, ImageFormat.Png);
            Environment.SetEnvironmentVariable(WebCamTexture.CameraVariable, file);
        }

        [Theory, InlineData(typeof(ObneTro.Lib.Unity.Services.CodeScanner)), InlineData(typeof(ObneTro.Lib.Service.Scripts.CodeScanner))]
        public void CodeScanner_FirstCodeOnly(Type type)
        {
            var codes = new List<string>();
            // Each step is 0.1 s of frame time plus 25 ms of real time.
            Action<int> run = frames => { for (int i = 0; i < frames; i++) { PlayerLoop.Step(0.1f); Thread.Sleep(25); } };
            ShowQr("000");
            var camera = new GameObject("Camera").AddComponent<DeviceCameraController>();
            var scanner = new GameObject("Scanner").AddComponent(type);
            // Both scanner types declare the same nested StringEvent and public fields, so one
            // test body serves both through reflection.
            var finished = (UnityEvent<string>)Activator.CreateInstance(type.GetNestedType("StringEvent"));
            finished.AddListener(codes.Add);
            type.GetField("onCodeScanFinished").SetValue(scanner, finished);
            type.GetField("cameraController").SetValue(scanner, camera);
            // 30 steps are 3 s of frame time, past the 0.5 s start delay.
            run(30); // the scan starts after 0.5 s
            ShowQr("0000");
            run(25);
            // Neither "000" nor "0000" is reported.
            Assert.Empty(codes);
            ShowQr("7-AB");
            // Polls up to 200 steps until the first code arrives.
            for (int i = 0; i < 200 && codes.Count == 0; i++) run(1);
            // More steps must bring no second report, and the camera must have stopped.
            run(25);
            Environment.SetEnvironmentVariable(WebCamTexture.CameraVariable, null);
            Assert.Equal(new[] { "7-AB" }, codes);
            Assert.False(camera.GetCameraImage().isPlaying);
        }

        [Fact]
        public void StartParameter_PerPlatform()
        {
            var keys = new List<string> { "code", "group" };
            Application.platform = RuntimePlatform.Android;
            // On Android the keys come from the last deep link; before any link there is nothing.
            Assert.Null(StartParameter.Get(keys)); // no link
            Application.RaiseDeepLink("miverel://open?code=hafen&group=7-AB&x=1");
            // Only the requested keys are returned; "x" is left out.
            Assert.Equal(new Params { ["code"] = "hafen", ["group"] = "7-AB" }, StartParameter.Get(keys));
            Application.platform = RuntimePlatform.WindowsEditor;
            // The editor gives an empty dictionary, and macOS players give null.
            Assert.Empty(StartParameter.Get(keys));
            Application.platform = RuntimePlatform.OSXPlayer;
            Assert.Null(StartParameter.Get(keys));
            Application.platform = RuntimePlatform.WindowsPlayer;
            StartParameter.Get(keys);
            // On Windows players the command line is returned on the first call only.
            Assert.Null(StartParameter.Get(keys)); // the command line is handed out once
        }

        [Fact]
        public void Themes_SaveAndLoad()
        {
            string file = Path.Combine(Application.persistentDataPath, "themes.jer");
            File.Delete(file);
            // Without a file, Load gives an empty mainTheme.
            Assert.Null(new Themes().Load().mainTheme);
            string json = new ThemesJson { mainTheme = new SKEvent { cluster = new Theme { code = "hafen", name = "Hafen" }, eTag = "e1" } }.ToJson();
            File.WriteAllText(file, json); // a plain file reads as it is
            var themes = new Themes();
            themes.SaveSync();
            // SaveSync rewrites the plain file in another stored form, from which Load reads back
            // the same JSON.
            Assert.NotEqual(json, File.ReadAllText(file));
            Assert.Equal(json, themes.Load().ToJson());
            // No temporary file is left after saving.
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "themes_temp.jer")));
        }

        [Fact]
        public void ApplicationConfig_SharedWithTray()
        {
            const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
            // Private statics of the config: path is the resolved file, and instance is the cached
            // object.
            FieldInfo path = typeof(AppConfig).GetField("path", Static), instance = typeof(AppConfig).GetField("instance", Static);
            string file = Path.Combine(TestEnvironment.ConfigHome, "tray-conf.ini");
            string sent = JsonConvert.SerializeObject(new TrayConfig { Group = "7-AB", LastCluster = "hafen", Cluster = { "nord" },
                Lastvote = 1700000000, Timeout = 60, Latitude = 53.5f, Longitude = null, UserTags = { 3 } });
            File.WriteAllText(file, sent); // as the tray writes it; a copy keeps the tray tests' file
            try
            {
                // With an instance already set, reading Instance only resolves path, which must
                // equal the tray's own _path.
                instance.SetValue(null, new AppConfig()); // loaded: Instance only fixes its file, the tray's conf.ini
                path.SetValue(null, null);
                _ = AppConfig.Instance;
                Assert.Equal(typeof(TrayConfig).GetField("_path", Static).GetValue(null), path.GetValue(null));
                path.SetValue(null, file);
                instance.SetValue(null, null);
                // With a copy as path and no cached instance, Instance loads the tray's values.
                Assert.Equal(("7-AB", 53.5f), (AppConfig.Instance.Group, AppConfig.Instance.Latitude));
                // The first read wrote back each key as read, in the tray's shape.
                Assert.Equal(sent, JsonConvert.SerializeObject(JsonConvert.DeserializeObject<TrayConfig>(File.ReadAllText(file))));

                File.WriteAllText(file, ""); // as an interrupted write leaves it: the defaults, written back
                instance.SetValue(null, null);
                // An empty file gives the defaults, such as Timeout 5400, and writes them back.
                Assert.Equal(5400, AppConfig.Instance.Timeout);
                Assert.Contains("\"Timeout\":5400", File.ReadAllText(file));
                instance.SetValue(null, null);
                path.SetValue(null, null);
                Application.platform = RuntimePlatform.Android;
                AppConfig.Save(); // a phone keeps no file
                // On Android, Save resolves no path, so no file is written.
                Assert.Null(path.GetValue(null));
            }
            finally
            {
                // Restores the statics and the platform for the tests that follow.
                path.SetValue(null, null);
                instance.SetValue(null, null);
                Application.platform = RuntimePlatform.WindowsPlayer;
            }
        }
    }

    /// <summary>The Lib helpers that need no engine state.</summary>
    public class LibraryHelperTests
    {
        /// <summary>
        /// An update whose steps record its number and return the given result. Its error message
        /// names the number.
        /// </summary>
        class Update : AbstractUpdate
        {
            readonly bool ok;
            readonly List<int> ran;
            public Update(int number, bool ok, List<int> ran) : base(number) { this.ok = ok; this.ran = ran; errorMessage = "kaputt " + number; }
            public override bool UpdateSteps() { ran.Add(UpdateNumber); return ok; }
        }

        [Fact]
        public void ApplicationUpdate_Run()
        {
            var ran = new List<int>();
            // 2 is the latest installed update, so update 1 is not run.
            var updater = new ApplicationUpdate(2);
            foreach (var (number, ok) in new[] { (1, true), (3, true), (3, false), (5, true), (4, false), (7, false), (8, true) })
                updater.AddUpdate(new Update(number, ok, ran));
            bool error = false;
            var results = new List<UpdateResult>();
            updater.RunUpdates((e, r) => { error = e; results = r; });
            Assert.True(error);
            // Updates run in the order added. One whose number is not above the latest installed
            // is skipped: the second 3, and 4 after 5. The failure of 7 stops the run.
            Assert.Equal(new[] { 3, 5, 7 }, ran); // 1 and 4 were not necessary, 8 never ran
            Assert.Equal(new[] { 2, 3, 3, 2, 1 }, results.ConvertAll(r => r.status));
            Assert.EndsWith("kaputt 7", results[4].resultMsg);
            // 7 failed, so 5 stays the latest installed update.
            Assert.Equal(5, updater.LatestInstalledUpdate);
        }

        [Fact]
        public void ListExtensions_Move()
        {
            var list = new List<char>("abcd");
            // Up swaps with the previous item and Down with the next: "abcd" becomes "acbd", then
            // "cabd".
            list.Move(2, MoveDirection.Up);
            list.Move(0, MoveDirection.Down);
            Assert.Equal("cabd", new string(list.ToArray()));
            // The int overload removes the item and inserts it at the target: "cabd" with (0, 3)
            // becomes "abdc", and (3, 1) then gives "acbd".
            list.Move(0, 3);
            Assert.Equal("abdc", new string(list.ToArray()));
            list.Move(3, 1);
            Assert.Equal("acbd", new string(list.ToArray()));
        }

        [Fact]
        public void FileIO_WriteAndRead()
        {
            string dir = Path.Combine(TestEnvironment.ConfigHome, "fileio");
            Directory.CreateDirectory(dir);
            string secret = Path.Combine(dir, "state.jer"), plain = Path.Combine(dir, "plain.jer");
            // The text holds 40 zeros in its tags array.
            string text = "{\"name\":\"Bürgerforum Nord\",\"tags\":[" + string.Join(",", new int[40]) + "]}";
            Assert.True(FileIO.WriteStringToFileEncrypt(secret, text, true) && FileIO.WriteStringToFile(plain, text));
            // Writing an empty string returns false.
            Assert.False(FileIO.WriteStringToFile(plain, ""));
            Assert.DoesNotContain("Bürgerforum", File.ReadAllText(secret));
            // ReadFileToString reads back the text from both the encrypted and the plain file.
            Assert.Equal((text, text), (FileIO.ReadFileToString(secret), FileIO.ReadFileToString(plain)));
            Assert.Equal(2, Directory.GetFiles(dir).Length); // no _temp file left
        }

        [Fact]
        public void UrlUtil_GetParameter()
        {
            const string url = "miverel://open?code=hafen&group=7-AB&name=B%C3%BCrger#top";
            Assert.Equal(new Params { ["code"] = "hafen", ["group"] = "7-AB", ["name"] = "Bürger" }, UrlUtil.GetParameter(url));
            // A key list returns only the keys that are both requested and present.
            Assert.Equal(new Params { ["code"] = "hafen" }, UrlUtil.GetParameter(url, new List<string> { "code", "x" }));
            Assert.Equal("7-AB", UrlUtil.GetParameterValue(url, "group"));
        }

        [Fact]
        public void CommandLine_GetParameter()
        {
            var found = CommandLine.GetParameter(new[] { "app.exe", "-code", "hafen", "-group" }, new List<string> { "code", "group", "x" });
            // A key directly followed by its value gets that value. "-group" at the end gets null,
            // and the missing "x" is still present with null, unlike in UrlUtil.
            Assert.Equal(new Params { ["code"] = "hafen", ["group"] = null, ["x"] = null }, found);
        }

        /// <summary>
        /// A state that also serves as the machine's event sink. OnEnter starts a timeout timer
        /// when one is given, OnExit cancels it, and Handle records whether the timeout has fired.
        /// </summary>
        class TestState : State, IStateEvents
        {
            readonly long timeout;
            public bool TimedOut;
            public readonly List<(string, State, State)> Log = new List<(string, State, State)>();
            public TestState(bool final, long timeout = 0) : base(final) { this.timeout = timeout; }
            public override void OnEnter(StateMachine machine, State previous) { if (timeout > 0) InitTimeoutTimer(timeout); }
            public override void OnExit(StateMachine machine, State next) => CancelTimer();
            public override void Handle(StateMachine machine) => TimedOut = timeoutError;
            public void OnStateEnter(State state, State previous) => Log.Add(("enter", state, previous));
            public void OnStateExit(State state, State next) => Log.Add(("exit", state, next));
            public void OnStateHandle(State state) { }
        }

        [Fact]
        public void StateMachine_FinalStateAndTimeout()
        {
            TestState start = new TestState(false, 30), left = new TestState(false), final = new TestState(true), events = new TestState(false);
            var machine = new StateMachine(events, start, "Test");
            // Polls Handle every 50 ms, up to 100 times, until the start state's timeout has
            // fired.
            for (int i = 0; i < 100 && !start.TimedOut; i++) { Thread.Sleep(50); machine.Handle(); }
            Assert.True(start.TimedOut);
            // Setting null, or any state after a final one, changes nothing and logs nothing.
            machine.State = null;
            machine.State = left;
            machine.State = final;
            machine.State = events;
            Assert.Same(final, machine.State);
            Assert.Equal(new (string, State, State)[] { ("enter", start, null), ("exit", start, left), ("enter", left, start), ("exit", left, final), ("enter", final, left) }, events.Log);
        }

        class Listener : IObserverListener
        {
            public readonly List<object> Calls = new List<object>();
            public void ObserverChanged(object source) => Calls.Add(source);
        }

        [Fact]
        public void Observer_NoDoubleSubscribe()
        {
            var source = new object();
            var observer = new Observer(source);
            var listener = new Listener();
            observer.Subscribe(listener);
            // A second Subscribe of the same listener is ignored, so Notify calls it once, with
            // the observed source.
            observer.Subscribe(listener);
            observer.Notify();
            Assert.Equal(new[] { source }, listener.Calls);
            observer.Unsubscribe(listener);
            observer.Notify();
            Assert.Single(listener.Calls);
        }

        [Fact]
        public void Util_Helpers()
        {
            // When from is after to, the range wraps past midnight: for 22 to 6, 23 and 5 are
            // inside and 12 is not. From equal to to counts as the whole day.
            foreach (var (hour, from, to, inside) in new[] { (23, 22, 6, true), (5, 22, 6, true), (12, 22, 6, false), (12, 9, 20, true), (21, 9, 20, false), (3, 9, 9, true) })
                Assert.Equal(inside, Util.IsTimeOfDayBetween(DateTime.Today.AddHours(hour), TimeSpan.FromHours(from), TimeSpan.FromHours(to)));
            // Converting the current Unix time back must land within 2 s of now.
            Assert.InRange((DateTime.UtcNow - Util.FromUnixTime(Util.GetUnixTime())).TotalSeconds, 0, 2);
            Assert.Equal("7-AB", Util.GetParameterValueFromUrl("https://x/join?code=hafen&group=7-AB", "group"));
            Assert.Null(Util.GetParameterValueFromUrl("https://x/join", "group"));
            Assert.Equal(new[] { "nord", "hafen" }, Util.GetJsonArray<string>("[\"nord\",\"hafen\"]"));
            Assert.Equal(new[] { 3, 4 }, Util.GetJsonArray<int>("[3,4]"));
        }

        [Fact]
        public void UserStateAndTheme_Update()
        {
            var tags = new List<int> { 3 };
            var user = new UserState(1, 10, null, "alt", new List<int>());
            // Update takes every field from the other state.
            user.Update(new UserState(2, 20, 30, "neu", tags));
            Assert.Equal((2, 20L, (long?)30, "neu", tags), (user.id, user.created, user.valid, user.name, user.tags));
            var local = new Theme { name = "alt", eTag = "e1", lastVote = 5 };
            var fresh = new Theme { name = "neu", eTag = "e2" };
            // Update returns the fresh theme, which keeps its name but takes eTag and lastVote
            // from the local one.
            Assert.Same(fresh, local.Update(fresh));
            Assert.Equal(("neu", "e1", 5L), (fresh.name, fresh.eTag, fresh.lastVote));
        }
    }
}
