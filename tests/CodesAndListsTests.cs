/*
 * Checks codes, search, theme lists, images and news badges through the running app's views and
 * its console. Start installs the app, restarts it, waits for quiet, advances one 5 s frame and
 * waits again, so every test sees a settled later start with three rows in ThemesView. Views are
 * found by their paths under ViewController3. The console log, captured by AppConsoleTests, serves
 * both to detect quiet (no new "Backend: " line for 0.5 s) and to count image requests.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ObneTro.Host;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Codes (scan, deep link, in-app browser link), search, the theme lists with their images and news badges.</summary>
    [Collection("App")]
    public class CodesAndListsTests : AppConsoleTests
    {
        /// <summary>
        /// Only this https prefix with a code or group parameter is a valid link; http, other hosts
        /// and an id parameter fail.
        /// </summary>
        const string Prefix = "https://resources.mood-app.example/";
        const string Views = "ApplicationController/Views/ViewController3/";
        const string Failed = "QR-Code scannen fehlgeschlagen";

        public CodesAndListsTests(BackendFixture backend) : base(backend) { }

        static string NavigationBar => App.Text("NavigationBar/Main/TextBtn/Text");

        /// <summary>
        /// Row objects are named after theme codes, so this returns the list's codes in display
        /// order, or an empty array while the view does not exist.
        /// </summary>
        static string[] Rows(string view) =>
            GameObject.Find(Views + view + "/Content")?.transform.Cast<Transform>().Select(t => t.name).ToArray() ?? new string[0];

        /// <summary>The heads of the popups shown.</summary>
        static string[] Popups => UnityEngine.Object.FindObjectsOfType<Text>()
            .Where(t => t.isActiveAndEnabled && t.name == "Head" && t.transform.parent?.name == "PopUp").Select(t => t.text).ToArray();

        /// <summary>
        /// Null until the row exists and its image has been set.
        /// </summary>
        static Sprite RowImage(string row) => GameObject.Find(Views + row + "/Image")?.GetComponent<Image>().sprite;

        /// <summary>Backend requests of the image since the log position.</summary>
        int ImageRequests(int id, int from) => Regex.Matches(Output.Substring(from), $"GET /skBackend/api/v1/image\\?id={id}&").Count;

        /// <summary>A later start with conf.ini's group 7-NBTK11OK and place Hamburg, my themes shown, its check for news
        /// and groups 5 s after start done: every request of the start answered (none for half a second).</summary>
        void Start()
        {
            // This is Install's first start followed by one later start, which all tests in this
            // file use.
            App.Install(url);
            App.Restart();
            Settle();
            // The refresh of news and groups runs 5 s after the start, so a second wait for quiet
            // follows it.
            Host.Frames(1, 5);
            Settle();
        }

        void Settle()
        {
            // -1 makes the first count always differ, which starts the quiet timer.
            int requests = -1;
            var last = DateTime.UtcNow;
            Assert.True(App.Until(() =>
            {
                int now = Regex.Matches(Output, "Backend: ").Count;
                // Each new backend log line restarts the 0.5 s quiet timer.
                if (now != requests) (requests, last) = (now, DateTime.UtcNow);
                return Rows("ThemesView").Length == 3 && DateTime.UtcNow - last > TimeSpan.FromSeconds(0.5);
            }));
        }

        [Fact]
        public void Scan_GroupLink_ThemeLoadedWithTheGroupsToken_GroupAdded_SceneClosed()
        {
            Start();
            string file = Path.Combine(App.Home, "qr.png");
            // A QR code of a group link; the variable makes the webcam deliver this file as its
            // image.
            var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } };
            using (var bmp = writer.Write(Prefix + "?group=2-1TQK9OU8&code=mensaElbtal")) bmp.Save(file, ImageFormat.Png);
            Environment.SetEnvironmentVariable(WebCamTexture.CameraVariable, file);

            Host.Execute("click Menu/SCAN");
            // The scan scene is open at once; it closes after the link is read and the theme has
            // loaded.
            Assert.Equal("001-Loading, 002, 003-ScanQrCode", App.Scenes);
            Assert.True(App.Until(() => NavigationBar == "MENSA ELBTAL" && App.Utility.Groups.GetGroup(2) != null));
            Assert.Equal("001-Loading, 002", App.Scenes);
            Assert.Equal("Mensa Elbtal", App.Text(Views + "EventView/Name"));
            Assert.DoesNotContain(Failed, Popups);
        }

        [Theory]
        [InlineData("link " + Prefix + "?code=klimaBerlin", "KLIMA BERLIN", false)]
        [InlineData("link " + Prefix + "?group=4-Z7VJVKNE", "MIVEREL WELTWEIT", false)]
        [InlineData("link " + Prefix + "?id=klimaBerlin", "MIVEREL WELTWEIT", true)]
        [InlineData("link http://resources.mood-app.example/?code=klimaBerlin", "MIVEREL WELTWEIT", true)]
        [InlineData("link https://example.org/?code=klimaBerlin", "MIVEREL WELTWEIT", true)]
        [InlineData("send ApplicationController OpenEvent https://example.org/?code=klimaBerlin", "KLIMA BERLIN", false)]
        public void Codes_PrefixWithCodeOrGroup_ElseFailurePopupWithoutSearchWhileSearchOff(string line, string shown, bool failed)
        {
            Start();
            Host.Execute(line);

            // The group condition must hold both ways: group 4 is present only when the link
            // carries group=4-.
            Assert.True(App.Until(() => NavigationBar == shown && (App.Utility.Groups.GetGroup(4) != null) == line.Contains("group=4-")));
            Assert.Equal(failed, Popups.Contains(Failed));
            // ShowSearch is off, so even a failed code opens no SearchView.
            Assert.Null(GameObject.Find(Views + "SearchView"));
        }

        [Fact]
        public void Search_ForAForeignCode_ListsFoundThemes_LoadsTheMissing_PressOpens()
        {
            Start();
            App.Utility.Settings.ShowSearch = true;
            // Removing the stored theme forces the search to load it before its row can be
            // pressed.
            App.State.themes.themes.RemoveAll(t => t.code == "stadtfestDresden");

            // "Dresden" is not a link, so the failure popup shows; with search on, the text is
            // then searched.
            Host.Execute("link Dresden");
            Assert.Contains(Failed, Popups);
            Assert.True(App.Until(() => Rows("SearchView").SequenceEqual(new[] { "stadtfestDresden" })));
            Host.Execute("click SearchView/Content/stadtfestDresden/Pressed");
            Assert.Equal("STADTFEST DRESDEN", NavigationBar);
        }

        [Fact]
        public void Lists_MyCurrentNearby_RowsInListOrder_LastVoteShown_PressOpens()
        {
            Start();
            App.Utility.Themes.MoveThemeInMyListToTop("hafenHamburg");
            Assert.Equal("hafenHamburg", Rows("ThemesView")[0]);
            Assert.Equal(App.State.themes.my.Themes, Rows("ThemesView"));
            Assert.Equal("Hafengeburtstag", App.Text(Views + "ThemesView/Content/hafenHamburg/Header"));
            Assert.Equal("Abstimmen", App.Text(Views + "ThemesView/Content/hafenHamburg/Pressed/Text"));

            App.Utility.Themes.SetLastVoteForTheme("hafenHamburg", 1700000000);
            // An empty command still runs a frame, so the rows redraw with the new vote time.
            Host.Execute("");
            // Formatted in local time with the German culture, as the row shows it.
            string date = DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime.ToString("dd.MMMM yyyy HH:mm", new CultureInfo("de-DE"));
            Assert.Equal("Zuletzt abgestimmt am\n" + date, App.Text(Views + "ThemesView/Content/hafenHamburg/Votes"));
            Assert.Equal("Erneut abstimmen", App.Text(Views + "ThemesView/Content/hafenHamburg/Pressed/Text"));

            // Each swipe moves one list to the right: from My to Current, then to Nearby.
            Host.Execute("send ApplicationController SwipeRight");
            Assert.Equal(new[] { "miverelGlobal", "buergerforumNord", "klimaBerlin", "hafenHamburg" }, Rows("CurrentView"));
            Host.Execute("send ApplicationController SwipeRight");
            Assert.Equal(new[] { "hafenHamburg", "buergerforumNord", "klimaBerlin", "stadtfestDresden" }, Rows("NearbyView"));

            Host.Execute("click NearbyView/Content/klimaBerlin/Pressed");
            Assert.Equal("KLIMA BERLIN", NavigationBar);
            // Pressing a row makes its theme active and moves it to the top of My themes.
            Assert.Equal("klimaBerlin", App.Utility.Themes.MyThemes()[0].code);
        }

        [Fact]
        public void Images_OneBackendRequestForAllRowsWaiting_SavedToDisk_NextStartFromDisk()
        {
            Start();
            // POPULAR opens CurrentView, where miverelGlobal and klimaBerlin both use image 2.
            App.Utility.Settings.StartView = StartView.POPULAR;
            string images = Path.Combine(App.Utility.General.DataPath, "images");
            Host.Execute("quit");
            if (Directory.Exists(images)) Directory.Delete(images, true);
            Func<bool> shown = () => RowImage("CurrentView/Content/miverelGlobal") != null && RowImage("CurrentView/Content/klimaBerlin") != null;

            int first = Output.Length;
            App.Restart();
            Assert.True(App.Until(shown));
            // Both rows wait for image 2, yet only one backend request is made.
            Assert.Equal(1, ImageRequests(2, first));
            Assert.True(File.Exists(Path.Combine(images, "2.png")));
            Host.Execute("quit");

            int second = Output.Length;
            App.Restart();
            // Requests for image 0 show that the start has reached its image loading, so zero
            // requests for image 2 means it came from disk.
            Assert.True(App.Until(() => shown() && ImageRequests(0, second) > 0));
            Assert.Equal(0, ImageRequests(2, second));
        }

        [Fact]
        public void News_After5s_CountsFromTheNewsAddressInTheBadges()
        {
            Start();

            // Counts come from the news address after Start's 5 s refresh; a theme without news
            // shows an empty badge.
            Assert.Equal("3", App.Text(Views + "ThemesView/Content/miverelGlobal/News"));
            Assert.Equal("1", App.Text(Views + "ThemesView/Content/buergerforumNord/News"));
            Assert.Equal("", App.Text(Views + "ThemesView/Content/hafenHamburg/News"));
        }

        /// <summary>
        /// Above 99 the badge shows "99+". The icon appears only when the theme has a news address
        /// and news are switched on; with news off, the count still shows.
        /// </summary>
        [Theory]
        [InlineData(0, "https://news.example/", true, "", false)]
        [InlineData(99, "https://news.example/", true, "99", true)]
        [InlineData(100, "https://news.example/", true, "99+", true)]
        [InlineData(100, null, true, "99+", false)]
        [InlineData(5, "https://news.example/", false, "5", false)]
        public void NewsBadge_99PlusAbove99_IconOnlyWithNewsAddressAndNewsOn(int news, string dorsUrl, bool on, string text, bool icon)
        {
            Start();
            var theme = App.Utility.Themes.GetTheme("hafenHamburg");
            theme.numberOfNews = news;
            theme.dorsUrl = dorsUrl;
            App.Utility.Settings.News = on;
            // The rows redraw only after observers are notified.
            App.Utility.Themes.NotifyObservers();

            Assert.Equal(text, App.Text(Views + "ThemesView/Content/hafenHamburg/News"));
            Assert.Equal(icon, GameObject.Find(Views + "ThemesView/Content/hafenHamburg/NewsIcon") != null);
        }

        [Fact]
        public void UpdateThemes_MyThenNearbyThenCurrent_304KeepsTheStoredTheme_RefusedDroppedAndPrunedFromLists()
        {
            Start();
            var themes = App.Utility.Themes;
            var state = App.State.themes;
            themes.AddTheme(new Theme { code = "lesenacht", name = "Lesenacht" });
            state.my.Themes = new[] { "hafenHamburg", "lesenacht" }.ToList();
            state.nearby.Themes = new[] { "klimaBerlin", "hafenHamburg" }.ToList();
            state.current.Themes = new[] { "miverelGlobal", "klimaBerlin", "lesenacht" }.ToList();
            var stored = themes.GetTheme("hafenHamburg");
            // An old eTag makes the backend send klimaBerlin in full, so its eTag changes, while
            // hafenHamburg gets 304 and keeps its object.
            themes.GetTheme("klimaBerlin").eTag = "\"old\"";
            // Local themes are My, then Nearby, then Current, each code listed once.
            Assert.Equal(new[] { "hafenHamburg", "lesenacht", "klimaBerlin", "miverelGlobal" }, themes.GetAllLocalThemes());

            themes.UpdateThemes();
            // lesenacht is refused and removed from the store and from every list that held it.
            Assert.True(App.Until(() => themes.GetTheme("lesenacht") == null));
            Assert.Equal(new[] { "hafenHamburg", "klimaBerlin", "miverelGlobal" }, state.themes.Select(t => t.code));
            Assert.Same(stored, themes.GetTheme("hafenHamburg"));
            Assert.NotEqual("\"old\"", themes.GetTheme("klimaBerlin").eTag);
            Assert.Equal(new[] { "hafenHamburg" }, state.my.Themes);
            Assert.Equal(new[] { "miverelGlobal", "klimaBerlin" }, state.current.Themes);
            Assert.Equal(new[] { "hafenHamburg" }, Rows("ThemesView"));

            // Without the backend every stored theme stays, and so do the lists.
            App.Utility.Backend.UpdateExternalUrl($"http://127.0.0.1:{TestEnvironment.FreePort()}/skBackend/api/v1");
            int from = Output.Length;
            themes.UpdateThemes();
            // Waits for the log line that follows the failed requests; store and lists stay as
            // they were.
            Assert.True(App.Until(() => Output.IndexOf("Override all themes.", from) >= 0));
            Assert.Equal(new[] { "hafenHamburg", "klimaBerlin", "miverelGlobal" }, state.themes.Select(t => t.code));
            Assert.Equal(new[] { "miverelGlobal", "klimaBerlin" }, state.current.Themes);
        }
    }
}
