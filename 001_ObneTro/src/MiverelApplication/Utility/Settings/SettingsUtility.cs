/*
 * Wraps the settings part of an ApplicationState. Each property reads or writes a field of the one
 * SettingState object the state holds, so writes change the state itself and make no copy. The
 * Observer is made over that same settings object on first request and then reused.
 */
using MiverelApplication.State;
using MiverelApplication.State.PartialStates.Settings;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.Utility;

namespace MiverelApplication.Utility.Settings
{
    /// <summary>
    /// Reads and writes the settings slice of the application state.
    /// </summary>
    public class SettingsUtility : AbstractStateUtility
    {
        private readonly SettingState settings;

        /// <summary>
        /// Takes state.settings once, at construction; if the state is later given a new
        /// SettingState, this utility keeps using the old one.
        /// </summary>
        public SettingsUtility(ApplicationState state) : base(state) => settings = state.settings;

        protected override global::ElbeNo.Pattern.Observer Observer() => observer ?? (observer = new global::ElbeNo.Pattern.Observer(settings));

        /// <summary>
        /// AppId, ErrorReceiver, ErrorSender and Reminders are read-only here; the other properties
        /// write straight to their fields.
        /// </summary>
        public string AppId => settings.appId;
        public string ErrorReceiver => settings.errorReceiver;
        public string ErrorSender => settings.errorSender;
        public bool Init { get => settings.init; set => settings.init = value; }
        public StartView StartView { get => settings.startView; set => settings.startView = value; }
        public string StartTheme { get => settings.startTheme; set => settings.startTheme = value; }
        public bool News { get => settings.news; set => settings.news = value; }
        public bool Reminders => settings.reminders;
        public bool ShowSearch { get => settings.showSearch; set => settings.showSearch = value; }
        public bool ShowNearbyThemes { get => settings.showNearbyThemes; set => settings.showNearbyThemes = value; }
        public bool ShowCurrentThemes { get => settings.showCurrentThemes; set => settings.showCurrentThemes = value; }
        public bool ShowTagSearch { get => settings.showTagSearch; set => settings.showTagSearch = value; }
        public bool ShowTwitter { get => settings.showTwitter; set => settings.showTwitter = value; }
    }
}
