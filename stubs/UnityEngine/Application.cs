// Stand-in for Unity's Application, Debug, Time, Screen and their enums: not Unity.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        /// <summary>WindowsPlayer unless set (the setter is stand-in only, for tests).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Always false in this stub; Unity gives true when running inside the Editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// Fixed to German here, whereas Unity reports the language of the operating system.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.German;
        public static string absoluteURL { get; set; } = "";

        /// <summary>LocalApplicationData + "Low/obnetro GmbH/MIVEREL KAWSAY" (created when missing).</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low", "obnetro GmbH", "MIVEREL KAWSAY");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static event Action<string> deepLinkActivated;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>Stand-in only: the app is opened by the link url (sets absoluteURL, raises deepLinkActivated).</summary>
        public static void RaiseDeepLink(string url)
        {
            absoluteURL = url;
            deepLinkActivated?.Invoke(url);
        }

        /// <summary>
        /// Only prints the url; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Application.OpenURL: " + url);

        /// <summary>OnApplicationQuit to every live behaviour, then the frame loop ends (PlayerLoop.IsRunning false).</summary>
        public static void Quit()
        {
            foreach (var b in Engine.LiveBehaviours()) Engine.Call(b, "OnApplicationQuit");
            PlayerLoop.IsRunning = false;
        }

        [ThreadStatic] static bool inLogHandler;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (inLogHandler) return;
            inLogHandler = true;
            try { logMessageReceivedThreaded?.Invoke(condition, stackTrace, type); }
            catch (Exception e) { Console.WriteLine("Log handler failed: " + e); }
            finally { inLogHandler = false; }
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;

        static void Write(string prefix, object message, LogType type)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(prefix + text);
            // Log handlers always get an empty stack trace here, whereas Unity passes the trace of
            // the logging call.
            Application.RaiseLog(text, "", type);
        }

        public static void Log(object message) => Write("", message, LogType.Log);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write("Warning: ", message, LogType.Warning);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write("Error: ", message, LogType.Error);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception);
            Application.RaiseLog($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed to 1080 by 1920 in this stub; Unity reports the current screen size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }
}
