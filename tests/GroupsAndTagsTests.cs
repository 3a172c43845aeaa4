/*
 * Drives the app end to end through console commands against the backend fixture. It covers adding
 * groups by code or scanned link, the group settings list, the timed refresh of stored groups,
 * choosing user tags, the first-run help flow and group-code validation. Progress is read from
 * App.Scenes, a comma-joined list of the open scenes from the bottom up, and from popup texts.
 * App.Until polls a condition, and Host.Frames advances frames with a given step. All tests share
 * the static App, so each one first resets it with Fresh, Install or Restart. The xunit collection
 * "App" keeps these tests from running in parallel with the other tests that use it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MiverelApplication.State;
using ObneTro.Host;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using ObneTro.Miverel.Application.Utility;
using UnityEngine;
using Xunit;
using Application = UnityEngine.Application;

namespace Tests
{
    /// <summary>Groups by code or link, GroupsSettings, the local group update, user tags, the first-run guide.</summary>
    [Collection("App")]
    public class GroupsAndTagsTests : AppConsoleTests
    {
        public GroupsAndTagsTests(BackendFixture backend) : base(backend) { }

        /// <summary>
        /// Joins popup head and body with ": " so a test can check a whole popup with one string.
        /// </summary>
        static string Popup => App.Text("PopUp/Head") + ": " + App.Text("PopUp/Body");

        /// <summary>
        /// Returns the names of the direct children of the object at path, in hierarchy order. A
        /// path that is not found gives an empty array, so polling on Length needs no null check.
        /// </summary>
        static string[] Rows(string path) =>
            GameObject.Find(path)?.transform.Cast<Transform>().Select(t => t.name).ToArray() ?? new string[0];

        /// <summary>A first start at the group screen, the user created and conf.ini's group (if any) loaded.</summary>
        static void Start(Dictionary<string, object> conf)
        {
            // Resets the app with the backend URL taken from the same configuration.
            App.Fresh(conf["BackendUrl"].ToString(), conf);
            // Waits until the group screen is the top scene and the backend has given the user an
            // id. When the configuration names a group, it also waits until the group with id 7 is
            // loaded.
            Assert.True(App.Until(() => App.Scenes.EndsWith("009-InitGroups") && App.Utility.User.UserId > 0
                                        && (!conf.ContainsKey("Group") || App.Utility.Groups.GetGroup(7) != null)));
        }

        /// <summary>
        /// Runs one command and expects exactly loading, 008 and the given top scene to be open. An
        /// empty top means only the first two remain.
        /// </summary>
        static void Step(string line, string top)
        {
            Host.Execute(line);
            Assert.Equal("001-Loading, 008" + (top == "" ? "" : ", " + top), App.Scenes);
        }

        [Fact]
        public void InitGroups_AddCode_WrongFormRefusedAtOnce_ElseGroupStoredThemesMine_SkipGivesWayToNext()
        {
            Start(App.Conf(url));
            // This code has seven characters after the dash, so it is refused by the format check
            // before any request is made.
            Host.Execute("type InitGroups/GroupCode 2-1TQK9OU");
            Host.Execute("click InitGroups/AddCode");
            Assert.Equal("Gruppe hinzufügen: Der Gruppencode ist ungültig. Bitte prüfen Sie Ihre Eingabe.", Popup);
            Host.Execute("click PopUp/Weiter");

            // With eight characters the group is loaded. Group 2 is stored with the part after the
            // dash as its token, and both of its themes are added to MyThemes.
            Host.Execute("type InitGroups/GroupCode 2-1TQK9OU8");
            Host.Execute("click InitGroups/AddCode");
            var themes = App.Utility.Themes;
            Assert.True(App.Until(() => themes.MyThemes().Count(t => t.code == "mensaElbtal" || t.code == "vorlesungInformatik") == 2));
            Assert.Equal("Gruppe hinzugefügt: Sie sind jetzt in der Gruppe: Hochschule Elbtal", Popup);
            Assert.Equal("1TQK9OU8", App.Utility.Groups.GetGroup(2).token);
            // Once a group has been added, the Skip button gives way to Next.
            Assert.Null(GameObject.Find("InitGroups/Skip"));
            Assert.NotNull(GameObject.Find("InitGroups/Next"));
            Host.Execute("click PopUp/Weiter");
            Assert.Equal("001-Loading, 008, 011-InitUserTags", App.Scenes);
        }

        [Theory]
        [InlineData("https://resources.mood-app.example/?code=mensaElbtal&group=2-1TQK9OU8", "mensaElbtal")]
        [InlineData("https://example.org/?code=mensaElbtal&group=2-1TQK9OU8", null)]
        public void InitGroups_ScannedGroupLink_SetsStartThemeAndLoadsGroup_ForeignCodeRefused(string link, string theme)
        {
            Start(App.Conf(url));
            // Writes the link as a QR PNG and points the camera variable at it, so the scanner
            // reads that image as its camera picture.
            string file = Path.Combine(App.Home, "qr.png");
            var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } };
            using (var bmp = writer.Write(link)) bmp.Save(file, ImageFormat.Png);
            Environment.SetEnvironmentVariable(WebCamTexture.CameraVariable, file);

            Host.Execute("click InitGroups/OpenScanner");
            Assert.Equal("001-Loading, 008, 009-InitGroups, 003-ScanQrCode", App.Scenes);
            // The scanner scene closes again once the scan result raises a popup.
            Assert.True(App.Until(() => App.Text("PopUp/Head") != null));
            Assert.Equal("001-Loading, 008, 009-InitGroups", App.Scenes);
            // An accepted link sets the start theme from its code parameter and loads the group. A
            // link to another host leaves both unset and shows the scan-failure popup.
            Assert.Equal(theme, App.Utility.Settings.StartTheme);
            Assert.Equal(theme == null ? "QR-Code scannen fehlgeschlagen" : "Gruppe hinzugefügt", App.Text("PopUp/Head"));
            Assert.Equal(theme != null, App.Utility.Groups.GetGroup(2) != null);
        }

        [Fact]
        public void GroupsSettings_ListsTokenGroups_AddGroup_RemoveRebuildsLists()
        {
            // An installed app restarts straight into 002 without the first-run screens.
            App.Install(url);
            App.Restart();
            Assert.True(App.Until(() => App.Scenes == "001-Loading, 002"));
            Host.Execute("click Menu/SETTINGS");
            Host.Execute("click UserSettings/OpenGroupSettings");
            // The list shows only "Bürgerforum Nord", while the preview also names the token-less
            // "Miverel App".
            Assert.Equal(new[] { "Bürgerforum Nord" }, Rows("GroupsSettings/Groups"));

            Host.Execute("type GroupsSettings/GroupCode 4-Z7VJVKNE");
            Host.Execute("click GroupsSettings/AddGroup");
            Assert.True(App.Until(() => Rows("GroupsSettings/Groups").Length == 2));
            Assert.Equal("Gruppe hinzugefügt: Sie sind jetzt in der Gruppe:Sportverein Elbe", Popup);
            Assert.Equal("Miverel App,Bürgerforum Nord,Sportverein Elbe", App.Text("UserSettings/GroupsPreview"));
            Host.Execute("click PopUp/Weiter");

            // The name is quoted because it contains a space.
            Host.Execute("click \"Sportverein Elbe/RemoveIcon\"");
            // Removing the group drops it from the state and rebuilds both the list and the
            // preview.
            Assert.Null(App.Utility.Groups.GetGroup(4));
            Assert.Equal(new[] { "Bürgerforum Nord" }, Rows("GroupsSettings/Groups"));
            Assert.Equal("Miverel App,Bürgerforum Nord", App.Text("UserSettings/GroupsPreview"));
        }

        [Theory]
        [InlineData(RuntimePlatform.WindowsPlayer, false)]
        [InlineData(RuntimePlatform.OSXEditor, false)]
        [InlineData(RuntimePlatform.Android, true)]
        public void GroupEntry_GroupFromConfIni_RemovableOnlyOffDesktop(RuntimePlatform platform, bool removable)
        {
            Start(App.Conf(url));
            // Desktop players and the editor hide the remove icon of the conf.ini group; Android
            // shows it.
            Application.platform = platform;
            SceneMgr.OpenScene("005-GroupsSettings");
            // Three frames of 0.1 s let the scene build its group rows.
            Host.Frames(3, 0.1f);
            Assert.Equal("Bürgerforum Nord", App.Text("GroupsSettings/Groups/Bürgerforum Nord/Text"));
            Assert.Equal(removable, GameObject.Find("Bürgerforum Nord/RemoveIcon") != null);
        }

        [Fact]
        public void LocalGroupsUpdate_5sAfterStart_GroupsReplacedByBackendsWithThemes_403LoggedGroupKept()
        {
            App.Install(url);
            // Group 4's token is accepted by the backend; group 6's token is refused.
            App.State.groups.groups.Add(new Group { id = 4, name = "Verein", token = "Z7VJVKNE" });
            App.State.groups.groups.Add(new Group { id = 6, name = "Bibliothek", token = "ABCDEFGH" });
            App.Utility.Save();
            App.Restart();
            Assert.True(App.Until(() => App.Scenes == "001-Loading, 002"));
            Assert.Equal("Verein", App.Utility.Groups.GetGroup(4).name);

            // One frame of 5 s reaches the delay after which the stored groups are refreshed.
            Host.Frames(1, 5);
            var groups = App.Utility.Groups;
            Assert.True(App.Until(() => App.Utility.Themes.MyThemes().Any(t => t.code == "spieltagElbe")
                                        && Output.Contains("Invalid Group with code 6")));
            // Group 4 is replaced by the backend's version: a new name and its single cluster.
            Assert.Equal(("Sportverein Elbe", "spieltagElbe"), (groups.GetGroup(4).name, groups.GetGroup(4).clusters.Single().code));
            // The refused group 6 stays as stored, name and token unchanged, while its error is
            // only logged.
            Assert.Equal(("Bibliothek", "ABCDEFGH"), (groups.GetGroup(6).name, groups.GetGroup(6).token));
        }

        [Fact]
        public void InitUserTags_FreeTagsAndCollections_NextRefusedOutsideMinMax_ElseSavesTagsAndCloses()
        {
            Start(App.Conf(url));
            // Adds group 2 next to the conf.ini group, so the tag screen merges the tags of both.
            App.Utility.Groups.LoadGroup("2-1TQK9OU8");
            Assert.True(App.Until(() => App.Utility.Groups.GetGroup(2) != null));
            // Skipping the group screen keeps the loaded groups; Next then opens the tag screen.
            Host.Execute("click InitGroups/Skip");
            Host.Execute("click SkipInitGroups/Next");
            Assert.True(App.Until(() => Rows("Collections/Area").Length == 2));
            string[] free = Rows("InitUserTags/UserTags/Tags/Inactive");
            // The first two free tags come in a fixed order. The rest are sorted before comparing
            // because their order is not fixed.
            Assert.Equal(new[] { "Schüler", "Berufstätig" }, free.Take(2));
            Assert.Equal(new[] { "Anwohner", "Gewerbe", "Studierende" }, free.Skip(2).OrderBy(n => n));
            Assert.Equal(new[] { "Alter", "Fakultät" }, Rows("Collections/Area").OrderBy(n => n));

            Host.Execute("click InitUserTags/UserTags/OpenDataProtectionPopup");
            Assert.Equal("Datenschutz", App.Text("PopUp/Head"));
            Host.Execute("click PopUp/Weiter");
            // Next with no tag chosen is refused with a popup.
            Host.Execute("click InitUserTags/Next");
            Assert.Equal("Schlagwörter nicht richtig eingestellt!", App.Text("PopUp/Head"));
            Host.Execute("click PopUp/OK");

            // One free tag and one tag from the "Alter" collection are enough for Next to be
            // accepted.
            Host.Execute("click Gewerbe");
            Host.Execute("click \"Alter/Tags/Inactive/bis 29\"");
            Host.Execute("click InitUserTags/Next");
            Assert.Equal("001-Loading, 008", App.Scenes);
            // The tags count as saved only after the backend confirms the update for this user.
            Assert.True(App.Until(() => Output.Contains("Successful received updates for User " + App.Utility.User.UserId)));
            Assert.Equal(new[] { 11, 3 }, App.Utility.User.Tags);
        }

        [Fact]
        public void HowTo_InitGroupsHelpAfter1s_SkipNextNextReturns_BackPaths_DoneOpens002_NextStartStraightTo002()
        {
            // A fresh start without a configuration opens the group screen.
            App.Fresh(url);
            Host.Frames(3, 0.1f);
            Assert.Equal("001-Loading, 008, 009-InitGroups", App.Scenes);
            // After 0.3 s there is no help text yet; after another 1 s it is shown.
            Assert.Null(App.Text("HowTo/HelpScreen"));
            Host.Frames(10, 0.1f);
            Assert.Equal("Hilfe", App.Text("HowTo/HelpScreen"));
            Assert.True(App.Until(() => App.Utility.User.UserId > 0));

            Step("click InitGroups/Skip", "010-SkipInitGroups");
            Step("click SkipInitGroups/Back", "009-InitGroups");
            Step("click InitGroups/Skip", "010-SkipInitGroups");
            Step("click SkipInitGroups/Next", "011-InitUserTags");
            Step("click InitUserTags/Back", "010-SkipInitGroups");
            Step("click SkipInitGroups/Next", "011-InitUserTags");
            // The tag collections load asynchronously, so the test waits for this row.
            Assert.True(App.Until(() => GameObject.Find("Alter/Tags/Inactive/ab 60") != null));
            Host.Execute("click \"Alter/Tags/Inactive/ab 60\"");
            // Next leaves only 008 open, and HowTo/Back leads from there to 012-SkipInitUserTags.
            Step("click InitUserTags/Next", "");
            Step("click HowTo/Back", "012-SkipInitUserTags");
            Step("click SkipInitUserTags/Back", "011-InitUserTags");
            // Going back keeps the tag chosen earlier in its active list.
            Assert.True(App.Until(() => GameObject.Find("Alter/Tags/Active/ab 60") != null));
            Step("click InitUserTags/Next", "");
            Step("click HowTo/Back", "012-SkipInitUserTags");
            Step("click SkipInitUserTags/Next", "");

            // Settings.Init becomes true only through HowTo/Done, and it is kept after quitting,
            // so the restart goes straight to 002.
            Assert.False(App.Utility.Settings.Init);
            Host.Execute("click HowTo/Done");
            Assert.Equal("001-Loading, 002", App.Scenes);
            Assert.True(App.Utility.Settings.Init);
            Host.Execute("quit");
            App.Restart();
            Assert.True(App.Until(() => App.Scenes == "001-Loading, 002"));
        }

        [Theory]
        [InlineData("2-1TQK9OU8", true)]
        [InlineData("12-ab34cd56", true)]
        [InlineData("", false)]
        [InlineData(null, false)]
        [InlineData("21TQK9OU8", false)]
        [InlineData("2-1TQK-9OU8", false)]
        [InlineData("-5-ab34CD56", false)]
        [InlineData("x-1TQK9OU8", false)]
        [InlineData("2-1TQK9OU", false)]
        [InlineData("2-1TQKÄOU8", false)]
        public void GroupCodeIsValid_IdDashEightLettersOrDigits(string code, bool valid)
        {
            // A valid code is a non-negative decimal id, one dash, and exactly eight ASCII letters
            // or digits in either case. Null, empty, a missing or extra dash, a sign, a non-digit
            // id, seven characters or a non-ASCII letter all give false. Only a bare
            // ApplicationState is needed for this check.
            Assert.Equal(valid, new GroupsUtility(new ApplicationState()).GroupCodeIsValid(code));
        }

        [Fact]
        public void LoadGroup_TokenOfAnotherIdEndsTheRequestRefused_OneRunningRequestPerId()
        {
            Start(App.Conf(url));
            var groups = App.Utility.Groups;
            var results = new List<string>();
            // Records success, token and name of each finished request.
            Action<bool, string, string, string> done = (success, token, name, error) => results.Add($"{success} {token} {name}");

            // The request is started (true), but its callback reports failure with an empty name.
            Assert.True(groups.LoadGroup("6-Z7VJVKNE", done)); // the key opens group 4, not 6
            Assert.True(App.Until(() => results.Count == 1));
            // The same id can be requested again once the first request has ended.
            Assert.True(groups.LoadGroup("6-BLTGHPZ2", done));
            Assert.True(App.Until(() => results.Count == 2));
            Assert.Equal(new[] { "False Z7VJVKNE ", "True BLTGHPZ2 Stadtbibliothek" }, results);

            // With port 0 the OS picks a free port; connections are accepted but never answered,
            // so requests stay running.
            var silent = new TcpListener(IPAddress.Loopback, 0); // takes the requests, never answers
            silent.Start();
            try
            {
                App.Utility.Backend.UpdateExternalUrl($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/skBackend/api/v1");
                Assert.True(groups.LoadGroup("2-1TQK9OU8", done));
                // A second request for id 2 is refused while the first one runs. A request for
                // another id, 4, is still started.
                Assert.False(groups.LoadGroup("2-ZZZZZZZZ", done));
                Assert.True(groups.LoadGroup("4-Z7VJVKNE", done));
            }
            finally { silent.Stop(); }
        }

        [Fact]
        public void UserTags_TokenlessGroupsFirst_NoDuplicates_CollectionsMergedByKey_ValidWithinMinMax()
        {
            var conf = App.Conf(url);
            // Without a conf group, groups[0] is the token-less group alone.
            conf.Remove("Group");
            Start(conf);
            var groups = App.State.groups.groups;
            groups.Add(new Group { id = 2, name = "Hochschule Elbtal", token = "1TQK9OU8" });
            // Two groups with the same token must not list the same tags twice.
            groups.Add(new Group { id = 3, name = "Hochschule Kopie", token = "1TQK9OU8" });
            groups.Add(groups[0]); // the token-less group asked last
            // Moving the token-less group to the end checks that its tags are still listed first.
            groups.RemoveAt(0);
            // The preset tag 4 shows up as the active "30 bis 59" in the "Alter" collection.
            App.State.user.tags = new List<int> { 4 };

            SceneMgr.OpenScene("006-UserTagsSettings");
            Assert.True(App.Until(() => Rows("Collections/Area").Length == 2));
            Assert.Equal(new[] { "Schüler", "Berufstätig", "Studierende" }, Rows("UserTagsSettings/UserTags/Tags/Inactive"));
            Assert.Equal(new[] { "Informatik", "Maschinenbau" }, Rows("Fakultät/Tags/Inactive"));
            Assert.Equal(new[] { "30 bis 59" }, Rows("Alter/Tags/Active"));

            var tags = GameObject.Find("UserTagsSettings/UserTags").GetComponent<UserTagsController>();
            // Each step gives the validity expected after the click. For these collections,
            // "Alter" is valid only with exactly one active tag: two (adding "ab 60") or none
            // (removing both) are invalid, whatever "Fakultät" holds.
            var steps = new[] { ("Alter/Tags/Inactive/ab 60", false), ("Fakultät/Tags/Inactive/Informatik", false),
                                ("Alter/Tags/Active/30 bis 59", true), ("Alter/Tags/Active/ab 60", false) };
            Assert.True(tags.IsValid());
            foreach (var (row, valid) in steps)
            {
                Host.Execute($"click \"{row}\"");
                Assert.Equal(valid, tags.IsValid());
            }
            // Only "Informatik" remains active, as tag 7.
            Assert.Equal(new[] { 7 }, tags.GetActiveTags());
        }
    }
}
