/*
 * Calls the app's backend client directly, with no host or scenes. Each test gets a fresh
 * BackendServer on a free port and the app's statics reset by NewProcess. The constructor makes a
 * first start's state by saving an empty ApplicationState encrypted, loading it and deleting the
 * file, and then points the client at this test's server. Requests are started by the app's
 * utilities or by SKBackendAPI, and answers arrive only while Until steps the player loop. Dispose
 * stops only the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ElbeNo.Pattern;
using MiverelApplication.State;
using MiverelApplication.Utility;
using MiverelBackend;
using Newtonsoft.Json;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Utility.FileIO;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app's own backend client (SKBackendAPI through the utilities that call it) against the backend replacement:
    /// each answer is one its caller parses. Every test starts the app with a first start's state and its own backend.
    /// </summary>
    [Collection("App")]
    public class BackendClientTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test has its own server and seed
        /// data.
        /// </summary>
        readonly BackendServer server = new BackendServer(TestEnvironment.FreePort());
        readonly ApplicationUtility app;

        public BackendClientTests()
        {
            // Only the evaluation of ConfigHome is needed here; its value is thrown away.
            _ = TestEnvironment.ConfigHome;
            App.NewProcess();
            server.Start();
            // A saved empty state, loaded and removed again: the state of a first start.
            string folder = ApplicationUtility.Instance.General.DataPathToSpecialFolder, file = Path.Combine(folder, "ApplicationState.jer");
            Directory.CreateDirectory(folder);
            FileIO.WriteStringToFileEncrypt(file, new ApplicationState().ToJson(), true);
            // Load must find a file, so the empty state is written first and removed after
            // loading.
            ApplicationUtility.Instance.Load();
            File.Delete(file);
            app = ApplicationUtility.Instance;
            // The client was set up from the static config, so it must be pointed at this test's
            // server explicitly.
            app.Backend.UpdateExternalUrl(server.BaseUrl);
        }

        public void Dispose() => server.Dispose();

        static void Until(Func<bool> done)
        {
            // At most 1000 steps of 0.01 s engine time, each followed by a 10 ms sleep, which
            // comes to at least 10 s of real time for answers from other threads.
            for (int frame = 0; !done() && frame < 1000; frame++)
            {
                PlayerLoop.Step(0.01f);
                Thread.Sleep(10);
            }
            Assert.True(done(), "no answer");
        }

        class Changes : IObserverListener
        {
            public int count;
            public void ObserverChanged(object source) => count++;
        }

        Theme LoadTheme(string code)
        {
            string loaded = null;
            // The callback receives the code when the load finishes; the theme itself is then read
            // from the store.
            app.Themes.LoadTheme(code, c => loaded = c);
            Until(() => loaded != null);
            return app.Themes.GetTheme(code);
        }

        static List<string> Codes(List<Theme> themes) => themes.Select(t => t.code).ToList();

        [Fact]
        public void ThemeComesWithETagAndNotModifiedKeepsTheStoredOne()
        {
            var changes = new Changes();
            app.Themes.Subscribe(changes);
            Theme theme = LoadTheme("klimaBerlin");
            // Exactly one notification is made for one newly stored theme.
            Assert.Equal(1, changes.count); // a new theme tells the lists
            Assert.Equal("Klima Berlin", theme.name);
            Assert.Equal(52.52f, theme.latitude);
            Assert.Equal(3, theme.imageId);
            Assert.False(string.IsNullOrEmpty(theme.eTag));

            app.Themes.AddThemeToMy("klimaBerlin");
            app.Themes.AddThemeToMy("mensaElbtal");
            changes.count = 0;
            // UpdateThemes asks again for every local theme and sends the stored eTag; only one
            // notification is awaited.
            app.Themes.UpdateThemes();
            Until(() => changes.count > 0);

            // 304 Not Modified: the stored theme object is kept as it is; a theme the key does not open (403) is dropped.
            Assert.Same(theme, app.Themes.GetTheme("klimaBerlin"));
            // mensaElbtal is no longer stored, so GetAllLocalThemes lists klimaBerlin alone.
            Assert.Equal(new[] { "klimaBerlin" }, app.Themes.GetAllLocalThemes());
        }

        [Fact]
        public void CodeListsComeByPriorityDistanceAndSearch()
        {
            // A default place in Berlin: nearby themes are ordered by distance from 52.5/13.4, so
            // klimaBerlin comes before stadtfestDresden.
            app.General.UpdateDefaultGeolocation(52.5f, 13.4f);
            app.Themes.UpdateCurrentThemes();
            app.Themes.UpdateNearbyThemes();
            Until(() => app.Themes.CurrentThemes().Count == 2 && app.Themes.NearbyThemes().Count == 2);

            // Group 1's current themes by priority (stadtfestDresden has ended), nearby ones by distance.
            Assert.Equal(new[] { "miverelGlobal", "klimaBerlin" }, Codes(app.Themes.CurrentThemes()));
            Assert.Equal(new[] { "klimaBerlin", "stadtfestDresden" }, Codes(app.Themes.NearbyThemes()));

            // As SearchController reads it.
            List<string> found = null;
            // -1 is the request id passed back to the callback; the list parser also needs the
            // eTag header of the answer.
            SKBackendAPI.Instance.GetClusterSearch(-1, "stadtfest", (id, code, response, header) =>
                found = ThemeList.CreateThemeListToThemeList(response, header["eTag"]).Themes);
            Until(() => found != null);
            Assert.Equal(new[] { "stadtfestDresden" }, found);

            // Texts and tags go out whole, reserved characters such as '&' included.
            found = null;
            // The query contains '&', and the answer must match the one for "stadtfest", so the
            // text arrives whole.
            SKBackendAPI.Instance.GetClusterSearch(-1, "Stimmung & Musik", (id, code, response, header) =>
                found = ThemeList.CreateThemeListToThemeList(response, header["eTag"]).Themes);
            Until(() => found != null);
            Assert.Equal(new[] { "stadtfestDresden" }, found);
            // TagGameObj is a component, so it needs a GameObject to live on.
            var tag = new GameObject("Tag").AddComponent<TagGameObj>();
            tag.tagName = "essen & trinken";
            string tagged = null;
            SKBackendAPI.Instance.GetClusterSearchTag(-1, new[] { tag }, (id, code, response, header) => tagged = response);
            Until(() => tagged != null);
            Assert.Contains("\"clusterCodes\":[\"stadtfestDresden\"]", tagged);
        }

        void Vote(Theme theme, MoodValue mood)
        {
            // A vote needs a user id, so the user is created and awaited before the mood is posted
            // for the active theme.
            app.User.CreateUser();
            Until(() => app.User.UserId != 0);
            app.Themes.UpdateActiveTheme(theme);
            app.Moods.PostMood(mood, theme);
        }

        [Fact]
        public void VoteIsStoredOnceAndItsRepeatIsAConflict()
        {
            Theme theme = LoadTheme("miverelGlobal");
            Vote(theme, MoodValue.Good);
            // lastVote changes from 0 once the backend has answered the post.
            Until(() => theme.lastVote != 0);

            Mood sent = app.Moods.GetLastMoodForTheme(theme);
            Assert.Equal(theme.lastVote, sent.timestamp);
            Assert.Equal(app.User.UserId, sent.userId);

            // The same vote sent again, as PostPendingMoods would after a lost answer.
            HttpStatusCode? again = null;
            // The stored mood is posted again unchanged, with the same user and timestamp.
            SKBackendAPI.Instance.PostMood(-1, sent, (id, code, response, header) => again = code);
            Until(() => again != null);
            Assert.Equal(HttpStatusCode.Conflict, again);
        }

        [Fact]
        public void EvaluationsFollowTheVote()
        {
            // A default place in Dresden, used for the location evaluation.
            app.General.UpdateDefaultGeolocation(51.05f, 13.74f);
            Theme theme = LoadTheme("miverelGlobal");
            Vote(theme, MoodValue.SuperBad);
            Until(() => app.Evaluations.GetEvaluation("miverelGlobal") != null);

            var evaluations = app.Evaluations.GetEvaluation("miverelGlobal").evaluations;
            Assert.Equal(new[] { EvaluationType.all, EvaluationType.location }, evaluations.Select(e => e.evaluationType).ToArray());
            // Each user's latest vote: seed users 1 (Good) and 2 (Bad), the new user SuperBad; nearby only
            // user 1 and the new user voted with a position.
            var all = JsonConvert.DeserializeObject<MoodTimeLineEntry>(evaluations[0].data);
            var near = JsonConvert.DeserializeObject<MoodTimeLineEntry>(evaluations[1].data);
            // The counts include the new user's vote; the position-based evaluation counts two
            // voters.
            Assert.Equal(new[] { 0, 1, 0, 0, 1, 1 }, all.moods);
            Assert.Equal(3, all.moodCount);
            Assert.Equal(2, near.moodCount);
            Assert.Equal(3f, near.mood);
        }

        [Fact]
        public void UserIsCreatedAndItsTagsComeBackFromTheBackend()
        {
            app.User.CreateUser();
            Until(() => app.User.UserId != 0);
            // The id is 3 because seed users 1 and 2 already exist.
            Assert.Equal(3, app.User.UserId);

            var changes = new Changes();
            app.User.Subscribe(changes);
            var tags = new List<int> { 2, 4 };
            app.User.UpdateUserTags(tags);
            // One change at once, one when the backend's copy has been fetched after the PUT.
            Until(() => changes.count >= 2);
            // After the fetch, Tags holds the backend's copy, a new list equal to the one passed
            // in.
            Assert.NotSame(tags, app.User.Tags);
            Assert.Equal(tags, app.User.Tags);
        }

        [Fact]
        public void GroupCodeAddsTheGroupWithItsThemesAndPresetFillsItsAccess()
        {
            string name = null;
            // The group code is id, dash, token: 7-NBTK11OK gives group 7 with token NBTK11OK, as
            // asserted below. LoadGroup returns true when the load has started.
            Assert.True(app.Groups.LoadGroup("7-NBTK11OK", (ok, token, groupName, _) => name = groupName));
            Until(() => app.Themes.MyThemes().Count == 3);
            Assert.Equal("Bürgerforum Nord", name);
            Assert.Equal(new[] { "miverelGlobal", "buergerforumNord", "hafenHamburg" }, Codes(app.Themes.MyThemes()));

            app.Groups.UpdateLocalGroups();
            Until(() => app.Groups.GetGroup(7).clusters != null && app.Groups.GetGroup(1).clusters != null);
            Assert.Equal("NBTK11OK", app.Groups.GetGroup(7).token);
            // The group's clusters come in the backend's order, not in the order of My themes.
            Assert.Equal(new[] { "buergerforumNord", "hafenHamburg", "miverelGlobal" }, app.Groups.GetGroup(7).clusters.Select(c => c.code));
            Assert.Equal(3, app.Groups.GetGroup(1).clusters.Count);
        }

        [Fact]
        public void UserTagsOfAGroupComeWithTheirCollections()
        {
            // As UserTagsController reads them.
            UserTags tags = null;
            // The group is the last argument, so the request is made for group 1's tags.
            SKBackendAPI.Instance.GetUserTags(-1, (id, code, response, header) => tags = response.FromJson<UserTags>(), app.Groups.GetGroup(1));
            Until(() => tags != null);

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, tags.userTags.Select(t => t.id));
            // Tags without attributes have null there; others carry a JSON collection that is
            // parsed a second time.
            Assert.Null(tags.userTags[0].attributes);
            var age = tags.userTags[2].attributes.FromJson<UserTagCollection>();
            Assert.Equal("Alter", age.name);
            Assert.Equal((1, 1, 1), (age.collection, age.min, age.max));
        }

        [Fact]
        public void ImageIsLoadedDecodedAndSaved()
        {
            // The image is removed both from memory and from disk, so the request must go to the
            // backend.
            ImageCache.Instance.cache.RemoveAll(i => i.id == 2);
            string file = Path.Combine(app.General.DataPath, "images", "2.png");
            if (File.Exists(file)) File.Delete(file);

            Sprite sprite = null;
            string other = null;
            // Null means the image is not cached yet. The second request for the same id gets its
            // own callback with its own code.
            Assert.Null(ImageCache.Instance.RequestImage("miverelGlobal", 2, (code, id, s) => sprite = s));
            Assert.Null(ImageCache.Instance.RequestImage("klimaBerlin", 2, (code, id, s) => other = code)); // another row, same image
            Until(() => sprite != null && other != null);
            Assert.Equal("klimaBerlin", other);
            // Width 32 shows that the PNG answer was decoded into a texture.
            Assert.Equal(32, sprite.texture.width);
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void NewsAreCountedAfterTheThemesLastNewsTime()
        {
            string newsUrl = ApplicationConfig.Instance.NewsUrl;
            // The news address is built from the server's base URL, as Conf does it; the finally
            // block restores the static value for later tests.
            ApplicationConfig.Instance.NewsUrl = server.BaseUrl.Replace("/skBackend/api/v1", "/data:ajax-json/ask");
            try
            {
                Theme theme = LoadTheme("miverelGlobal");
                // Only news after this Unix time count; the backend has 2 of them for
                // miverelGlobal.
                theme.lastDorsUpdateTimestamp = 1705000000;
                app.Themes.RequestNewsForTheme(theme);
                Until(() => app.Themes.GetTheme("miverelGlobal").numberOfNews != 0);
                Assert.Equal(2, app.Themes.GetTheme("miverelGlobal").numberOfNews);
            }
            finally
            {
                ApplicationConfig.Instance.NewsUrl = newsUrl;
            }
        }
    }
}
