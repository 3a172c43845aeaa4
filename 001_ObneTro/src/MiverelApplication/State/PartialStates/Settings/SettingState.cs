using System;
using ObneTro.Miverel;

namespace MiverelApplication.State.PartialStates.Settings
{
    /// <summary>
    /// The user's settings and the app's fixed values; defaults as in the old
    /// ApplicationSettingsDataJson.
    /// </summary>
    [Serializable]
    public class SettingState
    {
        public bool init = false;
        public bool showNearbyThemes;
        public bool showCurrentThemes;
        public bool showTagSearch;
        public bool showSearch;
        public bool showTwitter;
        public bool news = true;
        public bool reminders = true;
        public string startTheme = null;
        public StartView startView = StartView.THEMES;
        public string appId = "com.example.moodapp";
        public string errorReceiver = "support@vendor.example";
        public string errorSender = "support@moodapp.example";
    }
}
