/*
 * Fetches the news count of a set of themes one request at a time and then hands all of them to
 * the themes utility in a single AddThemes call. The constructor queues one request per theme with
 * the theme's hash code as request id. Load sends the head of the queue, and the response handler
 * looks the request up by id, stores numFound on OK, moves it to the finished list and either
 * sends the next request or, once the queue is empty, passes on the finished themes. A failed
 * request still counts as finished and leaves that theme's news count unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObneTro.Miverel.Application.State;
using ObneTro.Miverel.Backend.Types;
using ObneTro.Lib.Unity;
using ObneTro.Lib.Unity.Pattern;
using Log = ObneTro.Lib.Unity.Log;

namespace ObneTro.Miverel.Application.Utility
{
    public class NewsLoader
    {
        private List<NewsRequest> remainingRequests = new List<NewsRequest>();
        private List<NewsRequest> finishedRequests = new List<NewsRequest>();

        public NewsLoader(List<Theme> themes)
        {
            foreach (Theme theme in themes)
            {
                var newRequest = new NewsRequest
                                 {
                                     id = theme.GetHashCode(),
                                     theme = theme
                                 };
                
                remainingRequests.Add(newRequest);
            }
        }

        public void Load()
        {
            // With no themes nothing is sent, so AddThemes is never called.
            if (remainingRequests.Count <= 0) return;

            Log.Logging.Log(this, "Request available news for theme " + remainingRequests[0].theme.name);
            SKBackendAPI.Instance.GetNewsForTheme(remainingRequests[0].id, remainingRequests[0].theme, NewsForThemesResponse);
        }
        
        private void NewsForThemesResponse(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header)
        {
            NewsRequest request = remainingRequests.Find(x => x.id == id);
            
            if (code == System.Net.HttpStatusCode.OK)
            {
                var themeNews = JsonObject.FromJson<ThemeNews>(response);
                // The count is written onto the very theme object that was passed in, so for
                // catalogue themes it takes effect before AddThemes merges them back.
                request.theme.numberOfNews = themeNews.searchresult.numFound; 
            }
            
            finishedRequests.Add(request);
            remainingRequests.Remove(request);
            
            if (remainingRequests.Count > 0)
            {
                Load();
            }
            else
            {
                MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Themes.AddThemes(finishedRequests.Select(x => x.theme).ToList());
            }
        }
    }
    
    public class NewsRequest
    {
        public int id;
        public Theme theme;
    }
}
