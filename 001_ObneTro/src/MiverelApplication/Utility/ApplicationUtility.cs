/*
 * Holds the application's whole state in one static ApplicationState object and exposes helper
 * utilities that each wrap that same instance. Awake loads the state at start-up by trying files
 * in a fixed order that depends on the platform. Save serializes the state to JSON and writes it
 * through FileIO.WriteStringToFileEncrypt to a main file and a backup, and on non-mobile platforms
 * to a second folder as well. Whenever a load or inspector deserialization swaps in a new state
 * object, every utility is rebuilt so it points at that object.
 */
using MiverelApplication.State;
using System;
using System.IO;
using UnityEngine;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Utility.FileIO;
using ObneTro.Miverel.Application.Utility;

namespace MiverelApplication.Utility
{
    public class ApplicationUtility : MonoBehaviorSingleton<ApplicationUtility>, ISerializationCallbackReceiver
    {
        /// <summary>
        /// This field is only a mirror of the static state for Unity serialization; the two are
        /// copied into each other by the callbacks at the end of the class.
        /// </summary>
        [SerializeField] private ApplicationState applicationStateInspector;

        /// <summary>
        /// This must be static because the property initializers below run at construction and
        /// cannot refer to an instance field.
        /// </summary>
        private static ApplicationState applicationState = new ApplicationState();

        /// <summary>
        /// These utilities start out wrapping the default state and are replaced whenever the state
        /// object is replaced.
        /// </summary>
        public UserUtility User { get; private set; } = new UserUtility(applicationState);
        public ThemesUtility Themes { get; private set; } = new ThemesUtility(applicationState);
        public MoodsUtility Moods { get; private set; } = new MoodsUtility(applicationState);
        public GroupsUtility Groups { get; private set; } = new GroupsUtility(applicationState);
        public GeneralUtility General { get; private set; } = new GeneralUtility(applicationState);
        public EvaluationUtility Evaluations { get; private set; } = new EvaluationUtility(applicationState);
        public BackendUtility Backend { get; private set; } = new BackendUtility(applicationState);
        public Settings.SettingsUtility Settings { get; private set; } = new Settings.SettingsUtility(applicationState);

        private ApplicationUtility() { }

        /// <summary>
        /// fileName is resolved against both General.DataPath and DataPathToSpecialFolder, while
        /// backupName is used only under DataPath.
        /// </summary>
        private string fileName = "ApplicationState.jer";
        private string backupName = "ApplicationState.bak";

        public void Save()
        {
            try
            {
                var fileContent = applicationState.ToJson();

                //Save in local folder first
                var localSave = FileIO.WriteStringToFileEncrypt(Path.Combine(General.DataPath, fileName), fileContent, true);

                // The backup and special-folder copies are written only when the local write
                // reports success, so a failed primary write leaves the older backup in place.
                if (localSave)
                {
                    if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                    {
                        //Save backup
                        FileIO.WriteStringToFileEncrypt(Path.Combine(General.DataPath, backupName), fileContent, true);
                    }
                    else
                    {
                        //Save to special folder and backup
                        FileIO.WriteStringToFileEncrypt(Path.Combine(General.DataPathToSpecialFolder, fileName), fileContent, true);
                        FileIO.WriteStringToFileEncrypt(Path.Combine(General.DataPath, backupName), fileContent, true);
                    }

                    Logging.Log(this, "Successful saving application state.");
                }
                else
                {
                    Logging.LogError(this, "Error saving application state.");
                }
            }
            catch (Exception e)
            {
                // Serialization or write exceptions are logged here and never reach the caller.
                Logging.LogException(e);
            }
        }

        private void Awake()
        {
            Load();
        }

        /// <summary>
        /// Mobile platforms try the local file and then the backup. Other platforms try the special
        /// folder, then the local file, then the backup. The first file that reads successfully
        /// wins; if none does, the current state is kept.
        /// </summary>
        public void Load()
        {
            //Iphone and android
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                string file = Path.Combine(General.DataPath, fileName);

                if (LoadAndReadFile(file))
                {
                    return; // Application state successfully loaded
                }

                Logging.Log(this, "Loading application state failed, try to load backup");

                string backupFile = Path.Combine(General.DataPath, backupName);

                // The result is not checked: if the backup is also missing or unreadable, the
                // state stays as it was before Load.
                LoadAndReadFile(backupFile);
            }
            else
            {
                string specialPathFile = Path.Combine(General.DataPathToSpecialFolder, fileName);

                if (LoadAndReadFile(specialPathFile))
                {
                    return; // Application state successfully loaded
                }

                Logging.Log(this, "Loading application state failed, try to load from local folder");

                var localFile = Path.Combine(General.DataPath, fileName);

                if (LoadAndReadFile(localFile))
                {
                    return; // Application state successfully loaded
                }

                Logging.Log(this, "Loading application state failed, try to load backup");

                string backupFile = Path.Combine(General.DataPath, backupName);

                LoadAndReadFile(backupFile);
            }
        }

        /// <summary>
        /// Returns false for a missing file or for any exception, and true only after the state and
        /// the utilities have been replaced.
        /// </summary>
        private bool LoadAndReadFile(string path)
        {
            // The state is assigned only after the read and parse finish, so an exception leaves
            // both the old state and the old utilities untouched.
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                //Read file from disk
                applicationState = FileIO.ReadFileToString(path).FromJson<ApplicationState>();

                //Reassign Getters
                User = new UserUtility(applicationState);
                // Each old utility was created around the previous state object, so without this
                // rebuild they would keep editing an object that Save no longer writes.
                Themes = new ThemesUtility(applicationState);
                Moods = new MoodsUtility(applicationState);
                Groups = new GroupsUtility(applicationState);
                General = new GeneralUtility(applicationState);
                Evaluations = new EvaluationUtility(applicationState);
                Backend = new BackendUtility(applicationState);
                Settings = new Settings.SettingsUtility(applicationState);

                return true; // File read successfully
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                return false; // Reading from file failed
            }
        }

        /************************************************************
         * The following region is only for serialize ApplicationState in inspector
         ************************************************************/

        public void OnBeforeSerialize()
        {
            // Copies the reference to the static state into the serialized field so Unity can
            // serialize and show it in the inspector.
            applicationStateInspector = applicationState;
        }

        public void OnAfterDeserialize()
        {
            // Replaces the static state with the object Unity has just deserialized into the
            // inspector field.
            applicationState = applicationStateInspector;

            // As after Load, the utilities are rebuilt so they edit the state that Save writes.
            User = new UserUtility(applicationState);
            Themes = new ThemesUtility(applicationState);
            Moods = new MoodsUtility(applicationState);
            Groups = new GroupsUtility(applicationState);
            General = new GeneralUtility(applicationState);
            Evaluations = new EvaluationUtility(applicationState);
            Backend = new BackendUtility(applicationState);
            Settings = new Settings.SettingsUtility(applicationState);
        }
    }
}
