// Stand-in for the TwitterKit for Unity plugin (sign-in and composer print what they are asked): not TwitterKit.
using System;

namespace TwitterKit.Unity
{
    public class TwitterSession
    {
    }

    public class ApiError
    {
        public int code;
        public string message;
    }

    public static class Twitter
    {
        public static TwitterSession Session { get; private set; }

        public static void Init() => Console.WriteLine("Twitter.Init");

        /// <summary>Signs in at once: a session for the stand-in user.</summary>
        public static void LogIn(Action<TwitterSession> successCallback, Action<ApiError> failureCallback)
        {
            Session = new TwitterSession();
            Console.WriteLine("Twitter.LogIn: miverel");
            successCallback?.Invoke(Session);
        }

        public static void LogOut() => Session = null;

        /// <summary>Prints image, text and hashtags and reports success (failure without a session).</summary>
        public static void Compose(TwitterSession session, string imageUri, string text, string[] hashtags,
            Action<string> successCallback, Action<ApiError> failureCallback, Action cancelCallback)
        {
            if (session == null)
            {
                failureCallback?.Invoke(new ApiError { code = 89, message = "Invalid or expired token." });
                return;
            }
            Console.WriteLine("Twitter.Compose: image=" + imageUri);
            Console.WriteLine("Twitter.Compose: text=" + text);
            Console.WriteLine("Twitter.Compose: hashtags=" + string.Join(" ", hashtags ?? new string[0]));
            successCallback?.Invoke("1");
        }
    }
}
