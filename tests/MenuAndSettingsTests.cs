/*
 * Drives the app through its console host and checks the side menu, view switching, the user
 * settings scene, backend switching, mailed error reports and notification handling. Each test
 * starts or installs the app through App, sends clicks and messages through Host.Execute, then
 * reads the scene list, active GameObjects, saved settings and the captured Output log. Start
 * waits until the loading scene and the main scene are open before a test acts. Some theories skip
 * the running app and call BackendUtility, Util or ApplicationController directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiverelApplication.State;
using MiverelBackend;
using Newtonsoft.Json;
using Notifications.SK;
using ObneTro.Host;
using ObneTro.Lib.Unity.Components.Multilanguage;
using ObneTro.Lib.Utility;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.Utility;
using ObneTro.Miverel.Notifications.SK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Application = UnityEngine.Application;

namespace Tests
{
    /// <summary>A script failing in its first frame: the engine logs the exception.</summary>
    public class Failing : MonoBehaviour
    {
        /// <summary>
        /// Throwing from Start puts the exception into the engine's log on the first frame the
        /// object runs, which the error report test waits for with one frame.
        /// </summary>
        void Start() => throw new InvalidOperationException("second failure");
    }

    /// <summary>Menu, views, user settings "004", backend switch, error report by mail, notifications.</summary>
    [Collection("App")]
    public class MenuAndSettingsTests : AppConsoleTests
    {
        /// <summary>
        /// Dev is what BackendUtility.Url must read after a switch to the dev backend; both
        /// constants are also fed to UpdateExternalUrl as plain addresses.
        /// </summary>
        const string Dev = "https://app1.backend.example/skBackend/api/v1", Live = "http://127.0.0.1:1/api";

        /// <summary>
        /// Hands the shared backend fixture to AppConsoleTests, from which the App, Host and Output
        /// helpers used here come.
        /// </summary>
        public MenuAndSettingsTests(BackendFixture backend) : base(backend) { }

        /// <summary>
        /// Expected texts are looked up by key, so assertions follow the loaded language instead of
        /// fixed wording.
        /// </summary>
        static string T(string key) => MultilanguageManager.Instance.GetTextForKey(key);
        /// <summary>
        /// Start polls this text to know the global theme has loaded.
        /// </summary>
        static string NavigationBar => App.Text("ApplicationController/NavigationBar/Main/TextBtn/Text");
        /// <summary>
        /// GameObject.Find returns only active objects, so a hidden or destroyed view counts as not
        /// shown.
        /// </summary>
        static bool Shown(string name) => GameObject.Find(name) != null;
        static Slider Slider(string name) => GameObject.Find("UserSettings/" + name).GetComponent<Slider>();
        static void Menu(string action) => Host.Execute("click ApplicationController/Menu/" + action);
        static void Send(string message) => Host.Execute("send ApplicationController " + message);
        /// <summary>
        /// The path is quoted because a localised button label can contain spaces.
        /// </summary>
        static void Click(string popupButton) => Host.Execute($"click \"PopUp/{T(popupButton)}\"");

        /// <summary>A later start (the how-to done) at "002" with the global theme loaded.</summary>
        void Start(Dictionary<string, object> conf = null)
        {
            // Install takes the optional conf dictionary, so the error report test can start the
            // app with its own SMTP settings.
            App.Install(url, conf);
            App.Restart();
            // Until polls until both the scene list and the navigation title match, failing the
            // test if they never do.
            Assert.True(App.Until(() => App.Scenes == "001-Loading, 002" && NavigationBar == "MIVEREL WELTWEIT"));
        }

        [Fact]
        public void Menu_EachAction_UnknownIdNothing_FailureLogged_Views_Swipes_ForceClose()
        {
            Start();
            // EVENTS and SEARCH swap the main views, so only one of EventView and ThemesView stays
            // active.
            Menu("EVENTS");
            Assert.True(Shown("EventView"));
            Menu("SEARCH");
            Assert.True(Shown("ThemesView") && !Shown("EventView"));
            Menu("SCAN");
            // SCAN and SHARE open their scenes on top of the stack; each is closed before the next
            // action so the scene list stays short.
            Assert.EndsWith(", 003-ScanQrCode", App.Scenes);
            Host.Execute("click ScanQrCode/Close");
            Menu("SHARE");
            Assert.EndsWith(", 007-ShareApp", App.Scenes);
            Host.Execute("click ShareApp/Close");
            // ABOUT and IMPRINT open their localised URLs, which show up as logged
            // Application.OpenURL lines.
            Menu("ABOUT");
            Menu("IMPRINT");
            Assert.Contains("Application.OpenURL: " + T("ML_URL_FACTS"), Output);
            Assert.Contains("Application.OpenURL: " + T("ML_URL_IMPRINT"), Output);
            Menu("HELP");
            Assert.Equal("Hilfe", App.Text("ApplicationController/HelpPopup/Text"));
            Host.Execute("click ApplicationController/HelpPopup/HideHelpPopUp");
            Assert.False(Shown("ApplicationController/HelpPopup"));
            // SETTINGS opens scene 004 over 002 while EventView stays active beneath it.
            Menu("SETTINGS");
            Assert.True(Shown("EventView"));
            Assert.Equal("001-Loading, 002, 004-UserSettings", App.Scenes);
            Host.Execute("click UserSettings/Close");

            // An id with no menu action changes neither scenes nor views.
            Send("MenuBtnPressed 42");
            Assert.True(App.Scenes == "001-Loading, 002" && Shown("EventView"));
            // With helpPopup nulled, HELP fails inside MenuBtnPressed; the failure is logged
            // rather than thrown into the test.
            ApplicationController.Instance.helpPopup = null;
            ApplicationController.Instance.MenuBtnPressed((int)MenuAction.HELP);
            Assert.Contains("ApplicationController: MenuBtnPressed failed", Output);
            Click("ML_POPUP_DONT_SEND"); // logged through the engine: error popup

            // View controllers are exclusive: showing one hides the one shown before.
            Send("ShowViewController 2");
            Assert.True(Shown("ViewController2") && !Shown("ViewController3"));
            Send("ShowViewController 4");
            Assert.True(Shown("ViewController4") && !Shown("ViewController2"));
            Send("ShowViewController 3");
            Assert.True(Shown("SearchView"));
            // From SearchView one left swipe reaches TagView, and two right swipes lead back to
            // SearchView.
            Send("SwipeLeft");
            Assert.True(Shown("TagView") && !Shown("SearchView"));
            Send("SwipeRight");
            Send("SwipeRight");
            Assert.True(Shown("SearchView"));

            // ForceCloseApp asks first: NEXT only closes the popup and the player loop keeps
            // running, EXIT stops it.
            Send("ForceCloseApp");
            Assert.Equal(T("ML_CLOSE_APP_BODY"), App.Text("PopUp/Body"));
            Click("ML_POPUP_NEXT");
            Assert.False(Shown("PopUp"));
            Assert.True(PlayerLoop.IsRunning);
            Send("ForceCloseApp");
            Click("ML_POPUP_EXIT");
            Assert.False(PlayerLoop.IsRunning);
        }

        [Fact]
        public void UserSettings_SlidersShow_CloseWritesAboveHalf_PreviewFollowsGroups()
        {
            Start();
            // Set before the scene opens so the nearby slider starts at 1.
            App.Utility.Settings.ShowNearbyThemes = true;
            Menu("SETTINGS");
            var sliders = new[] { "NearbySlider", "CurrentSlider", "TagSearchSlider", "SearchSlider", "TwitterSlider", "NewsSlider" };
            // Sliders read their stored flags as 0 or 1; only nearby themes and news are on here.
            Assert.Equal(new[] { 1f, 0, 0, 0, 0, 1 }, sliders.Select(s => Slider(s).normalizedValue));
            var dropdown = GameObject.Find("UserSettings/StartView").GetComponent<Dropdown>();
            Assert.Equal((int)StartView.THEMES, dropdown.value);
            Assert.False(Shown("UserSettings/OpenNotificationSettings")); // only on Android, iOS and in the editor
            // The preview joins the loaded group names with commas and no spaces.
            Assert.Equal("Miverel App,Bürgerforum Nord", App.Text("UserSettings/GroupsPreview"));

            // OnClick toggles a slider, so nearby goes 1 to 0 and search goes 0 to 1.
            Host.Execute("send UserSettings/NearbySlider OnClick");
            Host.Execute("send UserSettings/SearchSlider OnClick");
            // Closing treats a slider as on only above one half: 0.5 for Twitter saves false, 0.51
            // for current themes saves true.
            Slider("TwitterSlider").normalizedValue = 0.5f;
            Slider("CurrentSlider").normalizedValue = 0.51f;
            dropdown.value = (int)StartView.NEARBY; // the stored settings still show nearby themes
            // Loading a group while the scene is open refreshes the preview, appending the new
            // group's name.
            App.Utility.Groups.LoadGroup("4-Z7VJVKNE");
            Assert.True(App.Until(() => App.Text("UserSettings/GroupsPreview") == "Miverel App,Bürgerforum Nord,Sportverein Elbe"));
            // Each sub-settings button opens its scene on top of 004; CloseScene returns to 004
            // before the next one.
            foreach (var (open, scene) in new[] { ("GroupSettings", "005-GroupsSettings"), ("UserTagsSettings", "006-UserTagsSettings"), ("NotificationSettings", "013-NotificatioNSettings") })
            {
                Host.Execute("send UserSettings Open" + open);
                Assert.EndsWith("004-UserSettings, " + scene, App.Scenes);
                SceneMgr.CloseScene();
            }
            Host.Execute("click UserSettings/Close");

            Assert.Equal("001-Loading, 002", App.Scenes);
            var settings = App.State.settings;
            // Traced from above: nearby off by click, current on at 0.51, tag search unchanged
            // off, search on by click, Twitter off at 0.5, news unchanged on.
            Assert.Equal(new[] { false, true, false, true, false, true },
                new[] { settings.showNearbyThemes, settings.showCurrentThemes, settings.showTagSearch, settings.showSearch, settings.showTwitter, settings.news });
            Assert.Equal(StartView.NEARBY, settings.startView);
        }

        [Theory]
        [InlineData(0, "current", true)]
        [InlineData(0, "nearby,search", false)]
        [InlineData(1, "nearby", true)]
        [InlineData(1, "current,search", false)]
        [InlineData(2, "", true)]
        [InlineData(3, "search", true)]
        [InlineData(3, "current,nearby", false)]
        [InlineData(4, "", true)]
        public void StartViewDropdown_ListViewsOnlyWhenShown_ElseSnapsBack(int value, string shown, bool accepted)
        {
            // A fresh install stops at scene 008, so the settings scene is opened by hand over it.
            App.Fresh(url);
            Assert.True(App.Until(() => App.Scenes.Contains("008")));
            var settings = App.Utility.Settings;
            (settings.ShowCurrentThemes, settings.ShowNearbyThemes, settings.ShowSearch) = (shown.Contains("current"), shown.Contains("nearby"), shown.Contains("search"));
            // EVENT is the value the dropdown snaps back to when a choice is refused.
            settings.StartView = StartView.EVENT;
            SceneMgr.OpenScene("004-UserSettings");
            // Two frames let the settings scene build and fill its dropdown before it is read.
            Host.Frames(2, 0.1f);
            var dropdown = GameObject.Find("UserSettings/StartView").GetComponent<Dropdown>();

            // Setting Dropdown.value fires its change handler, which either stores the choice or
            // restores EVENT.
            dropdown.value = value;

            // Per the data, index 0 needs current themes shown, 1 nearby themes, 3 search; 2 and 4
            // are always taken.
            var expected = accepted ? (StartView)value : StartView.EVENT;
            Assert.Equal(expected, settings.StartView);
            Assert.Equal((int)expected, dropdown.value);
        }

        [Fact]
        public void SwitchBackend_DevAddressAndDevUser_AndBack()
        {
            Start();
            int user = App.Utility.User.UserId;
            var development = GameObject.Find("DevelopmentComponent");
            // SendMessage runs the handler at once, so the asserts below see the switch without
            // waiting.
            development.SendMessage("SwitchBackend"); // no frame runs: the dev address is not reachable here
            Assert.Equal(Dev, App.Utility.Backend.Url);
            Assert.True(App.Utility.Backend.UsingDev);
            // The dev backend uses user id 0; switching back restores the id read before the first
            // switch.
            Assert.Equal(0, App.Utility.User.UserId);
            development.SendMessage("SwitchBackend");
            Assert.Equal(url, App.Utility.Backend.Url);
            Assert.Equal(user, App.Utility.User.UserId);
        }

        [Theory]
        [InlineData(Live, 0, Live, false)]
        [InlineData(Dev, 0, Dev, true)]
        [InlineData(Dev + "," + Live, 0, Dev, true)] // another address does not end the dev flag
        [InlineData(Dev + "," + Live, 1, Live, false)]
        [InlineData(Live, 1, Dev, true)]
        [InlineData(Live, 2, Live, false)]
        public void UpdateExternalUrl_DevDefaultOnlySetsFlag_SwitchToggles(string urls, int switches, string expected, bool usingDev)
        {
            // A bare BackendUtility over a new ApplicationState, with no app running.
            var backend = new BackendUtility(new ApplicationState());
            // Traced: Dev then Live leaves Url at Dev with the dev flag on; one switch then goes
            // to Live and clears the flag.
            foreach (string address in urls.Split(',')) backend.UpdateExternalUrl(address);
            // Each switch toggles between the dev address and the last external one, so Live
            // switched once gives Dev and twice gives Live again.
            for (int i = 0; i < switches; i++) backend.SwitchBackend();

            Assert.Equal(expected, backend.Url);
            Assert.Equal(usingDev, backend.UsingDev);
        }

        [Fact]
        public void ErrorReport_SendMailsToConfSmtp_SendLogsDebugFiles()
        {
            // The SMTP receiver listens on a free local port that the conf below points to,
            // without TLS.
            int port = TestEnvironment.FreePort();
            using (var smtp = new SmtpReceiver(port))
            {
                smtp.Start();
                var conf = App.Conf(url);
                (conf["SmtpHost"], conf["SmtpPort"], conf["SmtpTls"]) = ("127.0.0.1", port, false);
                // conf.ini as the tray leaves it: it reads and rewrites the whole file through its own ApplicationConfig.
                var rewritten = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(
                    JsonConvert.DeserializeObject<ObneTro.Miverel.WinService.ApplicationConfig>(JsonConvert.SerializeObject(conf))));
                // NewsUrl must survive the round trip through the tray's ApplicationConfig, or the
                // app would start with it lost.
                Assert.Equal(conf["NewsUrl"], rewritten["NewsUrl"]);
                Start(rewritten);

                string logFile = Path.Combine(App.Utility.General.DataPath, "log.txt");
                using (File.Open(logFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
                    Debug.LogException(new InvalidOperationException("log file locked")); // no write, no report
                Assert.Null(App.Text("PopUp/Head"));
                // With the log writable, an exception raises the error popup with the localised
                // header.
                Debug.LogException(new InvalidOperationException("first failure"));
                Assert.Equal(T("ML_APP_ERROR_HEADER"), App.Text("PopUp/Head"));
                Click("ML_POPUP_DONT_SEND");
                // The Failing script throws in its first frame, which one Host frame runs; the
                // exception lands in log.txt.
                new GameObject("Failing").AddComponent<Failing>();
                Host.Frames(1, 0.1f);
                Assert.Contains("second failure", File.ReadAllText(Path.Combine(App.Utility.General.DataPath, "log.txt")));
                // The mail for this report carries the exception type and message as subject, the
                // throwing frame, the platform and log.txt as an attachment.
                Click("ML_POPUP_SEND");
                Assert.True(App.Until(() => smtp.Messages.Count == 1));
                foreach (string part in new[] { "Subject: InvalidOperationException: second failure", "Tests.Failing.Start", "Platform: WindowsPlayer", "filename=log.txt" })
                    Assert.Contains(part, smtp.Messages[0]);
                // A line break in the message becomes a space in the subject.
                Debug.LogException(new InvalidOperationException("third\nfailure"));
                Click("ML_POPUP_SEND");
                Assert.True(App.Until(() => smtp.Messages.Count == 2));
                Assert.Contains("Subject: InvalidOperationException: third failure", smtp.Messages[1]);

                string stateFile = Path.Combine(App.Utility.General.DataPath, "ApplicationState.jer");
                // SendLogs asks for a mail with the saved state file attached; while that file is
                // locked for reading, sending yields no mail, so the third message comes only from
                // the second request.
                Host.Execute("send DevelopmentComponent SendLogs");
                using (File.Open(stateFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
                    Click("ML_POPUP_SEND"); // an attachment that cannot be read: no mail without it
                Host.Execute("send DevelopmentComponent SendLogs");
                Click("ML_POPUP_SEND");
                Assert.True(App.Until(() => smtp.Messages.Count == 3));
                Assert.Contains("Subject: manuel debug logfile", smtp.Messages[2]);
                Assert.Contains("filename=ApplicationState.jer", smtp.Messages[2]);
            }
        }

        [Fact]
        public void Resume_ReminderInAllowedHours_OpensNotifiedTheme()
        {
            Start();
            // A notification marked as opened makes the app open its theme on the next resume.
            MiverelNotificationManager.OpenedNotification = new MiverelNotification { id = 3, themeCode = "klimaBerlin" };
            Host.Execute("pause");
            Host.Execute("resume");

            Assert.True(App.Until(() => NavigationBar == "KLIMA BERLIN"));
            // Opening a theme from a notification leaves the saved start theme unset.
            Assert.Null(App.Utility.Settings.StartTheme);
            // Resuming schedules exactly one reminder, tomorrow within the allowed hours; 8.999
            // leaves room for rounding at nine o'clock.
            var reminder = Assert.Single(App.Utility.General.PendingNotifications);
            var at = DateTimeOffset.FromUnixTimeSeconds(reminder.time).LocalDateTime;
            Assert.Equal(DateTime.Today.AddDays(1), at.Date);
            Assert.InRange(at.TimeOfDay.TotalHours, 8.999, 20);

            // With reminders off, the next resume leaves no pending notification.
            App.State.settings.reminders = false;
            Host.Execute("pause");
            Host.Execute("resume");
            Assert.Empty(App.Utility.General.PendingNotifications);
        }

        [Theory]
        [InlineData(9, 1, true)]
        [InlineData(19, 59, true)]
        [InlineData(8, 59, false)]
        [InlineData(20, 1, false)]
        [InlineData(23, 30, false)]
        public void GetValidNotificationTime_KeepsTimesFrom9To20_ElseTomorrowAt9(int hour, int minute, bool kept)
        {
            // Requests are always tomorrow; the method takes and returns seconds from now.
            DateTime now = DateTime.Now, requested = now.Date.AddDays(1).AddHours(hour).AddMinutes(minute);

            int seconds = Util.GetValidNotificationTime((int)(requested - now).TotalSeconds);

            // Outside 9 to 20 the result is tomorrow at 9:00, even for a request tomorrow at 20:01
            // that lies after it.
            var expected = kept ? requested : now.Date.AddDays(1).AddHours(9);
            // Two seconds of slack cover the clock moving between reading now here and inside the
            // method.
            Assert.InRange((now.AddSeconds(seconds) - expected).TotalSeconds, -2, 2);
        }

        [Theory]
        [InlineData(RuntimePlatform.WindowsPlayer, "//a.ex/x", false, "Application.OpenURL: https://a.ex/x")]
        [InlineData(RuntimePlatform.Android, "ext://a.ex/x", false, "Application.OpenURL: https://a.ex/x")]
        [InlineData(RuntimePlatform.Android, "//a.ex/x", false, "InAppBrowser.OpenURL: https://a.ex/x (title: ÜBER A, back: Zurück")]
        [InlineData(RuntimePlatform.IPhonePlayer, "https://a.ex/x", true, "InAppBrowser.OpenURL: https://a.ex/x (title: https://a.ex/x,")]
        [InlineData(RuntimePlatform.Android, "", false, "")]
        public void ShowAppBrowser_Forms_InAppBrowserOnMobile(RuntimePlatform platform, string address, bool urlAsTitle, string shown)
        {
            App.Fresh(url);
            Application.platform = platform;

            new GameObject("ApplicationController").AddComponent<ApplicationController>().ShowAppBrowser(address, "Über a", urlAsTitle);

            // Only OpenURL log lines are kept, joined without separators.
            string opened = string.Concat(Output.Split('\n').Where(line => line.Contains(".OpenURL: ")));
            Assert.StartsWith(shown, opened);
            // StartsWith with an empty prefix always passes, so this checks that an empty
            // expectation really means nothing was opened.
            Assert.Equal(shown == "", opened == "");
        }
    }
}
