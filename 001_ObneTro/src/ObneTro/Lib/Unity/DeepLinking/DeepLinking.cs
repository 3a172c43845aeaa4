using System.Collections.Generic;
using UnityEngine;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;

namespace ObneTro.Lib.Unity.DeepLinking
{
    /// <summary>
    /// Keeps the last deep link the app was opened with and passes each new one to the
    /// subscribed observers.
    /// </summary>
    public class DeepLinking : MonoBehaviorSingleton<DeepLinking>
    {
        private string link;
        private readonly List<IDeepLinkingObserver> observers = new List<IDeepLinkingObserver>();

        private void Awake()
        {
            // A cold start by link brings it in absoluteURL; links while running come as events.
            if (!string.IsNullOrEmpty(Application.absoluteURL))
            {
                link = Application.absoluteURL;
            }
            Application.deepLinkActivated += LinkActivated;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Application.deepLinkActivated -= LinkActivated;
        }

        public string Get()
        {
            return link;
        }

        public void Subscribe(IDeepLinkingObserver observer)
        {
            if (!observers.Contains(observer))
            {
                observers.Add(observer);
            }
        }

        private void LinkActivated(string url)
        {
            Logging.Log("DeepLinking: Received link " + url + ".");
            link = url;
            foreach (IDeepLinkingObserver observer in observers.ToArray())
            {
                observer.DeeplinkReceived(url);
            }
        }
    }
}
