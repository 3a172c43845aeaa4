using MiverelApplication.Utility;
using TwitterKit.Unity;
using UnityEngine;
using ObneTro.Lib.Unity.Log;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel
{
    /// <summary>
    /// Singleton that shares tweets. It stores the last composer arguments so they can be used
    /// again once login completes.
    /// </summary>
    public class TwitterController
    {
        #region PROPERTIES

        private static TwitterController instance;

        private string imageUri;

        private string text;

        private string[] hashtags;
        #endregion

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static TwitterController Instance
        {
            get
            {
                if (instance == null)
                {
                    // Twitter must be inintalized before any Twitter action occurs
                    Twitter.Init();
                    instance = new TwitterController();
                }

                return instance;
            }
        }

        /// <summary>
        /// Start twitter login process
        /// </summary>
        private void StartLogin()
        {
            // An existing session is reused; login is only started when none exists.
            TwitterSession session = Twitter.Session;
            if (session == null)
            {
                Twitter.LogIn(LoginComplete, LoginFailure);
            }
            else
            {
                LoginComplete(session);
            }
        }

        /// <summary>
        /// Callback of successful login
        /// </summary>
        private void LoginComplete(TwitterSession twitterSession)
        {
            // A null session sends nothing. The fields hold the arguments of the last
            // StartComposer call.
            if (twitterSession != null)
            {
                StartComposer(imageUri, text, hashtags);
            }
        }

        /// <summary>
        /// CallBack of login failure
        /// </summary>
        /// <param name="error">Api Error class</param>
        static void LoginFailure(ApiError error)
        {
            // Static because it only logs and needs no instance state.
            Logging.LogError("code=" + error.code + " msg=" + error.message);
        }

        /// <summary>
        /// A Twitter composer allows users to compose, preview and send a Tweet with an image and text, 
        /// does not use custom storyboards and provides a controller that can be instantiated with: 
        /// image, text, hash tags, and urls
        /// 
        /// </summary>
        public void StartComposer(string imageUri, string text, string[] hashtags = null)
        {
            this.hashtags = hashtags;
            this.imageUri = imageUri;
            this.text = text;

            // With no image given, a screenshot is used. CaptureScreenshot writes the file at the
            // end of the current frame, and on mobile a relative name is saved under
            // persistentDataPath.
            if (string.IsNullOrEmpty(imageUri))
            {
                ScreenCapture.CaptureScreenshot("Screenshot.png");
                Logging.Log("Screenshot location=" + UnityEngine.Application.persistentDataPath + "/Screenshot.png");
                // Stored in the field too, so the same screenshot is used when the composer
                // resumes after login.
                imageUri = "file://" + UnityEngine.Application.persistentDataPath + "/Screenshot.png";
                this.imageUri = imageUri;
            }

            Tweet(imageUri, text, hashtags);
        }

        /// <summary>
        /// A Twitter composer allows users to compose, preview and send a Tweet with text, 
        /// does not use custom storyboards and provides a controller that can be instantiated with: 
        /// text, hash tags, and urls
        /// 
        /// </summary>
        public void StartComposer(string text, string[] hashtags = null)
        {
            this.hashtags = hashtags;
            // Cleared so an image from an earlier call is not reused.
            this.imageUri = null;
            this.text = text;

            Tweet(imageUri, text, hashtags);
        }

        /// <summary>
        /// With the stored arguments you start the twitter composer view where the user can configure the Tweet and send it
        /// </summary>
        private void Tweet(string imageUri, string text, string[] hashtags = null)
        {
            // Without a session this returns after starting login. LoginComplete then calls
            // StartComposer with the stored fields.
            if (Twitter.Session == null)
            {
                StartLogin();
                return;
            }

            // Success, failure and cancel callbacks only log; nothing is reported to the caller.
            Twitter.Compose
                (
                    Twitter.Session,
                    imageUri,
                    text,
                    hashtags,
                    (tweetResult) =>
                        {
                            Logging.Log("Tweet Success, tweetId = " + tweetResult);
                        },
                    (error) =>
                        {
                            Logging.Log("Tweet Failed " + error.message);
                        },
                    () =>
                    {
                        Logging.Log("Compose cancelled");
                    }
                );
        }
    }
}
