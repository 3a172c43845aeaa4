/*
 * Bundles the whole application state into one serializable object made of partial states:
 * general, user, devUser, themes, groups, backend, moods, evaluations and settings. The
 * parameterless constructor creates a fresh instance of each part, so a new state has no part
 * missing; the other constructor takes the parts from the caller.
 */
using ObneTro.Miverel.Application.State;
using MiverelApplication.State.PartialStates.Settings;
using ObneTro.Lib.Unity.Pattern;

namespace MiverelApplication.State
{
    [System.Serializable]
    public class ApplicationState : JsonObject
    {
        public GeneralState general;
        public UserState user;
        public UserState devUser;
        public ThemesState themes;
        public GroupState groups;
        public BackendState backend;
        public MoodsState moods;
        public EvaluationState evaluations;
        public SettingState settings;

        /// <summary>
        /// The given references are stored as they are, without copying or null checks, so a part
        /// passed as null stays null.
        /// </summary>
        public ApplicationState(GeneralState general, UserState user, UserState devUser, ThemesState themes, GroupState groups, BackendState backend, MoodsState moods, EvaluationState evaluations, SettingState settings)
        {
            this.general = general;
            this.user = user;
            this.devUser = devUser;
            this.themes = themes;
            this.groups = groups;
            this.backend = backend;
            this.moods = moods;
            this.evaluations = evaluations;
            this.settings = settings;
        }

        /// <summary>
        /// The empty constructor starts with every partial state empty but present.
        /// </summary>
        public ApplicationState() : this(new GeneralState(), new UserState(), new UserState(), new ThemesState(), new GroupState(), new BackendState(), new MoodsState(), new EvaluationState(), new SettingState())
        {
        }
    }
}
