using System;
using System.Collections;
using System.IO;
using System.Linq;
using ObneTro.Miverel.Notifications.SK;
using ObneTro.Miverel.Controller;
using MiverelApplication.Utility;
using ObneTro.Miverel.Application.State;

using ObneTro.Lib.Utility.Url;
using ObneTro.Lib.Unity.DeepLinking;
using ObneTro.Lib.Unity.Components.Multilanguage;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Unity.UI.ViewController;
using ObneTro.Lib.Unity.Log;

using UnityEngine;
using UnityEngine.UI;

namespace ObneTro.Miverel
{
    /// <summary>
    /// Main controller, inits other controller and communication.
    /// This class should be able to be deleted and no one should have
    /// a reference to it.
    /// This class should only contain Unity-relevant API handling
    /// and UI element references with its functions.
    /// </summary>
    public class ApplicationController : MonoBehaviorSingleton<ApplicationController>, IDeepLinkingObserver
    {
        public ClusterListController clusterListController;
        public ResultController resultController;
        public ViewControllerManager viewControllerManager;
        public GameObject navigationBar;
        public GameObject helpPopup;

        private Text navigationbarText;


        /// <summary>
        /// Clears the browser cache, shows the defined start view
        /// and starts the background updates.
        /// </summary>
        private void Start()
        {
            // The order matters. ShowStartView reads Settings.StartTheme for the EVENT case, and
            // OpenStartTheme then clears it. Swapping the two calls would leave the EVENT start
            // view with no theme.
            InAppBrowser.ClearCache();
            ShowStartView();
            OpenStartTheme();

            // This runs once, five seconds after start. It does not repeat.
            Invoke(nameof(CheckForUpdates), 5);

            // post pending moods on start
            ApplicationUtility.Instance.Moods.PostPendingMoods(0);

            // Once subscribed, deep links go through DeeplinkReceived into CodeScanned, the same
            // path a scanned QR code takes.
            DeepLinking.Instance.Subscribe(this);

            ApplicationUtility.Instance.Themes.UpdateCurrentThemes();
            ApplicationUtility.Instance.Themes.UpdateNearbyThemes();
        }

        /// <summary>
        /// Shows the configured start view if theme has information,
        /// or fallbacks to showing the global event.
        /// </summary>
        private void ShowStartView()
        {
            // Show global theme first then the configured view
            ShowEventController("miverelGlobal");

            // The global theme is already showing at this point, so a start view that fails to
            // show still leaves a theme on screen.
            StartView start = ApplicationUtility.Instance.Settings.StartView;

            if (start == StartView.EVENT)
            {
                // If this theme is not stored locally, ShowEventController hands it to AddCode,
                // which loads it asynchronously.
                ShowEventController(ApplicationUtility.Instance.Settings.StartTheme);
            }
            else if (start == StartView.NEARBY)
            {
                // The second number is a view index inside controller 3. ShowSearchView (0),
                // ShowTagView (1) and ShowCurrentTheme (5) use the same indices, so keep them
                // aligned if the view order changes.
                ShowViewController(3, 2);
            }
            else if (start == StartView.POPULAR)
            {
                ShowViewController(3, 3);
            }
            else if (start == StartView.SCAN)
            {
                SceneMgr.OpenScene("003-ScanQrCode");
            }
            else if (start == StartView.HELP)
            {
                // This goes through the menu handler, so its exception logging also applies here.
                MenuBtnPressed((int) MenuAction.HELP);
            }
            else if (start == StartView.THEMES)
            {
                ShowViewController(3, 4);
            }
            else if (start == StartView.SEARCH)
            {
                ShowViewController(3, 0);
            }
            else
            {
                ShowEventController("miverelGlobal");
            }
        }

        /// <summary>
        /// News is only requested when the News setting is on. Local groups are updated every time.
        /// </summary>
        private void CheckForUpdates()
        {
            if (ApplicationUtility.Instance.Settings.News)
            {
                ApplicationUtility.Instance.Themes.RequestNewsForAllThemes();
            }
            ApplicationUtility.Instance.Groups.UpdateLocalGroups();
        }

        /// <summary>
        /// Method all buttons are connected to.
        /// </summary>
        /// <param name="id">Button id</param>
        public void MenuBtnPressed(int id)
        {
            Logging.Log($"ApplicationController: Menu button with id {id} pressed");
            try
            {
                // Ids are compared against MenuAction values, and an id without a case does
                // nothing. Exceptions are logged and not rethrown, so a failing action does not
                // escape the button callback.
                switch (id)
                {
                    case (int) MenuAction.EVENTS:
                        ShowEventController("miverelGlobal");
                        break;

                    case (int) MenuAction.SEARCH:
                        ShowViewController(3, 4);
                        break;

                    case (int) MenuAction.SCAN:
                        SceneMgr.OpenScene("003-ScanQrCode");
                        break;

                    case (int) MenuAction.SHARE:
                        SceneMgr.OpenScene("007-ShareApp");
                        break;

                    case (int) MenuAction.ABOUT:
                        ShowAppBrowser(MultilanguageManager.Instance.GetTextForKey("ML_URL_FACTS"),
                                       MultilanguageManager.Instance.GetTextForKey("ML_BROWSER_FACTS_HEADER"), false);
                        break;

                    case (int) MenuAction.HELP:
                        ShowHelpPopUp();
                        break;

                    case (int) MenuAction.IMPRINT:
                        ShowAppBrowser(MultilanguageManager.Instance.GetTextForKey("ML_URL_IMPRINT"),
                                       MultilanguageManager.Instance.GetTextForKey("ML_MENU_IMPRESSUM"), false);
                        break;

                    case (int) MenuAction.SETTINGS:
                        ShowCurrentTheme();
                        SceneMgr.OpenScene("004-UserSettings");
                        break;
                }
            }
            catch (Exception e)
            {
                Logging.LogError("ApplicationController: MenuBtnPressed failed");
                Logging.LogException(e);
            }
        }

        /// <summary>
        /// A paused mobile app can be killed without further callbacks, so the pause handler also
        /// saves.
        /// </summary>
        private void OnApplicationQuit()
        {

            LogFile.Instance.WriteLog();
            ApplicationUtility.Instance.Save();
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Logging.Log(this, "Application pausing ...");
                ApplicationUtility.Instance.Save();
                LogFile.Instance.WriteLog();
                
            }
            else
            {   
                Logging.Log(this, "Application returning ...");
                // OpenStartTheme only acts when StartTheme is non-empty. It clears the value
                // afterwards, so the same theme is not reopened on every resume.
                if (MiverelNotificationManager.EvaluateNotificationData())
                {
                    OpenStartTheme();
                }
                // The default notification is recreated on each resume with the current reminder
                // setting.
                MiverelNotificationManager.CreateDefaultNotification(ApplicationUtility.Instance.Settings.Reminders);
            }
        }

        /// <summary>
        /// Share the app on Twitter
        /// </summary>
        public void Share(int currentMood, string clusterCode)
        {
            Theme theme = ApplicationUtility.Instance.Themes.GetTheme(clusterCode);
            // Without a local theme nothing is composed, because the text needs the theme name.
            if (theme == null)
            {
                Logging.LogError(this, $"The theme with the code {clusterCode} could not be found locally");
                return;
            }

            Texture2D currentShareImage = null;
            // The mapping runs from SupperHappy to image 6b down to VeryUnhappy to image 1b.
            switch (currentMood)
            {
                case (int) MoodEntry.SupperHappy:
                    currentShareImage = Resources.Load("Images/TwitterImages/twitter-card-image-6b") as Texture2D;
                    break;
                case (int) MoodEntry.Happy:
                    currentShareImage = Resources.Load("Images/TwitterImages/twitter-card-image-5b") as Texture2D;
                    break;
                case (int) MoodEntry.Neutral:
                    currentShareImage = Resources.Load("Images/TwitterImages/twitter-card-image-4b") as Texture2D;
                    break;
                case (int) MoodEntry.Curious:
                    currentShareImage = Resources.Load("Images/TwitterImages/twitter-card-image-3b") as Texture2D;
                    break;
                case (int) MoodEntry.Unhappy:
                    currentShareImage = Resources.Load("Images/TwitterImages/twitter-card-image-2b") as Texture2D;
                    break;
                case (int) MoodEntry.VeryUnhappy:
                    currentShareImage = Resources.Load("Images/TwitterImages/twitter-card-image-1b") as Texture2D;
                    break;
            }

            string url = "";
            if (!string.IsNullOrEmpty(theme.twitterUrl))
            {
                url = theme.twitterUrl;
            }

            string twitterImagePath = Path.Combine(ApplicationUtility.Instance.General.DataPath, "twitterTempImg.png");
            File.WriteAllBytes(twitterImagePath, currentShareImage.EncodeToPNG());
            Logging.Log(this, $"Share {currentShareImage} {url}");

            // The theme name is lowercased and all whitespace is removed so it reads as one word.
            // For example, "Summer Fest" becomes "summerfest". The URL after the space is empty
            // when the theme has no twitterUrl.
            string text = MultilanguageManager.Instance.GetTextForKey("ML_TWITTER_DEFAULT_TEXT_1") +
                          System.Text.RegularExpressions.Regex.Replace(theme.name.ToLower(), @"\s+", "") +
                          MultilanguageManager.Instance.GetTextForKey("ML_TWITTER_DEFAULT_TEXT_2") + " " + url;

            // No separate hashtags are passed. The theme word is already part of the text.
            string[] hashtags = { };
            TwitterController.Instance.StartComposer("file://" + twitterImagePath, text, hashtags);
        }

        /// <summary>
        /// Shows the search view explicit.
        /// </summary>
        public void ShowSearchView()
        {
            ShowViewController(3, 0);
        }

        /// <summary>
        /// Shows the tag view explicit.
        /// </summary>
        public void ShowTagView()
        {
            ShowViewController(3, 1);
        }

        /// <summary>
        /// Shows an Event-View with the given event-code.
        /// Includes requesting the event details and news,
        /// if not already done.
        /// </summary>
        /// <param name="code">Event code</param>
        public void ShowEventController(string code)
        {
            try
            {
                // An unknown code goes to AddCode, which calls back here once the theme exists.
                // This does not loop as long as GetTheme agrees in both places.
                Theme theme = ApplicationUtility.Instance.Themes.GetTheme(code);
                if (theme == null)
                {
                    AddCode(code, null);
                    return;
                }

                // The active theme is updated before the event view is filled with it.
                ApplicationUtility.Instance.Themes.UpdateActiveTheme(theme);

                SetNavBarText(theme.name);
                viewControllerManager.GetViewController(3).GetComponent<EventViewController>().ShowEvent(theme);
                viewControllerManager.ShowViewController(3, 5);
                // Old results are cleared before stats are requested for the new theme. A delay of
                // 0 still defers the request past the current frame.
                resultController.Clear();
                StartCoroutine(QueryStatsForEvent(theme, 0));
            }
            catch (Exception e)
            {
                Logging.LogError(this, $"ApplicationController: Show event controller failed: {code}");
                Logging.LogException(e);
            }
        }


        /// <summary>
        /// Open scanner scene
        /// </summary>
        public void ShowScanner()
        {
            SceneMgr.OpenScene("003-ScanQrCode");
        }

        /// <summary>
        /// Shows a view controller with its default view.
        /// </summary>
        /// <param name="id">View controller id</param>
        public void ShowViewController(int id)
        {
            // Calls with a single argument bind to this overload rather than to the one with the
            // optional parameter.
            ShowViewController(id, 0);
        }

        /// <summary>
        /// Shows a view controller and hides all others explicit.
        /// </summary>
        /// <param name="id">View controller id</param>
        public void ShowViewController(int id, int view = 0)
        {
            Logging.Log($"ApplicationController: Show view controller: {id}");
            try
            {
                // Only ids 2, 3 and 4 do anything. Id 4 ignores the view argument and always shows
                // view 0.
                switch (id)
                {
                    case 3:
                        viewControllerManager.ShowViewController(3, view);
                        break;

                    case 2:
                        viewControllerManager.ShowViewController(2, view);
                        break;

                    case 4:
                        viewControllerManager.ShowViewController(4, 0);
                        break;
                }
            }
            catch (Exception e)
            {
                Logging.LogError("ApplicationController: ShowViewController failed.");
                Logging.LogException(e);
            }
        }

        /// <summary>
        /// Shows the given URL in the in-app-browser plugin if available
        /// or opens the URL in the system's own browser. Presets the title
        /// of the browser with the given text.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="pageTitle"></param>
        /// <param name="urlAsPageTitle"></param>
        public void ShowAppBrowser(string url, string pageTitle, bool urlAsPageTitle)
        {
            Logging.Log("Open in Browser: " + url);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            if (url.StartsWith("ext:"))
            {
                url = url.Substring(4);
                if (url.StartsWith("//"))
                {
                    url = "https:" + url;
                }

                UnityEngine.Application.OpenURL(url);
                return;
            }

            if (url.StartsWith("//"))
            {
                url = "https:" + url;
            }

            // The in-app browser is only used on iOS and Android. The editor and desktop builds
            // use the system browser.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer ||
                UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                // On these platforms pageTitle must not be null, because it is uppercased.
                InAppBrowser.DisplayOptions options = new InAppBrowser.DisplayOptions
                {
                    displayURLAsPageTitle = urlAsPageTitle,
                    backButtonText = MultilanguageManager.Instance.GetTextForKey("ML_BROWSER_BACK_BUTTON"),
                    barBackgroundColor = "#DEE6E9",
                    textColor = "#323232",
                    pageTitle = pageTitle.ToUpper(),
                    pinchAndZoomEnabled = true
                };
                InAppBrowser.OpenURL(url, options);
            }
            else
            {
                UnityEngine.Application.OpenURL(url);
            }
        }

        /// <summary>
        /// Coroutine to start stat request with a delay.
        /// </summary>
        /// <param name="theme"></param>
        /// <param name="delay"></param>
        private IEnumerator QueryStatsForEvent(Theme theme, float delay)
        {
            yield return new WaitForSeconds(delay);
            ApplicationUtility.Instance.Evaluations.RequestEvaluationsForTheme(theme);
        }

        /// <summary>
        /// Forces the app to close.
        /// </summary>
        public void ForceCloseApp()
        {
            DialogPopUp popup = new DialogPopUp
            {
                Head = MultilanguageManager.Instance.GetTextForKey("ML_CLOSE_APP_HEADER"),
                Body = MultilanguageManager.Instance.GetTextForKey("ML_CLOSE_APP_BODY")
            };
            // The app quits only if the user picks the exit action. The other action just closes
            // the dialog.
            popup.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_EXIT"), UnityEngine.Application.Quit);
            popup.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_NEXT"), () => { });
            popup.Show();
        }

        /// <summary>
        /// Shows the help-popup.
        /// </summary>
        public void ShowHelpPopUp()
        {
            Logging.Log("ApplicationController: Show help popup.");
            helpPopup.SetActive(true);
        }

        /// <summary>
        /// Hides the help-popup.
        /// </summary>
        public void HideHelpPopUp()
        {
            Logging.Log("ApplicationController: Hide help popup");
            helpPopup.SetActive(false);
        }

        /// <summary>
        /// Current event navigation button action.
        /// </summary>
        public void ShowCurrentTheme()
        {
            ShowViewController(3, 5);
        }

        /// <summary>
        /// Sets the visual text in the navigation bar.
        /// </summary>
        /// <param name="text">The text to show in uppercase.</param>
        private void SetNavBarText(string text)
        {
            // The child path Main/TextBtn/Text must exist under navigationBar, and the lookup is
            // repeated on every call. The text argument must not be null.
            navigationbarText = navigationBar.transform.Find("Main").Find("TextBtn").Find("Text").GetComponent<Text>();
            navigationbarText.text = text.ToUpper();
        }

        /// <summary>
        /// Callback from scan-result. This is also called when the user gets deep-linked into the app.
        /// </summary>
        /// <param name="inputString">The scanned string.</param>
        public void CodeScanned(string inputString)
        {
            Logging.Log(this, "Scan successful, with the following data: " + inputString);
            // Only links with this prefix are treated as app links. Everything else gets the
            // failure popup and, if enabled, a search for the raw string.
            if (inputString.StartsWith("https://resources.mood-app.example"))
            {
                string clusterCode = UrlUtil.GetParameterValue(inputString,"code");
                string group = UrlUtil.GetParameterValue(inputString, "group");

                if (!string.IsNullOrEmpty(group))
                {
                    // The code is passed with the last dash-separated part of the group, e.g.
                    // "a-b-c" gives "c". A group-only link still returns here without showing the
                    // failure popup.
                    ApplicationUtility.Instance.Groups.LoadGroup(group);
                    if (!string.IsNullOrEmpty(clusterCode))
                    {
                        AddCode(clusterCode, group.Split('-').Last());
                    }
                    return;
                }

                // A link with the prefix but neither parameter falls through to the failure
                // handling below.
                if (!string.IsNullOrEmpty(clusterCode))
                {
                    AddCode(clusterCode);
                    return;
                }
            }

            // the qr code was not valid for the app at all, show the popup and make a search with the result
            ShowScanFailurePopup();
            
            // stop everything if search is not enabled
            if (!ApplicationUtility.Instance.Settings.ShowSearch)
            {
                return;
            }
            ShowViewController(3, 0);

            // if the start list view has a search controller delegate the search the content to that 
            if (FindObjectOfType<SearchController>() != null)
            {
                FindObjectOfType<SearchController>().Search(inputString);
            }
        }

        /// <summary>
        /// Displays an alert that says the qr-code doesn't seem to belong to the app.
        /// </summary>
        private void ShowScanFailurePopup()
        {
            DialogPopUp popup = new DialogPopUp
            {
                Head = "QR-Code scannen fehlgeschlagen",
                Body = "Der QR-Code scheint nicht zu unserer App zu gehören, falls doch versuchen Sie es bitte erneut."
            };

            popup.AddAction("Ok", () =>
            {
            });
            popup.Show();
        }

        /// <summary>
        /// Handles the scan process.
        /// </summary>
        public void AddCode(string code, string group = null)
        {
            // An existing theme is shown immediately. Otherwise it is loaded asynchronously,
            // ReceivedDataForNewEvent is called afterwards, and the group is passed through.
            if (ApplicationUtility.Instance.Themes.GetTheme(code) != null)
            {
                Logging.Log(this, "Can't add theme with code " + code + " because it already exists, show it now.");
                ShowEventController(code);
                return;
            }

            ApplicationUtility.Instance.Themes.LoadTheme(code, ReceivedDataForNewEvent, group);
        }

        /// <summary>
        /// Callback from scanner process.
        /// </summary>
        /// <param name="code">Cluster code which was loaded</param>
        private void ReceivedDataForNewEvent(string code)
        {
            try
            {
                Theme theme = ApplicationUtility.Instance.Themes.GetTheme(code);

                if (theme != null)
                {
                    Logging.Log("ApplicationController: Event wit code " + code + " init, show event view.");
                    ShowEventController(theme.code);
                }
                else
                {
                    ShowViewController(3, 0);
                    if (FindObjectOfType<SearchController>() != null)
                    {
                        FindObjectOfType<SearchController>().Search(code);
                    }

                    Logging.LogWarning($"ApplicationController: No data for clusterCode {code}.");
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                // Any failure falls back to the default view of controller 3.
                ShowViewController(3);
            }
        }

        /// <summary>
        /// Forwards swipe left action to current viewController.
        /// </summary>
        public void SwipeLeft()
        {
            // CurrentViewController must be set before a swipe arrives.
            viewControllerManager.CurrentViewController.ShowNextView();
        }

        /// <summary>
        /// Forwards swipe right action to current viewController.
        /// </summary>
        public void SwipeRight()
        {
            viewControllerManager.CurrentViewController.ShowPreviousView();
        }

        /// <summary>
        /// Opens the start theme if this feature is enabled.
        /// </summary>
        public void OpenStartTheme()
        {
            if (!string.IsNullOrEmpty(ApplicationUtility.Instance.Settings.StartTheme))
            {
                Logging.Log(this, "Start theme is: " + ApplicationUtility.Instance.Settings.StartTheme);
                AddCode(ApplicationUtility.Instance.Settings.StartTheme);
                // Clearing the value makes the start theme a one-time action.
                ApplicationUtility.Instance.Settings.StartTheme = null;
            }
        }

        /// <summary>
        /// Opens a link into the app. Thi is needed when the user opens
        /// a link from within the app's in-app browser.
        /// </summary>
        /// <param name="url"></param>
        public void OpenEvent(string url)
        {
            Logging.Log("Open: " + url);
            string code = UrlUtil.GetParameterValue(url, "code");
            AddCode(code);
            // The browser is closed after the theme load has been started.
            InAppBrowser.CloseBrowser();
        }

        public void DeeplinkReceived(string link)
        {
            // Empty links are ignored. All others are handled exactly like a scanned code.
            if (!string.IsNullOrEmpty(link))
            {
                CodeScanned(link);
            }
        }
    }
}
