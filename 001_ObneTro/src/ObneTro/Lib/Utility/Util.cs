/*
 * Collects unrelated helpers: JSON array parsing through a wrapper object, URL parameter lookup,
 * RectTransform sizing, Base64 image to Sprite, list joining, time-of-day windows for
 * notifications, Unix time conversion and text file loading. Several of them catch their own
 * exceptions, log them and return null, zero or a sentinel instead of throwing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Json;


namespace ObneTro.Lib.Utility
{
    public class Util
    {
        /// <summary>
        /// The field name array must match the "array" key that GetJsonArray wraps around its
        /// input.
        /// </summary>
        [Serializable]
        private class Wrapper<T>
        {
            public T[] array;
        }

        public static T[] GetJsonArray<T>(string json)
        {
            // For example, "[1,2]" becomes { "array": [1,2]}, which parses into a Wrapper whose
            // array field holds the elements.
            String jsonData = "{ \"array\": " + json + "}";
            var wrapper = Json.FromJson<Wrapper<T>>(jsonData);

            return wrapper.array;

        }
        /// <summary>
        /// Extract the value of a specific url parameter.
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="parameterName">Name of the url paraemeter</param>
        /// <returns></returns>
        public static String GetParameterValueFromUrl(String url, String parameterName)
        {

            // Null or empty inputs return null with a warning instead of throwing.
            if (String.IsNullOrEmpty(url) || String.IsNullOrEmpty(parameterName))
            {
                Logging.LogWarning("Util: GetParemeterValue, url or parameterName is null or empty");
                return null;

            }
            try
            {
                String[] urlSplit = url.Split('?');

                if (urlSplit.Length < 2)
                {
                    Logging.LogWarning("Util: GetParemeterValue, no Parameter");
                    return null;
                }

                // Only the text between the first and any second '?' is searched. Values are not
                // URL-decoded and a '#' fragment is not cut off, so "a?x=1#top" gives "1#top".
                String[] parameterSplit = urlSplit[1].Split('&');

                foreach (String s in parameterSplit)
                {

                    String[] keyValue = s.Split('=');

                    // Pairs with no '=' or with more than one, such as "t=a=b", are skipped; the
                    // first matching pair wins.
                    if (keyValue.Length == 2 && keyValue[0] == parameterName)
                    {
                        return keyValue[1];
                    }
                }

                Logging.LogWarning("Util: No Parameter with name " + parameterName + " found in Url: " + url);
                return null;

            }
            catch (Exception e)
            {
                Logging.LogError("Util: GetParameterValueFromUrl failed.");
                Logging.LogException(e);
                return null;

            }

        }

        public static Vector2 SizeOfRectTransform(RectTransform rectTransform)
        {
            try
            {
                Single height = 0.0f;
                Single width = 0.0f;
                if (rectTransform == null)
                {
                    return new Vector2(width, height);
                }

                // The anchor span is scaled by the full screen size, not the parent rect. For
                // example, anchors 0 to 0.5 on a 1080 px screen with sizeDelta.y of -20 give 520.
                height = (Screen.height * (rectTransform.anchorMax.y - rectTransform.anchorMin.y)) + rectTransform.sizeDelta.y;
                width = (Screen.width * (rectTransform.anchorMax.x - rectTransform.anchorMin.x)) + rectTransform.sizeDelta.x;

                return new Vector2(width, height);

            }
            catch (Exception e)
            {
                Logging.LogError("Util: SizeOfRectTransform() failed.");
                Logging.LogException(e);
                return new Vector2(0.0f, 0.0f);
            }
        }

        public static Sprite Base64ToSprite(String base64CodedImage)
        {

            // LoadImage replaces the 1 by 1 size with the decoded image's dimensions; invalid
            // Base64 throws a FormatException that is not caught here.
            Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            texture.LoadImage(Convert.FromBase64String(base64CodedImage));

            // Uses the full texture rect with the pivot at its centre.
            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f,
                texture.width, texture.height), new Vector2(0.5f, 0.5f));

            return sprite;
        }

        public static String ListToString<T>(List<T> list)
        {

            // Because the value starts as null, an empty list returns null rather than "", while
            // [1,2,3] gives "1, 2, 3".
            String value = null;
            int index = 0;
            foreach (var item in list)
            {
                value += item.ToString();
                // The counter keeps a separator from following the last item.
                if (index != list.Count - 1)
                {
                    value += ", ";
                }
                index++;
            }
            return value;

        }
        public static Boolean IsTimeOfDayBetween(DateTime time, TimeSpan startTime, TimeSpan endTime)
        {

            // Equal bounds mean the whole day matches.
            if (endTime == startTime)
            {
                return true;
            }
            else if (endTime < startTime)
            {
                // An end before the start means the window wraps past midnight: 22:00 to 06:00
                // matches 23:30 and 05:00 but not 12:00. Both bounds are inclusive.
                return time.TimeOfDay <= endTime ||
                    time.TimeOfDay >= startTime;
            }
            else
            {
                return time.TimeOfDay >= startTime &&
                    time.TimeOfDay <= endTime;
            }
        }

        /// <summary>
        /// nextRequestedTime is a delay in seconds from now, and the result is a delay in seconds
        /// too.
        /// </summary>
        public static int GetValidNotificationTime(int nextRequestedTime){
            Logging.Log("Util:Check if resquest with notfication at " + DateTime.Now.AddSeconds(nextRequestedTime).ToShortTimeString()+" is valid.");

            TimeSpan start = new TimeSpan(09, 0, 0); //9 o'clock
            TimeSpan end = new TimeSpan(20, 0, 0); //20 o'clock

            // The delay is kept as it is when now plus the delay falls between 09:00 and 20:00
            // inclusive.
            if (IsTimeOfDayBetween(DateTime.Now.AddSeconds(nextRequestedTime),start,end))
            {
                Logging.Log("Util: Resquest is valid."); 
                return nextRequestedTime;
            }else{
                Logging.Log("Util: Resquest is out of valid time, send it to the next possible time.");
                // Otherwise the delay runs to 09:00 of the next day, even before 09:00. At 21:00 a
                // 600 s request becomes 43200 s; at 02:00 it becomes 111600 s.
                double nextTime = (DateTime.Now.AddDays(1).Date.AddHours(9)-DateTime.Now).TotalSeconds;

                Logging.Log("Util: NextTime is "+ DateTime.Now.AddSeconds(nextTime).ToShortTimeString() + " at " + DateTime.Now.AddSeconds(nextTime).ToShortDateString());


                return (int)nextTime;
            }

        }

        /// <summary>
        /// Return the seconds between 1.1.1970 and now.
        /// </summary>
        /// <returns>unix time</returns>
        public static long GetUnixTime()
        {

            try
            {

                // Measured from the UTC epoch and truncated to whole seconds by the long cast.
                DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                TimeSpan diff = DateTime.UtcNow - origin;

                return (long)diff.TotalSeconds;

            }
            catch (Exception e)
            {
                Logging.LogError("Util: GetUnixTime() failed.");
                Logging.LogException(e);
                return -1;

            }
        }

        /// <summary>
        /// Return TimeStamp from unix time.
        /// </summary>
        /// <param name="value">unix time</param>
        /// <returns>TimeStamp</returns>
        public static DateTime FromUnixTime(long value)
        {
            try
            {
                DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                // The result is in UTC; a value outside the DateTime range throws, is caught and
                // gives DateTime.MinValue.
                return origin.AddSeconds(value);

            }
            catch (Exception e)
            {
                Logging.LogError("Util: FromUnixTime() failed.");
                Logging.LogException(e);
                return DateTime.MinValue;

            }
        }

        public static Boolean HasURLParameter(String URL)
        {
            if (String.IsNullOrEmpty(URL))
            {
                Logging.Log("Util: URL is null or empty.");
                return false;
            }

            // True as soon as a '?' appears anywhere, even with nothing after it.
            if (URL.IndexOf('?') == -1)
            {
                return false;
            }else{
                return true;
            }

        }

        /// <summary>
        /// Load a Textfile from a path.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>null if file isn't available. </returns>
        public static String LoadTextFile(String path)
        {
            try
            {
                Logging.Log("Util: Load file: " + path);
                // A missing file and a read failure both return null; only the log text differs.
                if (System.IO.File.Exists(path))
                {
                    Logging.Log("Util: File found.");
                    using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(fs))
                    {
                        return reader.ReadToEnd();

                    }


                }
                else
                {
                    Logging.LogError("Util: File: " + path + " not found.");
                    return null;
                }


            }
            catch (Exception e)
            {
                Logging.LogError("Util: Load file " + path + " failed");
                Logging.LogException(e);

                return null;
            }
        }

        public enum Direction
        {
            /// <summary>
            /// Zero makes Unknown the value of an unset Direction, and Top to Left follow as 1 to
            /// 4.
            /// </summary>
            Unknown = 0,
            Top,
            Right,
            Bottom,
            Left
        }
    }
}
