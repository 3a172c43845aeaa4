/*
 * Builds REST request URLs for the app backend and passes each one, with a key string and the
 * caller's request identifier, to the shared WebService, which reports back through the callback.
 * A lazily created singleton sets up shared state on its first read: a thread culture with '.'
 * decimals, the certificate validation callback and the cached appId/lang query string that every
 * request except the news one includes. Base URLs come from the configured backend at call time,
 * and GetKey derives the key from all stored group tokens or from one given code. Instance must be
 * read before any request so that the default parameters exist.
 */
using MiverelApplication.Utility;
using UnityEngine;
using ObneTro.Miverel.Application.State;
using ObneTro.Lib.Utility.Crypt;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Service.WebService;
using System.Net;
using System;
using ObneTro.Lib.Unity.Json;
using ObneTro.Lib.Utility;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ObneTro.Miverel
{
    public class SKBackendAPI
    {
        /// <summary>
        /// The setup inside runs once, on the first read, and the culture change applies only to
        /// the thread making that read.
        /// </summary>
        public static SKBackendAPI Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SKBackendAPI();

                    // Workaround for German, French and Russian locale which use a ',' instead
                    // of an '.' for decimal separator
                    System.Globalization.CultureInfo ci = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                    // Floats and doubles later concatenated into URLs, such as latitude 48.5, then
                    // print as "48.5" rather than "48,5" on the calling thread.
                    ci.NumberFormat.NumberDecimalSeparator = ".";
                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;

                    // Every HTTPS request made through WebService is checked by
                    // ValidateServerCertificate from here on.
                    WebService.Instance.SetServerCertificateValidationCallback(ValidateServerCertificate);
                    // Cached in a static field once; systemLanguage prints its enum name, so a
                    // result looks like "appId=7&lang=German".
                    defaultParameter = string.Format("appId={0}&lang={1}", ApplicationUtility.Instance.Settings.AppId, UnityEngine.Application.systemLanguage);
                }

                return instance;
            }
        }

        /// <summary>
        /// Builds a path-style URL with no query string, e.g. code abc and timestamp 0 give
        /// ".../code-abc/lasttime-0/".
        /// </summary>
        public void GetNewsForTheme(int id, Theme theme, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            // This request goes to the news host of conf.ini (NewsUrl) rather than the configured
            // backend, and it sends no key.
            string url = string.Format("{0}/code-{1}/lasttime-{2}/", ApplicationConfig.Instance.NewsUrl, theme.code, theme.lastDorsUpdateTimestamp);

            Logging.Log(this, string.Format("Request new news for {0} with timestamp {1}", theme.name, theme.lastDorsUpdateTimestamp));
            WebService.Instance.Start(url, RestRequest.GET, "application/json", null, null, null, null, callback, id);
        }

        /// <summary>
        /// The library switch happens before data.ToJson() runs inside the Start arguments, so the
        /// body is written by Json.NET; afterwards the setting is set to Unity's JSON, not restored
        /// to whatever it was before.
        /// </summary>
        public void PostMood(int id, Mood data, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Json.usedLibrary = JsonLibrary.NEWTONSOFT_JSON;

            string url = this.GetWriteURL() + MOOD + "?" + GetDefaultParameter();
            Logging.Log("SKBackenAPI: Post Mood to url: " + url);

            WebService.Instance.Start(url, RestRequest.POST, "application/json", GetKey(), "", null, data.ToJson(), callback, id);

            Json.usedLibrary = JsonLibrary.UNITY_JSON;
        }

        /// <summary>
        /// Passes a null callback to the full overload.
        /// </summary>
        public void PostMood(int id, Mood data)
        {
            PostMood(id, data, null);
        }

        /// <summary>
        /// Requests the same /cluster list as GetThemes, but the key is hashed from this one group
        /// code instead of all stored group tokens.
        /// </summary>
        public void GetThemesForGroup(int requestId, string groupCode, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log(this, string.Format("Request themes for group with code {0}", groupCode));
            string url = string.Format("{0}{1}?{2}", GetReadURL(), CLUSTER, GetDefaultParameter());

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(groupCode), "", null, null, callback, requestId);
        }

        /// <summary>
        /// The code goes into the query as code=...; a null group makes GetKey fall back to the
        /// comma-joined keys of all groups, and the optional header is passed through to
        /// WebService.
        /// </summary>
        public void GetTheme(int requestId, string clustercode, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, WebHeaderCollection header = null, string group = null)
        {
            Logging.Log(this, "Request clustercode information for code: " + clustercode);
            string url = GetReadURL() + CLUSTER + "?code=" + clustercode + "&" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(group), "", header, null, callback, requestId);
        }

        public void GetThemes(int requestId, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, WebHeaderCollection header = null)
        {
            Logging.Log(this, "Request all accessible themes");
            string url = GetReadURL() + CLUSTER + "?" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", header, null, callback, requestId);
        }

        /// <summary>
        /// Filters by user through an id range whose minimum and maximum are both userId, e.g. 42
        /// gives idMin=42&amp;idMax=42.
        /// </summary>
        public void GetMoodsForUser(int requestIdentifier, int userId, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, WebHeaderCollection header = null)
        {
            Logging.Log("SKBackenAPI: Request moods for user: " + userId);
            string url = GetReadURL() + MOOD + "?idMin=" + userId + "&idMax=" + userId + "&" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", header, null, callback, requestIdentifier);
        }

        public void GetClusterSearch(int requestIdentifier, string searchString, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log("SKBackenAPI: Request search information for string: " + searchString);
            // The search string is escaped with Uri.EscapeDataString, so "a b&c" becomes
            // "a%20b%26c" and cannot break the query.
            string url = GetReadURL() + CLUSTER_SEARCH + "?searchString=" + Uri.EscapeDataString(searchString) + "&" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", null, null, callback, requestIdentifier);
        }

        /// <summary>
        /// A null tags array throws in the foreach; an empty array leaves parameter empty, so the
        /// URL is just '?' followed by the default parameters.
        /// </summary>
        public void GetClusterSearchTag(int requestIdentifier, TagGameObj[] tags, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            string parameter = "";

            //Add tags to searchstring
            foreach (TagGameObj tag in tags)
            {
                // Each tag adds "tag=name&" with the name escaped. The trailing '&' joins onto the
                // default parameters, e.g. "tag=a&tag=b&appId=...".
                parameter += "tag=" + Uri.EscapeDataString(tag.tagName) + "&";
            }

            Logging.Log("SKBackenAPI: Request tag search for tags: " + parameter);
            string url = GetReadURL() + CLUSTER_SEARCH_TAG + "?" + parameter + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", null, null, callback, requestIdentifier);
        }

        public void GetNearbyCluster(int requestIdentifier, float longitude, float latitude, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, float maxDistance = 500000, WebHeaderCollection header = null)
        {
            // Coordinates and maxDistance are appended as floats formatted in the thread culture,
            // which Instance sets to '.' decimals; maxDistance defaults to 500000.
            string url = GetReadURL() + CLUSTER_LOCATION + "?" + GetDefaultParameter() + "&latitude=" + latitude + "&longitude=" + longitude + "&maxDistance=" + maxDistance;

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", header, null, callback, requestIdentifier);
        }

        public void GetNearbyClusterOnlyCodes(int requestIdentifier, float? longitude, float? latitude, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, float maxDistance = 500000, WebHeaderCollection header = null)
        {
            string url = GetReadURL() + CLUSTER_LOCATION_CODES + "?" + GetDefaultParameter();
            // Each coordinate is appended only when given. With both null, the URL carries only
            // the default parameters and the distance.
            if (latitude != null)
            {
                url += string.Format("&latitude={0}", latitude);
            }

            if (longitude != null)
            {
                url += string.Format("&longitude={0}", longitude);
            }

            // maxDistance is appended whether or not coordinates were, defaulting to 500000.
            url += string.Format("&maxDistance={0}", maxDistance);

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", header, null, callback, requestIdentifier);
        }

        public void GetMoodTimeLine(int requestIdentifier, long start, long interval, string clusterCode, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, WebHeaderCollection header = null)
        {
            // start and interval are longs and print as plain integers; clusterCode is appended as
            // given.
            string url = GetReadURL() + MOOD_TIMELINE + "?" + GetDefaultParameter() + "&start=" + start + "&interval=" + interval + "&clusterCode=" + clusterCode;

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", header, null, callback, requestIdentifier);
        }

        /// <summary>
        /// Same pattern as GetCurrentThemesOnlyCodes, but on /clusterPriority instead of
        /// /clusterPriorityCodes.
        /// </summary>
        public void GetCurrentThemes(int requestIdentifier, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, WebHeaderCollection header = null)
        {
            string url = GetReadURL() + CLUSTER_PRIORITY + "?" + GetDefaultParameter();
            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", header, null, callback, requestIdentifier);
        }

        public void GetCurrentThemesOnlyCodes(int requestIdentifier, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, WebHeaderCollection header = null)
        {
            string url = GetReadURL() + CLUSTER_PRIORITY_CODES + "?" + GetDefaultParameter();
            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", header, null, callback, requestIdentifier);
        }

        public void LoadImage(int requestIdentifier, int imageId, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log("SKBackenAPI: Request image with id: " + imageId);
            string url = GetReadURL() + IMAGE + "?id=" + imageId + "&" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", null, null, callback, requestIdentifier);
        }

        public void GetMoodStats(int ID, double? latitude, double? longitude, string clusterCode, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log("SKBackenAPI: Request Mood Stats with parameter clusterCode: " + clusterCode);
            // The bool argument formats as "True", so the query holds onlyLatest=True; each
            // coordinate is added only when it has a value.
            string url = string.Format("{0}{1}?clusterCode={2}&onlyLatest={3}&{4}", GetReadURL(), STATS, clusterCode, true, GetDefaultParameter());
            if (latitude.HasValue)
            {
                url += string.Format("&latitude={0}", latitude);
            }
            if (longitude.HasValue)
            {
                url += string.Format("&longitude={0}", longitude);
            }

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", null, null, callback, ID);
        }

        public void GetUser(int id, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log(this, string.Format("Request data for user with id {0}", id));
            // Uses the write URL and puts id into the query, but passes no request identifier to
            // Start, as do PostUser and GetVersion.
            string url = GetWriteURL() + USER + "?" + string.Format("id={0}&", id) + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", null, null, callback);
        }

        public void PostUser(Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            // A new user is requested with an empty JSON object as the body.
            string data = "{}";
            Logging.Log("SKBackenAPI: Request information for new user with data: " + data);
            string url = GetWriteURL() + USER + "?" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.POST, "application/json", GetKey(), "", null, data, callback);
        }

        /// <summary>
        /// id is used only as the request identifier; the URL carries just the default parameters
        /// and data is sent as the body.
        /// </summary>
        public void PutUser(int id, string data, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log("SKBackenAPI: Update information for user with data: " + data);

            string url = GetWriteURL() + USER + "?" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.PUT, "application/json", GetKey(), "", null, data, callback, id);
        }

        public void GetVersion(Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log("SKBackenAPI: Request Version Check");
            string url = GetReadURL() + VERSION + "?" + GetDefaultParameter();
            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(), "", null, null, callback);
        }

        /// <summary>
        /// Without a group the key covers every stored group token; with one it is hashed from
        /// group.token alone.
        /// </summary>
        public void GetUserTags(int id, Action<int, HttpStatusCode, string, WebHeaderCollection> callback, Group group = null)
        {
            Logging.Log("SKBackenAPI: Request all tags");

            string groupToken = null;
            if (group != null)
            {
                groupToken = group.token;
            }

            string url = GetReadURL() + USER_TAGS + "?" + GetDefaultParameter();
            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(groupToken), "", null, null, callback, id);
        }

        /// <summary>
        /// Builds the same URL and key as GetThemesForGroup; only the log text differs.
        /// </summary>
        public void GetDefaultEvents(int id, string groupCode, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log("SKBackenAPI: Request default events");
            string url = GetReadURL() + CLUSTER + "?" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(groupCode), "", null, null, callback, id);
        }

        /// <summary>
        /// The code reaches the request only through the key hash, not through the URL.
        /// </summary>
        public void GetToken(int id, string code, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log("SKBackenAPI: Request tokename for token " + code);
            string url = GetReadURL() + TOKEN + "?" + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(code), "", null, null, callback, id);
        }

        public void GetGroup(int id, int groupId, string code, Action<int, HttpStatusCode, string, WebHeaderCollection> callback)
        {
            Logging.Log("SKBackenAPI: Request group for id " + groupId);
            // groupId goes into the query, while code only selects the key.
            string url = GetReadURL() + GROUP_PRESET + string.Format("?id={0}&", groupId) + GetDefaultParameter();

            WebService.Instance.Start(url, RestRequest.GET, "application/json", GetKey(code), "", null, null, callback, id);
        }

        public bool IsDevBackendEnable()
        {
            if (GetWriteURL() == HTTP + BACKEND_DEV_URL && GetReadURL() == HTTP + BACKEND_DEV_URL)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With no code, hashes salt, token and a time term for each stored group and joins the
        /// hashes with commas, so no groups give an empty string; with a code, hashes salt, code
        /// and the same time term once. The time term is Util.GetUnixTime() divided by 10000, so
        /// the key depends on the current time as well as the token or code.
        /// </summary>
        private string GetKey(string groupCode = null)
        {
            if (groupCode == null)
            {
                System.Collections.Generic.List<string> listKeys = new System.Collections.Generic.List<string>();
                foreach (Group group in ApplicationUtility.Instance.Groups.Groups)
                {
                    string key = Crypt.Sha256("YOUR_KEY_SALT" + group.token + (Util.GetUnixTime() / 10000));
                    listKeys.Add(key);
                }
                return string.Join(",", listKeys.ToArray());
            }
            else
            {
                string keySource = "YOUR_KEY_SALT" + groupCode + (Util.GetUnixTime() / 10000);

                return Crypt.Sha256(keySource);
            }

        }

        /// <summary>
        /// Read and write requests both resolve to the configured backend URL, looked up on each
        /// call.
        /// </summary>
        private string GetReadURL()
        {
            return ApplicationUtility.Instance.Backend.Url;
        }

        private string GetWriteURL()
        {
            return ApplicationUtility.Instance.Backend.Url;
        }

        /// <summary>
        /// Holds a value only after Instance has been read at least once.
        /// </summary>
        private string GetDefaultParameter()
        {
            return SKBackendAPI.defaultParameter;
        }

        private static SKBackendAPI instance;
        private const string BACKEND_READ_URL = "readapi.app-backend.example/skBackend/api/v1";
        private const string BACKEND_WRITE_URL = "readapi.app-backend.example/skBackend/api/v1";
        /// <summary>
        /// These host constants carry no scheme; IsDevBackendEnable prefixes HTTP to
        /// BACKEND_DEV_URL.
        /// </summary>
        private const string BACKEND_DEV_URL = "app1.app-backend.example/skBackend/api/v1";

        private static readonly string CERTIFICATE_HASH_OLD = "89D93B1973FFD28EAED6FCEA415674D41CE90FA5";
        private static readonly string CERTIFICATE_HASH = "03059481142CBE7AEFB7118B798337515339428F";

        /// <summary>
        /// Each path starts with '/' and is appended directly to the backend URL, so a trailing
        /// slash there would produce '//'.
        /// </summary>
        private const string CLUSTER = "/cluster";
        private const string MOOD = "/mood";
        private const string USER = "/user";
        private const string STATS = "/moodStats";
        private const string CLUSTER_SEARCH = "/clusterSearchCodes";
        private const string CLUSTER_SEARCH_TAG = "/clusterSearchTag";
        private const string VERSION = "/version";
        private const string IMAGE = "/image";
        private const string CLUSTER_DEFAULT = "/clusterDefaultCodes";
        private const string CLUSTER_LOCATION = "/clusterLocation";
        private const string CLUSTER_LOCATION_CODES = "/clusterLocationCodes";
        private const string CLUSTER_PRIORITY = "/clusterPriority";
        private const string CLUSTER_PRIORITY_CODES = "/clusterPriorityCodes";
        private const string HTTP = "https://";
        private const string MOOD_TIMELINE = "/moodTimeline";
        private const string TOKEN = "/token";
        private const string USER_TAGS = "/userTagAllReleased";
        private const string GROUP_PRESET = "/groupPreset";

        private static string defaultParameter;

        /// <summary>
        /// Returns true only for SslPolicyErrors.None, so a name mismatch, chain error or missing
        /// certificate makes the check fail.
        /// </summary>
        public static bool ValidateServerCertificate(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
