/*
 * Each test reinstalls and restarts the app through the host, waits for the main screen, then
 * opens a theme and drives the emoji, result rows, share action and pending-vote queue. The static
 * accessors look objects up in the live scene on every call, so they always read the current
 * screen. Several tests point the backend at a free port with no listener or at a local
 * HttpListener to control what the app receives.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ObneTro.Host;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using ObneTro.Miverel.Application.Utility;
using TwitterKit.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>Voting: show a theme, vote with the emoji, see the results, share; through the host's main scene.</summary>
    [Collection("App")]
    public class VotingTests : AppConsoleTests
    {
        static readonly Vector2 Size = new Vector2(0, 600); // one drag step: 600 * 0.35 / 6 = 35

        /// <summary>
        /// The fixture is handed to the shared console base, which supplies url, App, Host and
        /// Output.
        /// </summary>
        public VotingTests(BackendFixture backend) : base(backend) { }

        static ApplicationController Controller => Object.FindObjectOfType<ApplicationController>();
        static Emoji Emoji => GameObject.Find("Emoji").GetComponent<Emoji>();
        static string NavigationBar => App.Text("NavigationBar/Main/TextBtn/Text");
        static MoodsState Moods => App.State.moods;
        static Mood LastMood(string code) => App.Utility.Moods.GetLastMoodForTheme(App.Utility.Themes.GetTheme(code));
        /// <summary>
        /// Fill of the countdown ring: half after 0.25 s of a vote countdown, zero once it is over.
        /// </summary>
        static float Ring => GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount;

        /// <summary>The shown result row with this head, null when there is none.</summary>
        static Transform Row(string head) => Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.name == "Head" && t.text == head)?.transform.parent;
        /// <summary>
        /// Gives null when no row has that head, so tests can wait until a result appears.
        /// </summary>
        static string Result(string head) => Row(head)?.Find("Data").GetComponent<Text>().text;

        /// <summary>A later start (how-to done) on the main screen, then the theme shown by typed input.</summary>
        static void StartAt(string url, string code, Action beforeStart = null)
        {
            App.Install(url);
            // Runs after install and before restart, so anything it saves is what the restarted
            // app loads.
            beforeStart?.Invoke();
            App.Restart();
            // Waiting for a known theme, and not only the main title, makes sure the theme list
            // has loaded before a code is sent.
            Assert.True(App.Until(() => NavigationBar == "MIVEREL WELTWEIT" && App.Utility.Themes.GetTheme("stadtfestDresden") != null));
            // Sent as a host command, as typed input would be, instead of calling the controller
            // directly.
            Host.Execute("send ApplicationController ShowEventController " + code);
        }

        [Fact]
        public void ShowTheme_StoredAtOnce_UnknownLoadedThenShown_RefusedEndsInSearch()
        {
            StartAt(url, "klimaBerlin", () =>
            {
                // A stored Bad vote is why the emoji opens on mood 4 (Bad is index 4, see the mood
                // index test).
                Moods.themes.Add(new MoodLogEntry { clusterCode = "klimaBerlin", moods = { new Mood { clusterCode = "klimaBerlin", mood = MoodValue.Bad } } });
                App.Utility.Save();
            });

            Assert.Equal("KLIMA BERLIN", NavigationBar);
            Assert.Equal("Stimmung zur Klimapolitik in Berlin.", App.Text("EventView/Description"));
            Assert.Equal(("klimaBerlin", 4), (Emoji.ClusterCode, Emoji.CurrentMood));
            Assert.NotNull(GameObject.Find("MarkerLine/Marker4"));
            Assert.True(App.Until(() => Result("Alle Stimmen") != null && Result("In deiner Nähe") != null)); // asked with the location

            // With the theme removed from state, showing it must request it from the backend,
            // which the log line proves.
            App.State.themes.themes.RemoveAll(t => t.code == "stadtfestDresden");
            Controller.ShowEventController("stadtfestDresden");
            Assert.Contains("ThemesUtility: Request the following theme from the backend: stadtfestDresden", Output);
            Assert.True(App.Until(() => NavigationBar == "STADTFEST DRESDEN" && App.Text("EventView/Name") == "Stadtfest Dresden"));
            Assert.True(App.Until(() => Result("Alle Stimmen") != null && App.Utility.Evaluations.GetEvaluation("stadtfestDresden") != null));

            Controller.ShowEventController("Klima"); // the backend knows no such theme
            Assert.True(App.Until(() => GameObject.Find("SearchView/Content") != null && Host.Texts().Any(t => t.Contains("/SearchView/") && t.EndsWith(": Klima Berlin"))));
            Assert.Null(GameObject.Find("EventView"));

            // No server listens on a fresh free port, so the next theme gets no stats and only the
            // cleared rows stay.
            App.Utility.Backend.UpdateExternalUrl($"http://127.0.0.1:{TestEnvironment.FreePort()}/skBackend/api/v1"); // no stats come
            Host.Execute("send ApplicationController ShowEventController hafenHamburg");
            Assert.Equal(("HAFENGEBURTSTAG", null), (NavigationBar, Result("Alle Stimmen"))); // the old results are gone
        }

        [Fact]
        public void Vote_DragCountsDownPostsWithLocation_OkSetsLastVoteMovesThemeUpAsksStatsAndTurns()
        {
            StartAt(url, "hafenHamburg");
            Assert.True(App.Until(() => Result("Alle Stimmen") != null));
            // The row reads like "N Stimmen", so the number is the first word.
            int votes = int.Parse(Result("Alle Stimmen").Split(' ')[0]);
            Assert.NotEqual("hafenHamburg", App.State.themes.my.Themes[0]);
            var emoji = Emoji;

            // Each sample moves 40, more than the 35 of one step, so each sample shifts the mood
            // by one step.
            emoji.InputStart(new Vector2(0, 300), Size);
            emoji.InputIsMovingDynamic(new Vector2(0, 260), Size);
            emoji.InputIsMovingDynamic(new Vector2(0, 220), Size);
            emoji.InputFinished(new Vector2(0, 220), Size);
            Assert.Equal(2, emoji.CurrentMood);
            Assert.NotNull(GameObject.Find("EventView/CancelLog"));
            // One 0.25 s frame fills the ring to half; the next 0.3 s frame takes the countdown
            // past its end and the vote is posted.
            Host.Frames(1, 0.25f);
            Assert.Equal(0.5f, Ring, 3);
            Host.Frames(1, 0.3f);

            // All four must hold together: queue empty, lastVote set, one more vote counted, and
            // the emoji turned back to 360 degrees.
            Assert.True(App.Until(() => Moods.sendPendingMoods.Count == 0 && App.Utility.Themes.GetTheme("hafenHamburg").lastVote > 0
                && Result("Alle Stimmen") == votes + 1 + " Stimmen" && Math.Abs(emoji.transform.localEulerAngles.x - 360) < 0.01));
            var mood = LastMood("hafenHamburg");
            // Index 2 is posted as NeutralGood, with the host's location attached.
            Assert.Equal((MoodValue.NeutralGood, 53.55f, 9.99f), (mood.mood, mood.latitude.Value, mood.longitude.Value));
            Assert.Equal("hafenHamburg", App.State.themes.my.Themes[0]);
            Assert.Equal(0, Ring);
            Assert.NotNull(GameObject.Find("EventView/Share"));
        }

        [Fact]
        public void Share_CardImageAndTextToTheComposer_LoginFirst_ThemeNotStoredComposesNothing()
        {
            // Logged out first, so sharing has to log in before anything is composed.
            Twitter.LogOut();
            StartAt(url, "buergerforumNord");
            Host.Execute("click EventView/Share");

            string image = Path.Combine(App.Utility.General.DataPath, "twitterTempImg.png");
            // The first four bytes are the PNG signature, so a real image was written.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(image).Take(4));
            // Carriage returns are trimmed so exact line comparison works on either line ending.
            string[] lines = Output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            // The composer lines are checked only after the login line, which proves login comes
            // first.
            int login = Array.IndexOf(lines, "Twitter.LogIn: miverel");
            Assert.True(login >= 0);
            Assert.Equal(new[]
            {
                "Twitter.Compose: image=file://" + image,
                "Twitter.Compose: text=Meine Stimmung zu #bürgerforumnord habe ich mit #MiverelKawsay geteilt. https://twitter.example/forumnord",
                "Twitter.Compose: hashtags=",
            }, lines.Skip(login + 1).Where(l => l.StartsWith("Twitter.")).Take(3));

            // An unknown theme must compose nothing: still exactly one text line, plus the
            // not-found message.
            Controller.Share(0, "gibtEsNicht");
            Assert.Single(Output.Split('\n'), l => l.StartsWith("Twitter.Compose: text="));
            Assert.Contains("The theme with the code gibtEsNicht could not be found locally", Output);
        }

        [Theory]
        [InlineData(0, MoodValue.SuperGood, MoodEntry.SupperHappy, "twitter-card-image-6b")]
        [InlineData(1, MoodValue.Good, MoodEntry.Happy, "twitter-card-image-5b")]
        [InlineData(2, MoodValue.NeutralGood, MoodEntry.Neutral, "twitter-card-image-4b")]
        [InlineData(3, MoodValue.NeutralBad, MoodEntry.Curious, "twitter-card-image-3b")]
        [InlineData(4, MoodValue.Bad, MoodEntry.Unhappy, "twitter-card-image-2b")]
        [InlineData(5, MoodValue.SuperBad, MoodEntry.VeryUnhappy, "twitter-card-image-1b")]
        public void MoodIndex_IsTheMoodValuePostedAndTheMoodEntryOfTheCardImage(int index, MoodValue value, MoodEntry entry, string image)
        {
            StartAt(url, "klimaBerlin");
            // Setting the mood from outside starts the same countdown a drag would.
            Host.Execute("send Emoji ChangeEmojiExternal " + index);
            // 0.6 s is past the countdown, so the vote is posted.
            Host.Frames(1, 0.6f);

            Assert.True(App.Until(() => LastMood("klimaBerlin") != null && Moods.sendPendingMoods.Count == 0));
            Assert.Equal(value, LastMood("klimaBerlin").mood);
            // The mood index equals the MoodEntry value, which picks the card image; for example,
            // index 0 is SupperHappy with image 6b.
            Assert.Equal(entry, (MoodEntry)index);
            Controller.Share(index, "klimaBerlin");
            Assert.Contains($"Share {image} (", Output);
        }

        [Theory]
        [InlineData("336", 2)] // up one step (more than 35): the better mood
        [InlineData("334", 3)] // less than a step
        [InlineData("264", 4)]
        [InlineData("318,336", 2)] // samples add up
        [InlineData("450", 2)] // one step per sample at most
        public void Drag_OneMoodPerStepOfAThirdOfTheHeightOverSix(string samples, int mood)
        {
            // Worked steps from 300 with step 35: 336 is +36, up one step to 2; 334 is +34, no
            // change; 264 is -36, down to 4; 318 then 336 adds +18 and +18, which is 36, giving 2;
            // 450 is +150 but still only one step, giving 2.
            StartAt(url, "klimaBerlin");
            var emoji = Emoji;
            // Starting from 3 leaves room to move one step either way.
            emoji.CurrentMood = 3;

            emoji.InputStart(new Vector2(0, 300), Size);
            foreach (string y in samples.Split(','))
                emoji.InputIsMovingDynamic(new Vector2(0, float.Parse(y)), Size);

            Assert.Equal(mood, emoji.CurrentMood);
        }

        [Theory]
        [InlineData("cancel")]
        [InlineData("tap")]
        [InlineData("no theme code")]
        public void NoVote_CancelledCountdown_ReleaseWherePressed_NoThemeCode(string kind)
        {
            StartAt(url, "klimaBerlin");
            var emoji = Emoji;
            if (kind == "tap")
            {
                emoji.InputStart(new Vector2(0, 300), Size);
                // Released where pressed: no movement, so no vote.
                emoji.InputFinished(new Vector2(0, 300), Size);
            }
            else
            {
                // Without a theme code, the countdown has nothing to post to.
                if (kind == "no theme code") emoji.ClusterCode = null;
                emoji.ChangeEmojiExternal(2);
                // 0.2 s is before the countdown ends, so the cancel click still catches it.
                Host.Frames(1, 0.2f);
                if (kind == "cancel") Host.Execute("click EventView/CancelLog");
            }
            // A full second of frames, well past any countdown, shows that nothing is posted late.
            Host.Frames(5, 0.2f);

            Assert.Null(LastMood("klimaBerlin"));
            Assert.Empty(Moods.sendPendingMoods);
            Assert.Null(GameObject.Find("EventView/CancelLog"));
            Assert.NotNull(GameObject.Find("EventView/Share"));
        }

        [Fact]
        public void PendingVotes_ErrorKeptAndSentAtNextStart_InOrder_OkAnd409Dropped()
        {
            StartAt(url, "klimaBerlin");
            // The refused connection makes the post fail, so the vote stays queued and lastVote
            // stays 0.
            App.Utility.Backend.UpdateExternalUrl($"http://127.0.0.1:{TestEnvironment.FreePort()}/skBackend/api/v1");
            Host.Execute("send Emoji ChangeEmojiExternal 1");
            Host.Frames(1, 0.6f);
            Host.Execute(""); // the refused connection answers at once
            Assert.Equal(("klimaBerlin", 0L), (Moods.sendPendingMoods.Single().clusterCode, App.Utility.Themes.GetTheme("klimaBerlin").lastVote));
            // Local helper for queue entries with a theme code, a user and a timestamp.
            Mood Pending(string code, int user = 0, long time = 1) => new Mood { clusterCode = code, userId = user, timestamp = time };
            // Inserted at the front so the test can check that the original order is kept when the
            // queue is replayed.
            Moods.sendPendingMoods.Insert(0, Pending("mensaElbtal")); // 403: the key does not open it
            Moods.sendPendingMoods.Add(Pending("miverelGlobal", 1, 1700001000)); // 409: the seed holds this vote
            Moods.sendPendingMoods.Add(Pending("gibtEsNicht")); // 404
            // After quit and restart, the queue read back at start is sent in order to the real
            // backend.
            Host.Execute("quit");

            App.Restart();

            // klimaBerlin succeeds and the 409 entry is dropped too; only the 403 and 404 entries
            // remain, still in their original order.
            Assert.True(App.Until(() => Moods.sendPendingMoods.Count == 2));
            Assert.Equal(new[] { "mensaElbtal", "gibtEsNicht" }, Moods.sendPendingMoods.Select(m => m.clusterCode));
        }

        [Fact]
        public void Stats_IdentifierHeadPlusType_PositionInAnswer_UnknownTypeKept_OneSetPerTheme()
        {
            var listener = new HttpListener();
            int port = TestEnvironment.FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed, which ends the background
                    // thread.
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    bool stats = context.Request.Url.AbsolutePath.EndsWith("/moodStats");
                    // The first entry's data is itself a JSON string: mean 1.2, 4 votes, spread
                    // 1,2,1,0,0,0 over the six moods.
                    byte[] body = Encoding.UTF8.GetBytes(stats ? "[{\"head\":\"Stimmung\",\"type\":\"all\",\"data\":\"{\\\"mood\\\":1.2,\\\"moodCount\\\":4,\\\"moods\\\":[1,2,1,0,0,0]}\"},"
                        + "{\"head\":\"Verlauf\",\"type\":\"Timeline\",\"data\":\"bald\"}]" : "{}");
                    context.Response.StatusCode = stats ? 200 : 404;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                StartAt(url, "miverelGlobal");
                // Switched after startup, so only the next theme's requests reach this server.
                App.Utility.Backend.UpdateExternalUrl($"http://127.0.0.1:{port}/skBackend/api/v1");
                Host.Execute("send ApplicationController ShowEventController klimaBerlin");

                // Waiting for the second row also means the first row has been drawn.
                Assert.True(App.Until(() => Result("Verlauf") == "bald"));
                var set = App.Utility.Evaluations.GetEvaluation("klimaBerlin");
                // Identifier is head plus type ("Stimmung" + "all"), position is the index in the
                // answer, and the unknown Timeline type is kept as unknown.
                Assert.Equal(new[] { ("Stimmungall", 0, EvaluationType.all), ("VerlaufTimeline", 1, EvaluationType.unknown) },
                    set.evaluations.Select(e => (e.identifier, e.position, e.evaluationType)));
                Assert.Equal("4 Stimmen", Result("Stimmung"));
                var row = Row("Stimmung");
                // Mood1 holds 2 of the 4 votes, which is 50.00%.
                Assert.Equal("50.00%", row.Find("Mood1/Text").GetComponent<Text>().text);
                // The mean 1.2 marks Mood1 and not Mood2; Mood3 has 0 votes and is hidden.
                Assert.Equal((true, false, false), (row.Find("Mood1/Marker").gameObject.activeSelf, row.Find("Mood2/Marker").gameObject.activeSelf,
                    row.Find("Mood3").gameObject.activeSelf)); // the marker on the mean mood; no votes: hidden

                Host.Execute("send ApplicationController ShowEventController klimaBerlin");
                // Showing the theme again fetches a new set that replaces the old one instead of
                // being added.
                Assert.True(App.Until(() => App.Utility.Evaluations.GetEvaluation("klimaBerlin") != set));
                Assert.Single(App.State.evaluations.evaluations, e => e.clusterCode == "klimaBerlin");
            }
            finally
            {
                // Closing stops the listener even when an assert fails, and lets the server thread
                // exit.
                listener.Close();
            }
        }
    }
}
