/*
 * Manages the theme catalogue and three ordered lists of theme codes (my, nearby and current) held
 * in the shared ThemesState, loading them from the backend and notifying observers after changes.
 * The lists hold only codes; MyThemes, NearbyThemes and CurrentThemes resolve them against the
 * catalogue in list order. Nearby and current lists are fetched with their stored eTag, and a new
 * list replaces the old one only on OK, after which its themes are fetched through
 * MultiThemeLoader. That loader requests codes one after another and hands the collected themes to
 * AddThemes, or to ReplaceThemes for UpdateThemes.
 */
using System.Collections.Generic;
using ElbeNo.Pattern;
using System.Linq;
using System;
using ObneTro.Miverel.Application.State;
using ObneTro.Miverel.Backend;
using ObneTro.Lib.Unity;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Unity.Services.GeoLocation;
using Log = ObneTro.Lib.Unity.Log;

namespace ObneTro.Miverel.Application.Utility
{
    public class ThemesUtility : AbstractStateUtility
    {
        private readonly ThemesState themes;
        /// <summary>
        /// Callbacks waiting for LoadTheme replies, keyed by request id, which is the code's hash
        /// code; when the same code is loaded twice at once, the first registered entry answers the
        /// first reply.
        /// </summary>
        private List<CallbackForTheme> callbacks = new List<CallbackForTheme>();

        public Theme ActiveTheme
        {
            get { return themes.activeTheme; }
        }
        
        public ThemesUtility(MiverelApplication.State.ApplicationState state) : base(state)
        {
            themes = state.themes;
            // Falls back to the theme with code "miverelGlobal" when no active theme is stored;
            // stays null if that theme is not in the list.
            themes.activeTheme = themes.activeTheme ?? themes.themes.Find(theme => theme.code == "miverelGlobal");
        }

        /// <summary>
        /// Creates the observer over the themes state on first use and reuses it afterwards.
        /// </summary>
        protected override Observer Observer()
        {
            return observer ?? (observer = new Observer(themes));
        }

        public void LoadTheme(string code, Action<string> callback = null, string group = null)
        {
            Log.Logging.Log(this, "Request the following theme from the backend: " + code);
            // Hashing the code gives a request id that LoadThemeCallback can map back to the
            // registered callback.
            var id = code.GetHashCode();

            if (callback != null)
            {
                callbacks.Add(new CallbackForTheme
                              {
                                  id = id,
                                  code = code,
                                  callback = callback
                              });
            }
            
            // No request header is sent, so unlike MultiThemeLoader this request carries no
            // If-None-Match.
            SKBackendAPI.Instance.GetTheme(id, code, LoadThemeCallback, null, group);
        }
        
        private void LoadThemeCallback(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header)
        {
            // The callback is removed on any status; a refused code is handed back too, with no theme stored.
            CallbackForTheme callbackForTheme =  callbacks.FirstOrDefault(c => c.id == id);
            
            if (code == System.Net.HttpStatusCode.OK)
            {
                // The eTag is kept on the theme so that MultiThemeLoader can send it as
                // If-None-Match the next time this theme is reloaded.
                var etag = header["eTag"];
                
                Theme theme = JsonObject.FromJson<Theme>(response);
                if (!string.IsNullOrEmpty(etag))
                {
                    theme.eTag = etag;
                }
                
                AddTheme(theme);
                
                if (callbackForTheme != null)
                {
                    callbackForTheme.callback(theme.code);
                }
            }
            else if (callbackForTheme != null)
            {
                callbackForTheme.callback(callbackForTheme.code);
            }

            if (callbackForTheme != null)
            {
                callbacks.Remove(callbackForTheme);
            }
        }

        public void LoadThemes(List<string> codes)
        {
            Log.Logging.Log(this, "Request the following themes from the backend: " + String.Join(",", codes));

            // Themes that load are merged into the catalogue by AddThemes; nothing already there
            // is removed.
            new MultiThemeLoader(codes, LoadThemesCallback).Load();
        }

        private void LoadThemesCallback(List<Theme> themes)
        {
            AddThemes(themes);
        }
        
        public void UpdateThemes()
        {            
            // Reloads every code in the three lists, sending stored eTags, and then replaces the
            // catalogue with the result, so catalogue themes named in no list are dropped and the
            // lists are pruned to what came back.
            new MultiThemeLoader(GetAllLocalThemes(), UpdateThemesCallback).Load();
        }

        /// <summary>
        /// Joins the three lists in the order my, nearby, current, leaving out codes already taken;
        /// for example my [a, b], nearby [b, c] and current [c, d] give [a, b, c, d].
        /// </summary>
        public List<string> GetAllLocalThemes()
        {
            List<string> codes = new List<string>();
            codes.AddRange(themes.my.Themes);
            codes.AddRange(themes.nearby.Themes.Where(code => !codes.Contains(code)));
            codes.AddRange(themes.current.Themes.Where(code => !codes.Contains(code)));
            
            return codes;
        }

        public void RequestNewsForTheme(Theme theme)
        {
            if (!MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.News)
            {                
                return;
            }

            NewsLoader newsLoader = new NewsLoader(new List<Theme>(new[] {theme}));
            newsLoader.Load();
        }
        
        public void RequestNewsForAllThemes()
        {
            if (!MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.News)
            {                
                return;
            }

            // The loader gets the catalogue's own theme objects, so each counted theme is updated
            // in place before AddThemes merges it back and notifies once.
            NewsLoader newsLoader = new NewsLoader(themes.themes);
            newsLoader.Load();
        }

        private void UpdateThemesCallback(List<Theme> themes)
        {
            ReplaceThemes(themes);
        }

        /// <summary>
        /// The catalogue must be replaced before the lists are pruned, because pruning keeps only
        /// codes that have a theme in the new catalogue; observers are notified once at the end.
        /// </summary>
        public void ReplaceThemes(List<Theme> themes)
        {
            Log.Logging.Log(typeof(ThemesState).Name, "Override all themes.");
            
            this.themes.themes = themes;
            this.themes.my = CleanUpClusterCodeList(this.themes.my);
            this.themes.current = CleanUpClusterCodeList(this.themes.current);
            this.themes.nearby = CleanUpClusterCodeList(this.themes.nearby);
            
            NotifyObservers();
        }

        public void UpdateNearbyThemes()
        {
            Log.Logging.Log(this, "Request Updates to the nearby themes list from the backend.");
            GeoLocationService.Instance.Query(-1, LocationCallback);
        }

        /// <summary>
        /// Without both coordinates no request is made and the nearby list stays as it is.
        /// </summary>
        private void LocationCallback(int id, float? latitude, float? longitude)
        {
            System.Net.WebHeaderCollection requestHeader = new System.Net.WebHeaderCollection();

            if (latitude == null || longitude == null)
            {
                return;
            }
            
            // Under HTTP rules a matching If-None-Match draws a Not Modified reply, which the
            // callback ignores, keeping the stored list.
            if (!string.IsNullOrEmpty(themes.nearby.ETag))
            {
                requestHeader.Add("If-None-Match", themes.nearby.ETag);
            }
            
            // The coordinates are passed longitude first.
            SKBackendAPI.Instance.GetNearbyClusterOnlyCodes(-1, longitude, latitude, UpdateNearbyThemesCallback, 500000, requestHeader);
        }

        private void UpdateNearbyThemesCallback(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header)
        {
            // Any status other than OK, Not Modified included, keeps the current nearby list.
            if (code == System.Net.HttpStatusCode.OK)
            {
                // The new list's eTag is read from the response headers for the next request.
                ThemeList themeList = ThemeList.CreateThemeListToThemeList(response,header["eTag"]);
                themes.nearby = themeList;

                // The listed themes are then fetched and merged into the catalogue without
                // removing any.
                LoadThemes(themeList.Themes);
            }
        }

        public Theme GetTheme(string code)
        {
            return themes.themes.Find(x => x.code == code);
        }
        
        public void AddToMyThemes(List<string> themes)
        {
            Log.Logging.Log(this, "Request Updates to the nearby themes list from the backend.");
            AddThemesToMy(themes);
        }

        public void UpdateCurrentThemes()
        {
            Log.Logging.Log(this, "Request Updates to the current themes list from the backend.");
            System.Net.WebHeaderCollection requestHeader = new System.Net.WebHeaderCollection();

            if (!string.IsNullOrEmpty(themes.current.ETag))
            {
                requestHeader.Add("If-None-Match", themes.current.ETag);
            }

            SKBackendAPI.Instance.GetCurrentThemesOnlyCodes(-1, UpdateCurrentThemesCallback, requestHeader);
        }

        /// <summary>
        /// Handled like the nearby list: only OK replaces the current list, with the response's
        /// eTag, and triggers loading of its themes.
        /// </summary>
        private void UpdateCurrentThemesCallback(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header)
        {
            if (code == System.Net.HttpStatusCode.OK)
            {
                ThemeList themeList = ThemeList.CreateThemeListToThemeList(response, header["eTag"]);
                themes.current = themeList;
                
                LoadThemes(themeList.Themes);
            }
        }

        public void LoadThemesForGroup(Group group)
        {
            Log.Logging.Log(this, String.Format("Load themes for group with id {0} the token {1}",group.id,group.token));
            // The group id is passed as request id, so the callback's id is that group's id.
            SKBackendAPI.Instance.GetThemesForGroup(group.id,group.token, LoadThemesForGroupCallback);
        }

        private void LoadThemesForGroupCallback(int id, System.Net.HttpStatusCode statusCode, string response, System.Net.WebHeaderCollection headers)
        {
            if (statusCode == System.Net.HttpStatusCode.OK)
            {
                ClusterCodeList clusterCodeList = ClusterCodeList.FromJson(response);
                
                // For a group with id 1 the codes are only loaded into the catalogue; for any
                // other group, codes not yet in the my list are also put at its front.
                if (id != 1)
                {
                    AddThemesToMy(clusterCodeList.clusterCodes);
                }
                
                LoadThemes(clusterCodeList.clusterCodes);
            }
        }

        /// <summary>
        /// Moves the code to the front while the others keep their order; for example [a, b, c]
        /// with c gives [c, a, b].
        /// </summary>
        public void MoveThemeInMyListToTop(string code)
        {
            var index = themes.my.Themes.FindIndex(c => c == code);
            var movedCode = themes.my.Themes[index];
            themes.my.Themes.RemoveAt(index);
            themes.my.Themes.Insert(0,movedCode);
            NotifyObservers();
        }

        /// <summary>
        /// A code with no theme in the catalogue is logged as an error and nothing is notified.
        /// </summary>
        public void SetLastVoteForTheme(string code, long timestamp)
        {
            Theme theme = themes.themes.Find(t => t.code == code);

            if (theme == null)
            {
                Log.Logging.LogError(this, "Can not update last vote time for theme with code " + code + ", because the theme does not exits.");
                return;
            }
            
            theme.lastVote = timestamp;
            
            NotifyObservers();
        }

        /// <summary>
        /// The code goes into the my list, with its own notification, before the active theme is
        /// set, so observers of that first notification still see the previous active theme.
        /// </summary>
        public void UpdateActiveTheme(Theme theme)
        {
            AddThemeToMy(theme.code);
            themes.activeTheme = theme;
            NotifyObservers();
        }
        
        /// <summary>
        /// Keeps the catalogue themes whose code is in the current list, ordered by position in
        /// that list; codes with no theme are skipped, so list [x, y] with catalogue [y, z, x]
        /// gives [x, y].
        /// </summary>
        public List<Theme> CurrentThemes()
        {
            List<string> codes = themes.current.Themes;
            return themes.themes.Where(theme => codes.Contains(theme.code)).OrderBy(d => codes.IndexOf(d.code)).ToList();
        }

        public List<Theme> NearbyThemes()
        {
            List<string> codes = themes.nearby.Themes;
            return themes.themes.Where(theme => codes.Contains(theme.code)).OrderBy(d => codes.IndexOf(d.code)).ToList();
        }

        public List<Theme> MyThemes()
        {
            List<string> codes = themes.my.Themes;
            return themes.themes.Where(theme => codes.Contains(theme.code)).OrderBy(d => codes.IndexOf(d.code)).ToList();
        }

        /// <summary>
        /// An existing theme with the same code is replaced by the result of its Update with the
        /// new one; a new theme is added. Both notify unless notify is false.
        /// </summary>
        public void AddTheme(Theme theme, bool notify = true)
        {
            Theme localTheme = themes.themes.Find(t => t.code == theme.code);
            
            if (localTheme != null)
            {
                // The existing theme's slot receives whatever its Update returns, so the theme
                // keeps its position in the catalogue.
                themes.themes[themes.themes.IndexOf(localTheme)] = localTheme.Update(theme);
                Log.Logging.Log(typeof(ThemesState).Name, "The theme '" + theme.name + "' with the code '" + theme.code + "' is already available. It was updated.");

                if (notify)
                {
                    NotifyObservers();
                }
            }
            else
            {
                themes.themes.Add(theme);
                Log.Logging.Log(typeof(ThemesState).Name, "The theme '" + theme.name + "' with the code '" + theme.code + "' was added successful.");

                if (notify)
                {
                    NotifyObservers();
                }
            }
        }

        /// <summary>
        /// Each theme is added without its own notification and observers are notified once at the
        /// end, even for an empty list.
        /// </summary>
        public void AddThemes(List<Theme> themes)
        {
            Log.Logging.Log(typeof(ThemesState).Name, "Add the following themes '" + String.Join(",", themes.Select(theme => theme.name).ToArray()) + "'.");

            foreach (var theme in themes)
            {
                AddTheme(theme, false);
            }
            
            NotifyObservers();
        }

        /// <summary>
        /// Walking the list backwards while inserting at index 0 keeps the new codes in their given
        /// order ahead of the existing ones: my [c] with [a, b] becomes [b, c] and then [a, b, c].
        /// Codes already present keep their place.
        /// </summary>
        public void AddThemesToMy(List<string> list)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (!themes.my.Themes.Contains(list[i]))
                {
                    themes.my.Themes.Insert(0, list[i]);
                }
            }
            
            NotifyObservers();
        }

        /// <summary>
        /// The code goes to the front only if absent; observers are notified either way.
        /// </summary>
        public void AddThemeToMy(string code)
        {
            if (!themes.my.Themes.Contains(code))
            {
                themes.my.Themes.Insert(0, code);
            }

            NotifyObservers();
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries still to be checked; the given
        /// list is changed in place and returned.
        /// </summary>
        private ThemeList CleanUpClusterCodeList(ThemeList list)
        {
            for (var i = list.Themes.Count - 1; i >= 0; i--)
            {
                var theme = themes.themes.Find(t => t.code == list.Themes[i]);
                
                if (theme == null)
                {
                    list.Themes.RemoveAt(i);
                }
            }

            return list;
        }

        private class CallbackForTheme
        {
            public int id;
            /// <summary>
            /// Kept so that a failed request can still report which code it was for.
            /// </summary>
            public string code;
            public Action<string> callback;
        }
    }

    class MultiThemeLoader
    {
        private Action<List<Theme>> callback;
        /// <summary>
        /// Pairs of each code's position in the given list, used as request id, and the code
        /// itself.
        /// </summary>
        private List<KeyValuePair<int, string>> loadingList = new List<KeyValuePair<int, string>>();
        private List<Theme> loadedThemes = new List<Theme>();

        public MultiThemeLoader(List<string> themes, Action<List<Theme>> callback)
        {
            this.callback = callback;
            
            for (int i = 0; i < themes.Count; i++)
            {
                loadingList.Add(new KeyValuePair<int, string>(i, themes[i]));
            }
        }

        public void Load()
        {
            // With an empty list no request is sent and the callback is never invoked.
            if (loadingList.Count <= 0) return;
            
            LoadTheme(loadingList[0].Key, loadingList[0].Value);
        }

        private void LoadTheme(int id, string code)
        {
            System.Net.WebHeaderCollection requestHeader = new System.Net.WebHeaderCollection();
            // The stored theme's eTag, if there is one, is sent as If-None-Match; codes not yet in
            // the catalogue are requested without it.
            string eTag = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Themes.GetTheme(code)?.eTag;
            
            if (!string.IsNullOrEmpty(eTag))
            {
                requestHeader.Add("If-None-Match", eTag);
            }
            
            SKBackendAPI.Instance.GetTheme(id, code, LoadThemeCallback, requestHeader, null);
        }

        private void LoadThemeCallback(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header)
        {
            // The reply is matched to the head of the queue rather than by id, which holds because
            // only one request is outstanding at a time.
            KeyValuePair<int, string> loading = loadingList[0];
            
            if (code == System.Net.HttpStatusCode.OK)
            {
                var eTag = header["eTag"];
                Theme theme = JsonObject.FromJson<Theme>(response);
                
                if (!string.IsNullOrEmpty(eTag))
                {
                    theme.eTag = eTag;
                }
                
                loadedThemes.Add(theme);
            }
            else if (code == System.Net.HttpStatusCode.NotModified || (int)code >= 500)
            {
                // Not Modified, a server or a network error reuse the locally stored theme, if
                // there is one; any other non-OK status leaves that theme out of the result, which
                // ReplaceThemes would then drop from the catalogue.
                Theme localTheme = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Themes.GetTheme(loading.Value);
                if (localTheme != null)
                {
                    loadedThemes.Add(localTheme);
                }
            }

            // The head is dropped whatever the status, so a code that failed is not requested
            // again by this loader.
            loadingList.RemoveAt(0);
            
            if (loadingList.Count > 0)
            {
                LoadTheme(loadingList[0].Key, loadingList[0].Value);
            }
            else
            {
                // The themes follow the order of the codes, with codes that produced no theme left
                // out.
                callback.Invoke(loadedThemes);
            }
        }
    }
}
