/*
 * Keeps the moods a user has posted, grouped per theme, in the shared MoodsState, along with a
 * queue of moods whose upload is not yet confirmed, and notifies observers on each change.
 * PostMood waits for a location fix, then records the mood both in the queue and in its theme's
 * log before sending it. An OK or Conflict reply dequeues it, and only OK also updates the theme's
 * last vote, its place in the my list and its evaluations. Any other reply leaves it queued for
 * PostPendingMoods to resend. Queue entries are matched by timestamp and cluster code, log entries
 * within a theme by timestamp alone.
 */
using System;
using ElbeNo.Pattern;
using System.Collections.Generic;
using System.Linq;
using ObneTro.Miverel.Application.State;
using ObneTro.Miverel.Backend;
using ObneTro.Lib.Utility;
using ObneTro.Lib.Unity;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Unity.Services.GeoLocation;
using Log = ObneTro.Lib.Unity.Log;

namespace ObneTro.Miverel.Application.Utility
{
    public class MoodsUtility : AbstractStateUtility
    {
        /// <summary>
        /// The state's own moods object, so each change made here is a change to the application
        /// state that the observer watches.
        /// </summary>
        private readonly MoodsState moods;

        public MoodsUtility(MiverelApplication.State.ApplicationState state) : base(state)
        {
            moods = state.moods;
        }

        /// <summary>
        /// Creates the observer over the moods state on first use and reuses it afterwards.
        /// </summary>
        protected override Observer Observer()
        {
            return observer ?? (observer = new Observer(moods));
        }

        public void PostMood(MoodValue moodValue, Theme theme)
        {
            Log.Logging.Log(this, "Post mood for theme: " + theme.name);
            
            // The timestamp doubles as the mood's identity: together with the cluster code it
            // finds the queue entry, and within a theme's log it alone decides whether the mood is
            // already there.
            var mood = new Mood
                       {
                           timestamp = Util.GetUnixTime(),
                           mood = moodValue,
                           clusterCode = theme.code,
                           userId = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.User.UserId
                       };

            // Nothing is stored or sent until the location callback runs, so a query that never
            // answers leaves no trace of the mood.
            GeoLocationService.Instance.Query(-1, (id, latitude, longitude) =>
                                                  {
                                                      mood.latitude = latitude;
                                                      mood.longitude = longitude;
                                                      
                                                      // Queued before the upload so that a reply other
                                                      // than OK or Conflict, or no reply at all, leaves
                                                      // the mood to be resent by PostPendingMoods; both
                                                      // calls notify observers.
                                                      AddPendingMood(mood);
                                                      AddMood(mood);

                                                      SKBackendAPI.Instance.PostMood(-1, mood, (postMoodId, code, response, header) =>
                                                                                                    {
                                                                                                        if (code == System.Net.HttpStatusCode.OK)
                                                                                                        {
                                                                                                            RemovePendingMood(mood);
                                                                                                            
                                                                                                            // The local timestamp of the mood, not anything from
                                                                                                            // the response, becomes the theme's last vote.
                                                                                                            MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Themes.SetLastVoteForTheme(mood.clusterCode, mood.timestamp);
                                                                                                            MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Themes.MoveThemeInMyListToTop(mood.clusterCode);
                                                                                                            MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Evaluations.RequestEvaluationsForTheme(theme);
                                                                                                        }

                                                                                                        // Conflict only dequeues; the mood stays in the
                                                                                                        // theme log, but last vote, list order and
                                                                                                        // evaluations are left as they were.
                                                                                                        if (code == System.Net.HttpStatusCode.Conflict)
                                                                                                        {
                                                                                                            RemovePendingMood(mood);
                                                                                                        }
                                                                                                    });
                                                  });
        }

        /// <summary>
        /// Sends queued moods one at a time starting at index. On success the item is removed
        /// and the same index now holds the next one, so index is not advanced; on failure index
        /// moves on, leaving the failed mood queued.
        /// </summary>
        public void PostPendingMoods(int index)
        {
            // Recursion stops when index passes the end of the queue, including an empty queue.
            if (index < moods.sendPendingMoods.Count)
            {
                SKBackendAPI.Instance.PostMood(-1, moods.sendPendingMoods[index], (postMoodId, code, response, header) =>
                                                                               {
                                                                                   // Conflict counts as delivered here just as in
                                                                                   // PostMood, so such a mood leaves the queue instead
                                                                                   // of being retried.
                                                                                   if (code == System.Net.HttpStatusCode.OK || code == System.Net.HttpStatusCode.Conflict)
                                                                                   {
                                                                                       // The mood is read from the queue again when the
                                                                                       // reply arrives and removed by its timestamp and
                                                                                       // cluster code.
                                                                                       RemovePendingMood(moods.sendPendingMoods[index]);
                                                                                       PostPendingMoods(index);
                                                                                   }
                                                                                   else
                                                                                   {
                                                                                       PostPendingMoods(index + 1);
                                                                                   }
                                                                               });
            }
        }

        /// <summary>
        /// Returns the last mood in insertion order, which need not have the greatest timestamp;
        /// null when the theme has no log or its log is empty.
        /// </summary>
        public Mood GetLastMoodForTheme(Theme theme)
        {
            MoodLogEntry log = moods.themes.Find(t => t.clusterCode == theme.code);
            
            if (log == null)
            {
                return null;
            }

            return log.moods.LastOrDefault();
        }

        /// <summary>
        /// Returns the stored list itself, so changes made to it change the state without notifying
        /// observers; null when the theme has no log.
        /// </summary>
        public List<Mood> GetAllMoodsForTheme(Theme theme)
        {
            return moods.themes.Find(t => t.clusterCode == theme.code)?.moods;
        }

        /// <summary>
        /// Each mood goes through AddMood, so moods already logged with the same timestamp are
        /// skipped and observers are notified once per mood; an empty list notifies no one.
        /// </summary>
        public void AddMoodsFromMoodLogEntry(List<MoodLogEntry> entries)
        {
            foreach (var entry in entries)
            {
                foreach (var mood in entry.moods)
                {
                    AddMood(mood);
                }
            }
        }

        /// <summary>
        /// Creates a log for a theme on its first mood; later moods are appended only if no mood in
        /// that log has the same timestamp, so two moods for one theme with equal timestamps leave
        /// one entry. Observers are notified even when nothing was added.
        /// </summary>
        private void AddMood(Mood mood)
        {
            MoodLogEntry moodLog = moods.themes.Find(t => t.clusterCode == mood.clusterCode);
            
            if (moodLog == null)
            {
                moods.themes.Add(new MoodLogEntry
                                 {
                                     clusterCode = mood.clusterCode,
                                     moods = new List<Mood>(new[] { mood })
                                 });
            }
            else
            {
                var localMood = moodLog.moods.Find(m => m.timestamp == mood.timestamp);
                
                if (localMood == null)
                {
                    moodLog.moods.Add(mood);
                }
            }
            
            NotifyObservers();
        }

        /// <summary>
        /// Adds each mood through AddMood, with one notification per mood.
        /// </summary>
        private void AddMoods(List<Mood> newMoods)
        {
            foreach (Mood mood in newMoods)
            {
                AddMood(mood);
            }
        }

        /// <summary>
        /// A mood already queued with the same timestamp and cluster code is not added twice;
        /// observers are notified either way.
        /// </summary>
        private void AddPendingMood(Mood mood)
        {
            if (moods.sendPendingMoods.Find(x => x.timestamp == mood.timestamp && x.clusterCode == mood.clusterCode) == null)
            {
                moods.sendPendingMoods.Add(mood);
            }
            
            NotifyObservers();
        }

        /// <summary>
        /// Notifies observers, like AddPendingMood.
        /// </summary>
        private void RemovePendingMood(Mood mood)
        {
            // Matches by value rather than by reference, so a copy of a queued mood removes it
            // too; the queue is left as it is when no entry matches.
            Mood pendingMood = moods.sendPendingMoods.Find(x => x.timestamp == mood.timestamp && x.clusterCode == mood.clusterCode);
            
            if (pendingMood != null)
            {
                moods.sendPendingMoods.Remove(pendingMood);
            }

            NotifyObservers();
        }
    }
}
