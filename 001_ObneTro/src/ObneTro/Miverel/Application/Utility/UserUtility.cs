/*
 * Manages the app's user record, choosing between the release and dev UserState by the backend's
 * UsingDev flag; both states are taken from the application state at construction. CreateUser
 * posts a new user and stores the reply, and GetUserUpdates fetches the server's valid, name and
 * tags. UpdateUserTags changes tags locally, puts the user and, on success, fetches it again.
 * Changes through the User setter, GetUserCallback and UpdateUserTags notify observers;
 * OverwriteUser does not.
 */
using System.Collections.Generic;
using UnityEngine;
using ObneTro.Lib.Unity.Json;
using ObneTro.Lib.Unity.Log;
using ObneTro.Miverel.Application.State;


namespace ObneTro.Miverel.Application.Utility
{
    public class UserUtility : AbstractStateUtility
    {
        /// <summary>
        /// Both references are fixed at construction. Later changes reach them only through Update,
        /// which copies into these same objects.
        /// </summary>
        private readonly UserState user;
        private readonly UserState devUser;
        /// <summary>
        /// Guards CreateUser so only one post request runs at a time. The callback resets it when
        /// it finishes.
        /// </summary>
        private bool createUserRequestIsRunning;
        public UserUtility(global::MiverelApplication.State.ApplicationState state) : base(state)
        {
            user = state.user;
            devUser = state.devUser;
        }



        // User
        protected override ElbeNo.Pattern.Observer Observer()
        {
            // Creates the observer on first call, bound to whichever UserState User returns at
            // that moment. Switching dev mode later does not rebind it.
            return observer ?? (observer = new ElbeNo.Pattern.Observer(User));
        }

        public int UserId => User.id;

        public List<int> Tags => User.tags;

        private UserState User
        {
            get
            {
                // Checked on every access, so switching the backend mode redirects all reads and
                // writes to the other stored user.
                if (!Lib.Unity.Pattern.MonoBehaviorSingleton<global::MiverelApplication.Utility.ApplicationUtility>.Instance.Backend.UsingDev)
                {
                    return user;
                }

                return devUser;
            }

            // The setter never replaces the field. It copies the value into the selected
            // UserState, then notifies observers.
            set
            {
                UpdateUser(value);
                NotifyObservers();
            }
        }

        private void UpdateUser(UserState newUser)
        {
            User.Update(newUser);
        }

        public void CreateUser()
        {
            // A second call while a request is pending returns without sending anything.
            if (createUserRequestIsRunning)
            {
                return;
            }

            createUserRequestIsRunning = true;
            SKBackendAPI.Instance.PostUser(CreateUserCallback);
        }

        private void CreateUserCallback(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header)
        {
            try
            {
                if (code == System.Net.HttpStatusCode.OK)
                {
                    ObneTro.Miverel.Application.State.User newUser = Json.FromJson<ObneTro.Miverel.Application.State.User>(response);
                    Logging.Log(this, $"User: User created with id {newUser.id}");
                    // Goes through the User setter, which copies into the selected state and
                    // notifies observers.
                    User = new UserState(newUser.id, newUser.created, newUser.valid, newUser.name, newUser.tags);
                }
                else
                {
                    Logging.LogError(this, $"User: Can't create user, because of a code: {code} error.");
                }
            }
            catch (System.Exception e)
            {
                Logging.LogError(this, "User: Can't create user. Exception, read below! ");
                Logging.LogException(e);
            }
            // Runs after success, error codes and exceptions alike, so a later CreateUser can try
            // again.
            createUserRequestIsRunning = false;
        }

        public void GetUserUpdates()
        {
            // Uses the id of the currently selected user; the callback does not use its own id
            // argument.
            SKBackendAPI.Instance.GetUser(UserId, GetUserCallback);
        }

        private void GetUserCallback(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header)
        {
            if (code == System.Net.HttpStatusCode.OK)
            {
                ObneTro.Miverel.Application.State.User serverUser = Json.FromJson<ObneTro.Miverel.Application.State.User>(response);
                Logging.Log(this, $"User: Successful received updates for User {serverUser.id}.");
                // Only valid, name and tags come from the server; id and created stay local. A
                // non-OK code changes nothing and only logs.
                User.valid = serverUser.valid;
                User.name = serverUser.name;
                User.tags = serverUser.tags;
                NotifyObservers();
            }
            else
            {
                Logging.LogError(this, $"User: Error while updating, backend response with {code}");
            }
        }


        public void UpdateUserTags(List<int> userTags)
        {

            // Stores the given list itself and notifies before the server call, so observers see
            // the new tags even if the put fails.
            User.tags = userTags;
            NotifyObservers();
            SendUserUpdatesAndSync();
        }

        public void SendUserUpdatesAndSync()
        {
            // Serialises the selected user through ToUser.
            SKBackendAPI.Instance.PutUser(-1, Json.ToJson(this.User.ToUser()), PutUserCallback);
        }

        private void PutUserCallback(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header)
        {
            if (code == System.Net.HttpStatusCode.OK)
            {
                Logging.Log(this, "User: Successful updated.");
                // A successful put is followed by a fresh get, so local valid, name and tags end
                // up matching the server's reply.
                GetUserUpdates();
            }
            else
            {
                Logging.LogError(this, $"User: Error while updating, backend response with {code}");
            }
        }

        /// <summary>
        /// Copies into both stored users directly, whatever the backend mode, and sends no
        /// notification.
        /// </summary>
        public void OverwriteUser(UserState user, UserState devUser)
        {
            this.user.Update(user);
            this.devUser.Update(devUser);
        }
    }
}
