/*
 * Sends the search text to the backend and keeps the returned theme codes. Themes maps those codes
 * through the theme store, so the inherited Refresh lists only themes that are already stored.
 * Codes not yet stored are requested, and because the base class refreshes on every change of the
 * themes, they appear once loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MiverelApplication.Utility;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel.Controller
{
    /// <summary>
    /// Lists the themes the backend finds for a search text, like the other theme lists; themes not
    /// stored yet are loaded and show up once they arrive.
    /// </summary>
    public class SearchController : ClusterListController
    {
        /// <summary>
        /// Empty until the first successful search, so the list starts with no rows.
        /// </summary>
        private List<string> codes = new List<string>();

        public void Search(string text)
        {
            Logging.Log("SearchController: Search for " + text + ".");
            SKBackendAPI.Instance.GetClusterSearch(-1, text, SearchCallback);
        }

        private void SearchCallback(int id, HttpStatusCode code, string response, WebHeaderCollection header)
        {
            // Any status other than OK keeps the previous codes and rows.
            if (code != HttpStatusCode.OK)
            {
                Logging.LogError("SearchController: Search failed with status " + code + ".");
                return;
            }
            codes = ThemeList.CreateThemeListToThemeList(response, null).Themes;

            var themes = MonoBehaviorSingleton<ApplicationUtility>.Instance.Themes;
            List<string> missing = codes.Where(c => themes.GetTheme(c) == null).ToList();
            if (missing.Count > 0)
            {
                themes.LoadThemes(missing);
            }
            Refresh();
        }

        protected override List<Theme> Themes()
        {
            var themes = MonoBehaviorSingleton<ApplicationUtility>.Instance.Themes;
            // Keeps the backend's order and drops codes whose theme is not stored yet.
            return codes.Select(themes.GetTheme).Where(theme => theme != null).ToList();
        }
    }
}
