/*
 * These classes wrap the slices of one shared ApplicationState: backend URLs, evaluation sets,
 * general settings and groups. Each slice gets an observer, created on first use, and listeners
 * subscribe to it. Evaluations and groups load asynchronously. A request is stored in a pending
 * list under an int id, and a service or backend call is made with a callback. The callback finds
 * the request by that id, updates the slice, and drops the request. Loaded groups are passed to
 * the Themes utility of the application singleton so their themes load too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using ObneTro.Lib.Unity.Json;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Services.GeoLocation;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.State;
using ObneTro.Miverel.Application.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Notifications.SK;
using Group = ObneTro.Miverel.Application.State.Group;
using ApplicationState = MiverelApplication.State.ApplicationState;
using ApplicationUtility = MiverelApplication.Utility.ApplicationUtility;

namespace ObneTro.Miverel.Application.Utility
{
    /// <summary>
    /// Subscribe, UnSubscribe and NotifyObservers all go through the subclass's Observer(), so the
    /// observer is created on whichever of these calls comes first and is bound to that subclass's
    /// state slice.
    /// </summary>
    public abstract class AbstractStateUtility
    {
        protected readonly ApplicationState state;
        /// <summary>
        /// Null until the first Observer() call, which stores the new instance here so that later
        /// calls reuse the same observer and its listeners.
        /// </summary>
        protected global::ElbeNo.Pattern.Observer observer;
        public AbstractStateUtility(ApplicationState state) => this.state = state;
        protected abstract global::ElbeNo.Pattern.Observer Observer();
        public void Subscribe(global::ElbeNo.Pattern.IObserverListener obj) => Observer().Subscribe(obj);
        public void UnSubscribe(global::ElbeNo.Pattern.IObserverListener obj) => Observer().Unsubscribe(obj);
        public void NotifyObservers() => Observer().Notify();
    }
    public class BackendUtility : AbstractStateUtility
    {
        private readonly BackendState backend;
        private const string PROD_BACKEND_URL_DEFAULT = "https://readapi.backend.example/skBackend/api/v1";
        private const string DEV_BACKEND_URL_DEFAULT = "https://app1.backend.example/skBackend/api/v1";
        /// <summary>
        /// Writes the default URLs over whatever url and devUrl the backend state held, while the
        /// usingDev flag is kept.
        /// </summary>
        public BackendUtility(ApplicationState state) : base(state)
        {
            backend = state.backend;
            backend.url = PROD_BACKEND_URL_DEFAULT;
            backend.devUrl = DEV_BACKEND_URL_DEFAULT;
        }
        protected override global::ElbeNo.Pattern.Observer Observer() => observer ?? (observer = new global::ElbeNo.Pattern.Observer(backend));
        /// <summary>
        /// Resolves the active endpoint from the usingDev flag, so the URL fields themselves never
        /// change when switching.
        /// </summary>
        public String Url => backend.usingDev ? backend.devUrl : backend.url;
        /// <summary>
        /// Compares the resolved Url with the dev default rather than reading the flag, e.g.
        /// usingDev true with an unchanged devUrl gives true.
        /// </summary>
        public bool UsingDev => Url == DEV_BACKEND_URL_DEFAULT;
        public long Valid { get => backend.valid; set => backend.valid = value; }
        /// <summary>
        /// Passing the dev default only raises the usingDev flag and sends no notification. Any
        /// other URL replaces the prod URL and notifies, but leaves the flag as it is, so Url keeps
        /// returning devUrl while usingDev stays true.
        /// </summary>
        public void UpdateExternalUrl(string url)
        {
            if (url == DEV_BACKEND_URL_DEFAULT)
            {
                backend.usingDev = true;
            }
            else
            {
                backend.url = url;
                NotifyObservers();
            }
        }
        /// <summary>
        /// Toggles between prod and dev based on UsingDev and always notifies listeners afterwards.
        /// </summary>
        public void SwitchBackend()
        {
            // The log is built after the flag changes, so it reports the URL just switched to.
            if (UsingDev) { backend.usingDev = false; ObneTro.Lib.Unity.Log.Logging.Log(this, "Switched to prod backend, with url " + Url); }
            else { backend.usingDev = true; ObneTro.Lib.Unity.Log.Logging.Log(this, "Switched to development backend, with url " + Url); }
            NotifyObservers();
        }
    }
    public class EvaluationUtility : AbstractStateUtility
    {
        private readonly EvaluationState evaluations;
        /// <summary>
        /// Pending requests keyed by the theme's hash code; that key is the request id carried
        /// through the geolocation query and the stats call. Lookups and removal take the first
        /// entry with a matching key.
        /// </summary>
        private List<KeyValuePair<int, Theme>> evaluationRequests = new List<KeyValuePair<int, Theme>>();
        public EvaluationUtility(ApplicationState state) : base(state) => evaluations = state.evaluations;
        protected override global::ElbeNo.Pattern.Observer Observer() => observer ?? (observer = new global::ElbeNo.Pattern.Observer(evaluations));
        /// <summary>
        /// Starts a two-step chain: the geolocation query calls CallbackStatsCoords, which asks the
        /// backend for mood stats, and that response arrives in CallbackStats.
        /// </summary>
        public void RequestEvaluationsForTheme(Theme theme)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, "Request evaluation for the theme " + theme.name + " (" + theme.code);
            var request = new KeyValuePair<int, Theme>(theme.GetHashCode(), theme);
            evaluationRequests.Add(request);
            GeoLocationService.Instance.Query(request.Key, CallbackStatsCoords);
        }
        /// <summary>
        /// Latitude and longitude may be null and are passed on unchanged. If no pending entry has
        /// this id, Find returns a default pair whose Value is null, and the chain stops here.
        /// </summary>
        private void CallbackStatsCoords(int id, float? lat, float? lon)
        {
            var theme = evaluationRequests.Find((x) => x.Key == id).Value;
            if (theme == null) { return; }
            SKBackendAPI.Instance.GetMoodStats(id, lat, lon, theme.code, CallbackStats);
        }
        /// <summary>
        /// On OK, the JSON is parsed and the theme code is stamped on the set and on each
        /// evaluation before the set is stored. Any other status is logged.
        /// </summary>
        private void CallbackStats(int id, HttpStatusCode code, string response, WebHeaderCollection header)
        {
            var theme = evaluationRequests.Find((x) => x.Key == id).Value;
            if (code == HttpStatusCode.OK)
            {
                ObneTro.Lib.Unity.Log.Logging.Log(this, "Receiving evaluations for theme " + theme.name + " (" + theme.code + ")");
                var evSet = EvaluationSet.FromJson(response);
                evSet.clusterCode = theme.code;
                foreach (Evaluation evaluation in evSet.evaluations)
                {
                    // The type text is parsed into the enum; any parse failure, including a null
                    // type, falls back to unknown.
                    try { evaluation.evaluationType = (EvaluationType)Enum.Parse(typeof(EvaluationType), evaluation.type); }
                    catch { evaluation.evaluationType = EvaluationType.unknown; }
                    evaluation.clusterCode = theme.code;
                    // The identifier concatenates head and type, e.g. head "a" and type "b" give
                    // "ab".
                    evaluation.identifier = evaluation.head + evaluation.type;
                    // The position is the evaluation's index in the set's list, found through
                    // IndexOf.
                    evaluation.position = evSet.evaluations.IndexOf(evaluation);
                }
                AddEvaluations(evSet);
            }
            else ObneTro.Lib.Unity.Log.Logging.LogError(this, string.Format("Not receiving stats for event: {0}({1}, error code {2})", theme.name, theme.code, code));
            // The pending entry is dropped whatever the status, so each request gets exactly one
            // stats response handled.
            evaluationRequests.Remove(evaluationRequests.Find((x) => x.Key == id));
        }
        /// <summary>
        /// Keeps one set per cluster code: a set with a known code replaces the old one at the same
        /// index, otherwise it is appended. Listeners are notified in both cases.
        /// </summary>
        public void AddEvaluations(EvaluationSet evaluationSet)
        {
            var found = evaluations.evaluations.Find((ev) => ev.clusterCode == evaluationSet.clusterCode);
            if (found == null)
            {
                ObneTro.Lib.Unity.Log.Logging.Log(typeof(EvaluationState).Name, "Add evaluations for theme with code " + evaluationSet.clusterCode);
                evaluations.evaluations.Add(evaluationSet);
            }
            else
            {
                ObneTro.Lib.Unity.Log.Logging.Log(typeof(EvaluationState).Name, "Update evaluations for theme with code " + evaluationSet.clusterCode);
                evaluations.evaluations[evaluations.evaluations.IndexOf(found)] = evaluationSet;
            }
            NotifyObservers();
        }

        /// <summary>
        /// Returns null when no set has this cluster code.
        /// </summary>
        public EvaluationSet GetEvaluation(string code) => evaluations.evaluations.Find((e) => e.clusterCode == code);
    }
    /// <summary>
    /// None of the GeneralUtility methods notify observers; changes here reach listeners only when
    /// another call notifies.
    /// </summary>
    public class GeneralUtility : AbstractStateUtility
    {
        private readonly GeneralState general;
        public GeneralUtility(ApplicationState state) : base(state) => general = state.general;
        protected override global::ElbeNo.Pattern.Observer Observer() => observer ?? (observer = new global::ElbeNo.Pattern.Observer(general));
        public string DataPath
        {
            // On each read, the stored path is replaced by Unity's persistentDataPath when that
            // value is non-null and differs; otherwise the stored value is returned.
            get
            {
                if (UnityEngine.Application.persistentDataPath != null && general.dataPath != UnityEngine.Application.persistentDataPath)
                {
                    general.dataPath = UnityEngine.Application.persistentDataPath;
                }
                return general.dataPath;
            }
        }
        /// <summary>
        /// Built from the user's application-data folder and does not depend on DataPath.
        /// </summary>
        public string DataPathToSpecialFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obnetro GmbH/MIVEREL KAWSAY");
        /// <summary>
        /// These properties return the state's own lists, so changes made through them go straight
        /// into the state without the duplicate checks below.
        /// </summary>
        public List<MiverelNotification> PendingNotifications => general.pendingNotifications;
        public List<string> PersistentGroups => general.persistentGroups;
        public Tuple<float?, float?> GeoLocation => general.defaultGeolocation;
        public void AddNotification(MiverelNotification notification)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Adding the notification with id {0}.", notification.id));
            // Duplicates are detected by id, not by reference, and are only logged.
            if (general.pendingNotifications.Find((x) => x.id == notification.id) != null)
            {
                ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Cannot add the notification with id {0}, because it's already there.", notification.id));
            }
            else
            {
                general.pendingNotifications.Add(notification);
            }
        }
        public void RemoveNotification(MiverelNotification notification)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Remove the notification with id {0}.", notification.id));
            // The stored entry with the same id is removed, which may be a different instance from
            // the argument.
            var entry = general.pendingNotifications.Find((x) => x.id == notification.id);
            if (entry == null)
            {
                ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Cannot remove the notification with id {0}, because it's not there.", notification.id));
            }
            else
            {
                general.pendingNotifications.Remove(entry);
            }
        }
        public void RemoveAllNotifications()
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, "Remove the notifications with id's " + string.Join(",", general.pendingNotifications.Select(x => x.id)) + ".");
            general.pendingNotifications.Clear();
        }
        public void AddPersistentGroup(string code)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, "Adding the group with code " + code + " to the persistent groups.");
            // Codes are compared with default string equality, so the check is case-sensitive.
            if (general.persistentGroups.Contains(code))
            {
                ObneTro.Lib.Unity.Log.Logging.Log(this, "Cannot add the group with code " + code + " to the persistent groups, because it's already there.");
                return;
            }
            general.persistentGroups.Add(code);
            ObneTro.Lib.Unity.Log.Logging.Log(this, "Added the group with code " + code + "to the persistent groups. Now, the list contains these groups " + string.Join(", ", general.persistentGroups));
        }
        public void AddPersistentGroups(List<string> codes)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, "Adding the groups with codes " + string.Join(", ", codes) + " to the persistent groups.");
            // Each code goes through AddPersistentGroup, so repeats inside the list are skipped as
            // well.
            foreach (var code in codes) { AddPersistentGroup(code); }
        }
        public void RemovePersistentGroup(string code)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, "Remove the group with code " + code + " from the persistent groups.");
            if (!general.persistentGroups.Contains(code))
            {
                ObneTro.Lib.Unity.Log.Logging.Log(this, "Cannot remove the group with code " + code + " from the persistent groups, because it's not there.");
                return;
            }
            general.persistentGroups.Remove(code);
            ObneTro.Lib.Unity.Log.Logging.Log(this, "Removed the group with code " + code + "from the persistent groups. Now, the list contains these groups " + string.Join(", ", general.persistentGroups));
        }
        public void AddPersistentUserTag(int id)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Adding the user tag with id {0} to the persistent user tags.", id));
            // User tags follow the same rule as group codes: an id is stored once, and repeats are
            // logged and ignored.
            if (general.persistentUserTags.Contains(id))
            {
                ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Cannot add the user tag with id {0} to the persistent user tags, because it's already there.", id));
                return;
            }
            general.persistentUserTags.Add(id);
            ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Added the user tag with id {0}", id) + "to the persistent user tags. Now, the list contains these user tags " + string.Join(", ", general.persistentUserTags));
        }
        public void AddPersistentUserTags(List<int> ids)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, "Adding the user tags with id " + string.Join(", ", ids) + " to the persistent user tags.");
            foreach (var id in ids) { AddPersistentUserTag(id); }
        }
        public void RemovePersistentUserTag(int id)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Remove the user tag with id {0} from the persistent user tags.", id));
            if (!general.persistentUserTags.Contains(id))
            {
                ObneTro.Lib.Unity.Log.Logging.Log(this, "Cannot remove the user tag with id " + id + " from the persistent user tags, because it's not there.");
                return;
            }
            general.persistentUserTags.Remove(id);
            ObneTro.Lib.Unity.Log.Logging.Log(this, string.Format("Removed the user tags with id {0}", id) + "from the persistent user tags. Now, the list contains these user tags " + string.Join(", ", general.persistentUserTags));
        }
        /// <summary>
        /// Replaces the whole tuple; either coordinate may be null.
        /// </summary>
        public void UpdateDefaultGeolocation(float? latitude, float? longitude) => general.defaultGeolocation = new Tuple<float?, float?>(latitude, longitude);
    }
    /// <summary>
    /// Immutable record of one pending group load: id is the numeric part of the code and token the
    /// part after the dash.
    /// </summary>
    public sealed class GroupRequest
    {
        public readonly int id;
        public readonly string token;
        public readonly Action<bool, string, string, string> callback;
        public GroupRequest(int id, string token, Action<bool, string, string, string> callback) =>
            (this.token, this.id, this.callback) = (token, id, callback);
    }
    public class GroupsUtility : AbstractStateUtility
    {
        private readonly GroupState groups;
        /// <summary>
        /// LoadGroup keeps at most one pending request per id in this list.
        /// </summary>
        private readonly List<GroupRequest> requests = new List<GroupRequest>();
        public GroupsUtility(ApplicationState state) : base(state)
        {
            groups = state.groups;
            // Makes sure a group with id 1 and an empty token exists before anything else reads
            // the list.
            if (groups.groups.Find((g) => g.id == 1) == null) { groups.groups.Add(new Group() { name = "Miverel App", token = "", id = 1 }); }
        }
        protected override global::ElbeNo.Pattern.Observer Observer() => observer ?? (observer = new global::ElbeNo.Pattern.Observer(groups));
        public List<Group> Groups => groups.groups;
        public Group GetGroup(int id) => Groups.Find((x) => x.id == id);
        public Group GetGroup(string token) => Groups.Find((x) => x.token == token);
        /// <summary>
        /// Upsert by id: a known id is replaced in place, a new one is appended. No notification is
        /// sent here, so callers decide whether to notify.
        /// </summary>
        private void AddGroup(Group group)
        {
            var existing = groups.groups.Find((item) => item.id == group.id);
            if (existing == null)
            {
                groups.groups.Add(group);
                ObneTro.Lib.Unity.Log.Logging.Log(typeof(ThemesState).Name, string.Format("The Group '{0}' with the code '{1}-{2}' was added successful.", group.name, group.id, group.token));
            }
            else
            {
                groups.groups[groups.groups.IndexOf(existing)] = group;
                ObneTro.Lib.Unity.Log.Logging.Log(typeof(GroupState).Name, string.Format("The group '{0}' with the code '{1}-{2}' is already available. It was updated.", group.name, group.id, group.token));
            }
        }
        /// <summary>
        /// Matches by id, so any instance with the same id removes the stored group; listeners are
        /// notified only when something was removed.
        /// </summary>
        public void RemoveGroup(Group group)
        {
            var existing = groups.groups.Find((item) => item.id == group.id);
            if (existing == null)
            {
                ObneTro.Lib.Unity.Log.Logging.Log(typeof(ThemesState).Name, string.Format("The Group '{0}' with the code '{1}-{2}' can not be removed, because it wasn't added before.", group.name, group.id, group.token));
            }
            else
            {
                groups.groups.Remove(existing);
                NotifyObservers();

                ObneTro.Lib.Unity.Log.Logging.Log(typeof(GroupState).Name, string.Format("The group '{0}' with the code '{1}-{2}' was removed successful.", group.name, group.id, group.token));
            }
        }
        /// <summary>
        /// Returns true only when a backend request was started. An invalid code gives false and
        /// calls the callback with false. A stored group whose token equals the whole code, or a
        /// running request for the same id, gives false without calling the callback. E.g.
        /// "12-AB12CD34" becomes id 12 and token "AB12CD34".
        /// </summary>
        public bool LoadGroup(string code, Action<bool, string, string, string> callback = null)
        {
            if (!GroupCodeIsValid(code))
            {
                ObneTro.Lib.Unity.Log.Logging.LogWarning(this, "Group code " + code + " is invalid");
                callback?.Invoke(false, code, null, null);
                return false;
            }
            if (groups.groups.Find((group) => group.token == code) != null)
            {
                ObneTro.Lib.Unity.Log.Logging.LogWarning(this, "Group with the code " + code + " already exists local, cancel loading");
                return false;
            }
            var split = code.Split('-');
            var id = int.Parse(split[0]);
            var token = split[1];
            var request = new GroupRequest(id, token, callback);
            if (requests.Find((re) => re.id == request.id) != null)
            {
                ObneTro.Lib.Unity.Log.Logging.LogWarning(this, string.Format("Group request for id {0} and code {1} is already running", id, token));
                return false;
            }
            requests.Add(request);
            SKBackendAPI.Instance.GetToken(request.id, request.token, GroupResponse);
            return true;
        }

        /// <summary>
        /// JSON shape of the token response: a list of name and id pairs.
        /// </summary>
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
        /// <summary>
        /// Handles the backend reply for a LoadGroup request and reports the result through the
        /// request's callback.
        /// </summary>
        private void GroupResponse(int id, HttpStatusCode code, string data, WebHeaderCollection header)
        {
            var request = requests.Find((x) => x.id == id);
            if (code == HttpStatusCode.OK && request != null && data != null)
            {
                var tokenList = Json.FromJson<Tokens>(data);
                // Only the token whose id matches the requested id is used. If none matches, the
                // request ends as refused.
                var token = tokenList.tokens.Find((t) => t.id == request.id);
                if (token == null) { request.callback?.Invoke(false, request.token, null, null); requests.Remove(request); return; }
                // The stored group keeps the token part sent in the request and takes its name and
                // id from the response entry.
                var group = new Group() { token = request.token, name = token.name, id = token.id };
                // The callback runs before the group is stored, so it cannot yet find the group in
                // the list.
                request.callback?.Invoke(true, request.token, group.name, null);
                AddGroup(group);
                MonoBehaviorSingleton<ApplicationUtility>.Instance.Themes.LoadThemesForGroup(group);
            }
            else { request?.callback?.Invoke(false, request.token, null, null); }
            // Notifies on every path except the no-match early return above, which removes the
            // request itself.
            NotifyObservers();
            requests.Remove(request);
        }
        public void LoadGroups(List<string> codes)
        {
            // Return values are ignored and no callbacks are passed, so codes that fail validation
            // or are already loaded are only logged.
            foreach (var code in codes) { LoadGroup(code); }
        }
        public void UpdateLocalGroups()
        {
            var list = groups.groups;
            ObneTro.Lib.Unity.Log.Logging.Log(typeof(GroupState).Name, "Update all local groups.");
            // Sends one refresh request per stored group, including the default group with id 1;
            // replies arrive in GroupUpdateResponse.
            foreach (var group in list)
            {
                ObneTro.Lib.Unity.Log.Logging.Log(typeof(GroupState).Name, string.Format("Request group with id {0}, name {1} and token {2}", group.id, group.name, group.token));
                // A blank token is filled from the group's code property before the request, and
                // the change stays on the stored group.
                if (string.IsNullOrWhiteSpace(group.token)) { ObneTro.Lib.Unity.Log.Logging.Log(typeof(GroupState).Name, string.Format("Token for group {0} with name {1} is empty or null. Copy the code property into it.", group.id, group.name)); group.token = group.code; ObneTro.Lib.Unity.Log.Logging.Log(typeof(GroupState).Name, "Token is now " + group.token); }
                // The group id is passed both as the request id and as the group id.
                SKBackendAPI.Instance.GetGroup(group.id, group.id, group.token, GroupUpdateResponse);
            }
        }
        private void GroupUpdateResponse(int id, HttpStatusCode code, string response, WebHeaderCollection header)
        {
            ObneTro.Lib.Unity.Log.Logging.Log(typeof(GroupState).Name, string.Format("Update group {0}.", id));
            // OK upserts the parsed group and loads its themes, Forbidden is logged, and all other
            // codes are ignored. No path notifies observers.
            switch (code)
            {
                case HttpStatusCode.OK:
                    Group group = Json.FromJson<Group>(response);
                    AddGroup(group);
                    MonoBehaviorSingleton<ApplicationUtility>.Instance.Themes.LoadThemesForGroup(group);
                    break;
                case HttpStatusCode.Forbidden:
                    ObneTro.Lib.Unity.Log.Logging.LogError(this, "Invalid Group with code " + id);
                    break;
            }
        }
        /// <summary>
        /// A valid code has two dash-separated parts: an integer id and an 8-character alphanumeric
        /// token. E.g. "12-ab12cd34" passes, while "12-AB12" fails the length check and
        /// "1-2-ABCDEFGH" fails the part count.
        /// </summary>
        public bool GroupCodeIsValid(string code)
        {
            if (string.IsNullOrEmpty(code)) { ObneTro.Lib.Unity.Log.Logging.LogError(this, "The group code " + code + " is invalid (null or empty)"); return false; }
            var split = code.Split('-');
            if (split.Length != 2) { ObneTro.Lib.Unity.Log.Logging.LogError(this, "The group code " + code + " , has in invalid format (id-token)"); return false; }
            // The token is uppercased only for these checks; the caller keeps the original case.
            var token = split[1].ToUpper();
            if (!int.TryParse(split[0], out int result)) { ObneTro.Lib.Unity.Log.Logging.LogError(this, "The group code " + code + ", has a non integer id " + split[0]); return false; }
            if (token.Length != 8) { ObneTro.Lib.Unity.Log.Logging.LogError(this, "The group code " + code + " has an invalid token format, these " + token + " must have exact 8 signs"); return false; }
            // The length check has already fixed the token at 8 characters, so this pattern only
            // rejects non-alphanumeric characters.
            if (!new Regex("^[a-zA-Z0-9]*$").IsMatch(token)) { ObneTro.Lib.Unity.Log.Logging.LogError(this, "The group code " + code + " has an invalid token format, these " + token + " must have only alphanumeric signs)"); return false; }
            return true;
        }
    }
    /// <summary>
    /// Serializable pairing of a cluster code with its moods; the list starts empty rather than
    /// null.
    /// </summary>
    [Serializable]
    public class MoodLogEntry
    {
        public string clusterCode;
        public List<Mood> moods = new List<Mood>();
    }
}
