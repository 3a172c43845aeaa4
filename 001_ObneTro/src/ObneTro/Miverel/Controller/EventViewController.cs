using UnityEngine;
using UnityEngine.UI;
using MiverelApplication.Utility;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel.Controller
{
    /// <summary>
    /// The event view: the theme's name and description, and the emoji to vote on it.
    /// </summary>
    public class EventViewController : MonoBehaviour
    {
        public Text nameText;
        public Text descriptionText;
        public Emoji emoji;

        /// <summary>
        /// The emoji gets the theme's code and shows the last mood voted for it, or the first mood
        /// when there is none.
        /// </summary>
        public void ShowEvent(Theme theme)
        {
            Logging.Log("EventViewController: Show theme " + theme.code + ".");
            nameText.text = theme.name;
            descriptionText.text = theme.description;

            Mood lastMood = MonoBehaviorSingleton<ApplicationUtility>.Instance.Moods.GetLastMoodForTheme(theme);
            emoji.ClusterCode = theme.code;
            emoji.CurrentMood = lastMood == null ? 0 : (int)lastMood.mood;
        }
    }
}
