/*
 * Fetches the cluster list for a group from the backend with a blocking GET. The request
 * authenticates with a key derived from the group code and the current time. The address is the
 * configured external URL or a built-in default, read at each request.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace ObneTro.Miverel.WinService
{
    static class RestApi
    {
        private static readonly HttpClient Client = new HttpClient();
        private const string defaultUrl = "https://readapi.example/skBackend/api/v1";

        public static string externalUrl = null;

        static RestApi()
        {
            Client.BaseAddress = new Uri(Url);
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public static string[] GetCluster(string group)
        {
            try
            {
                // Get key from group code
                byte[] asciiBytes = Encoding.ASCII.GetBytes(GetKey(group) + ":");
                // The key is sent as the Basic user name with an empty password; the shared
                // client's header is replaced on every call.
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(asciiBytes));

                // Send request
                Uri uri = new Uri($"{Url}/cluster?appId=YOUR_APP_ID");
                // .Result blocks the caller until the response arrives.
                HttpResponseMessage response = Client.GetAsync(uri).Result;

                // See if the request was successful
                if (response.IsSuccessStatusCode)
                {
                    // let's see what it returned
                    return JsonConvert.DeserializeObject<string[]>(response.Content.ReadAsStringAsync().Result);
                }
                else
                {
                    // this is what it returned if it didn't get a success
                    return null;
                }

            }
            catch (Exception)
            {
                // Any exception, including a malformed group code or unreadable JSON, gives null,
                // the same as a non-success status.
                return null;
            }
        }

        private static string Url
        {
            get
            {
                if (String.IsNullOrEmpty(externalUrl))
                {
                    return defaultUrl;
                }

                return externalUrl;
            }
        }

        private static string GetKey(string groupCode = null)
        {
            // Takes the text after the first '-': "2-ABC" gives "ABC", and an empty group gives
            // "". A code without '-' throws, which GetCluster turns into null.
            string token = !string.IsNullOrWhiteSpace(groupCode) ? groupCode.Split('-')[1] : "";

            // Dividing the Unix time by 10000 makes the key change every 10000 seconds; at time
            // 123456789 the suffix is 12345.
            return Util.Sha256("YOUR_KEY_SALT" + token + (Util.GetUnixTime() / 10000));
        }
    }
}
