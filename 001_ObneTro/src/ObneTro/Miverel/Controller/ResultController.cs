/*
 * Subscribes to the evaluation store at Start and rebuilds every row from scratch on each change
 * notification, so rows are never reused. Each evaluation of the active theme becomes a clone of
 * the row template, filled with its head and data in order of position. Data that parses as mood
 * counts fills the row's emoji shares instead of plain text. OnDestroy tolerates a missing
 * singleton or store at teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using MiverelApplication.Utility;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel.Controller
{
    /// <summary>
    /// Shows the evaluations of the active theme as rows cloned from a template, renewed whenever
    /// the evaluations change.
    /// </summary>
    public class ResultController : MonoBehaviour, ElbeNo.Pattern.IObserverListener
    {
        public GameObject rowTemplate;
        public GameObject content;

        /// <summary>
        /// Holds every clone made by Refresh, so Clear destroys exactly these and leaves the
        /// template untouched.
        /// </summary>
        private readonly List<GameObject> rows = new List<GameObject>();

        private void Start()
        {
            MonoBehaviorSingleton<ApplicationUtility>.Instance.Evaluations.Subscribe(this);
            // Initial fill, since no change notification arrives for evaluations already present
            // at Start.
            Refresh();
        }

        private void OnDestroy()
        {
            MonoBehaviorSingleton<ApplicationUtility>.Instance?.Evaluations?.UnSubscribe(this);
        }

        public void ObserverChanged(object source)
        {
            Refresh();
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so old rows may still sit under content
        /// while Refresh adds the new ones.
        /// </summary>
        public void Clear()
        {
            foreach (GameObject row in rows)
            {
                Destroy(row);
            }
            rows.Clear();
        }

        private void Refresh()
        {
            Clear();
            ApplicationUtility application = MonoBehaviorSingleton<ApplicationUtility>.Instance;
            Theme theme = application.Themes.ActiveTheme;
            // With no active theme, or no evaluation for its code, the list stays empty because
            // Clear already ran.
            EvaluationSet set = theme == null ? null : application.Evaluations.GetEvaluation(theme.code);
            if (set == null)
            {
                return;
            }
            // OrderBy is stable, so evaluations with equal position keep their stored order.
            foreach (Evaluation evaluation in set.evaluations.OrderBy(e => e.position))
            {
                GameObject row = Instantiate(rowTemplate, content.transform, false);
                // The template needs a child named "Head" carrying a Text.
                row.transform.Find("Head").GetComponent<Text>().text = evaluation.head;
                ShowData(row, evaluation.data);
                row.SetActive(true);
                rows.Add(row);
            }
        }

        /// <summary>
        /// Data holding mood counts (moodCount, moods per MoodValue, mean mood) shows the number of
        /// votes, each mood's share on the row's ResultEmoji "Mood0".."Mood5" and the marker on the
        /// mean mood; any other data is shown as it is.
        /// </summary>
        private void ShowData(GameObject row, string data)
        {
            Text dataText = row.transform.Find("Data").GetComponent<Text>();
            MoodTimeLineEntry entry = null;
            try
            {
                // Malformed JSON throws and is swallowed here, leaving entry null so the data
                // falls back to plain text below.
                entry = JsonConvert.DeserializeObject<MoodTimeLineEntry>(data);
            }
            catch (Exception)
            {
            }
            if (entry?.moodCount == null || entry.moods == null)
            {
                dataText.text = data;
                return;
            }
            dataText.text = entry.moodCount + " Stimmen";
            for (int i = 0; i < entry.moods.Length; i++)
            {
                // An index without a matching MoodN child is skipped, so more moods than emojis is
                // tolerated.
                ResultEmoji emoji = row.transform.Find("Mood" + i)?.GetComponent<ResultEmoji>();
                if (emoji == null)
                {
                    continue;
                }
                // The float cast keeps the share fractional: moodCount 10 and moods[2] = 3 gives
                // 0.3. A count of 0 shows 0 instead of dividing by zero.
                emoji.SetValue(entry.moodCount > 0 ? (float)entry.moods[i] / entry.moodCount.Value : 0f);
                // The marker goes to the index nearest the mean, so 1.6 marks Mood2. Math.Round
                // rounds halves to even, so 2.5 also marks Mood2.
                emoji.setMarker(entry.mood != null && i == (int)Math.Round(entry.mood.Value));
            }
        }
    }
}
