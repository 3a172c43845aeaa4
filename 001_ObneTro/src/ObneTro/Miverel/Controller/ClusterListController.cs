using System.Collections.Generic;
using UnityEngine;
using MiverelApplication.Utility;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel.Controller
{
    /// <summary>
    /// Lists the themes of one list (my, current or nearby) as rows cloned from a template, kept
    /// up to date with every change of the themes. A pressed row opens its theme.
    /// </summary>
    public class ClusterListController : MonoBehaviour, ElbeNo.Pattern.IObserverListener
    {
        public ThemesList themesList;
        public ClusterItem itemTemplate;
        public GameObject content;

        private readonly List<ClusterItem> items = new List<ClusterItem>();

        protected void Start()
        {
            MonoBehaviorSingleton<ApplicationUtility>.Instance.Themes.Subscribe(this);
            Refresh();
        }

        protected void OnDestroy()
        {
            MonoBehaviorSingleton<ApplicationUtility>.Instance?.Themes?.UnSubscribe(this);
        }

        public void ObserverChanged(object source)
        {
            Refresh();
        }

        /// <summary>
        /// The themes to list, in list order.
        /// </summary>
        protected virtual List<Theme> Themes()
        {
            var themes = MonoBehaviorSingleton<ApplicationUtility>.Instance.Themes;
            switch (themesList)
            {
                case ThemesList.Current:
                    return themes.CurrentThemes();
                case ThemesList.Nearby:
                    return themes.NearbyThemes();
                default:
                    return themes.MyThemes();
            }
        }

        /// <summary>
        /// Existing rows are reused in order, missing ones cloned, surplus ones destroyed.
        /// </summary>
        protected void Refresh()
        {
            List<Theme> themes = Themes();
            for (int i = 0; i < themes.Count; i++)
            {
                if (i == items.Count)
                {
                    items.Add(CreateItem());
                }
                items[i].UpdateItem(themes[i]);
                items[i].name = themes[i].code;
            }
            while (items.Count > themes.Count)
            {
                Destroy(items[items.Count - 1].gameObject);
                items.RemoveAt(items.Count - 1);
            }
        }

        private ClusterItem CreateItem()
        {
            ClusterItem item = Instantiate(itemTemplate, content.transform, false);
            item.OnButtonPressed = item.OnButtonPressed ?? new ClusterItem.StringEvent();
            item.OnButtonPressed.AddListener(OpenTheme);
            item.gameObject.SetActive(true);
            return item;
        }

        private void OpenTheme(string code)
        {
            MonoBehaviorSingleton<ApplicationController>.Instance.ShowEventController(code);
        }
    }
}
