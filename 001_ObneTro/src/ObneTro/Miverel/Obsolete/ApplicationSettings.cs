/*
 * Serializable settings and data records: an application settings object with feature flags, start
 * view, store and contact defaults and stored coordinates. It sits alongside group, token and mood
 * records. Groups seeds its list with one default group when it is constructed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using ObneTro.Lib.Unity.Pattern;
namespace ObneTro.Miverel.Obsolete
{


    [Serializable]
    public class ApplicationSettingsDataJson : JsonObject
    {
        public NotificationConfig notificationConfig;
        public bool init = false;
        public long versionValid;

        public bool showNearbyThemes;
        public bool showPopularThemes;

        public bool showTagSearch;
        public bool showSearch;
        public bool showTwitter;

        public string startTheme = null;
        public StartView startView = StartView.THEMES;
        /// <summary>
        /// startCluster and mainThemeClusterCode start with the same cluster code.
        /// </summary>
        public string startCluster = "miverelGlobal";
        public string startUrl = "";
        public string appleId = "APPLE_APP_ID";
        public string appId = "com.example.moodapp";
        public string appUrl = "https://moodapp.example";
        /// <summary>
        /// appStoreUrl repeats the appleId default inside its own literal, so changing appleId does
        /// not change this URL.
        /// </summary>
        public string appStoreUrl = "itms://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=APPLE_APP_ID&amp;mt=8";
        public string playStoreUrl = "https://play.google.com/store/apps/details?id=com.example.moodapp";
        public string mainThemeClusterCode = "miverelGlobal";
        public string errorReceiver = "support@vendor.example";
        public string errorSender = "support@moodapp.example";
        /// <summary>
        /// Each new settings object builds a Groups, which already contains the default group.
        /// </summary>
        public Groups groups = new Groups();
        /// <summary>
        /// Coordinates default to PositiveInfinity rather than zero, so a real position of 0,0
        /// stays distinguishable from the default.
        /// </summary>
        public float longitude = float.PositiveInfinity;
        public float latitude = float.PositiveInfinity;
        /// <summary>
        /// Starts at -1, below any non-negative update number.
        /// </summary>
        public int latestInstalledUpdate = -1;
    }

    [Serializable]
    public class Groups
    {
        public event EventHandler GroupsChanged;
        public List<Group> _groups = new List<Group>();

        /// <summary>
        /// Adds one group with id 1, empty code and name Default, so a new Groups never starts
        /// empty.
        /// </summary>
        public Groups()
        {
            var standard = new Group()
            {
                id = 1,
                code = "",
                name = "Default"
            };

            _groups.Add(standard);
        }
    }

    [Serializable]
    public class Group
    {
        public int id = 0;
        public string code = null;
        public string name = null;
        public bool delete = false;
    }

    [Serializable]
    public class Tokens
    {
        public List<Token> tokens;
    }

    [Serializable]
    public class Token
    {
        public string name;
        public int id;
    }

    [Serializable]
    public class Mood
    {
        public long userId;
        public long timestamp;
        public int mood;
        public double latitude;
        public double longitude;
        public string clusterCode;
        public int moodId;
        /// <summary>
        /// Each new mood starts with a failed-send count of zero.
        /// </summary>
        public int sendFailedCount = 0;
    }
}
