/*
 * Keeps the app settings as one shared object, serialized to and from a JSON file with
 * Newtonsoft.Json. On desktop, the first read of Instance works out the file path, loads the file
 * or falls back to defaults, and writes the result straight back, so the file always exists
 * afterwards. Save goes through Instance and then writes that same object to disk. On iOS and
 * Android nothing is cached or stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ObneTro.Miverel
{
    [Serializable]
    public class ApplicationConfig
    {
        /// <summary>
        /// Cached settings object, used on desktop only; once it is set, every later Instance read
        /// returns it.
        /// </summary>
        private static ApplicationConfig instance;
        /// <summary>
        /// Set on the first desktop access and never on mobile, where it stays null so that Save
        /// returns early.
        /// </summary>
        private static string path;
        public string BackendUrl = "https://readapi.mood-app.example/skBackend/api/v1";
        public string NewsUrl = "https://dors.today/data:ajax-json/ask";
        // Mail server of the error reports; empty keeps the one ErrorReporter.Init sets.
        public string SmtpHost;
        public int SmtpPort = 587;
        public bool SmtpTls = true;
        public string Group;

        public long Lastvote = 0;
        public string LastCluster = "";
        public List<string> Cluster = new List<string>();
        public float? Latitude = 0;
        public float? Longitude = 0;
        public List<int> UserTags = new List<int>();
        public long Timeout = 5400;

        public static ApplicationConfig Instance
        {
            get
            {
                // Mobile builds get a fresh default object on every read, so any field changes
                // made there are lost by the next access.
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ||
                    UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
                {
                    return new ApplicationConfig();
                }

                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                     "obnetro GmbH/MIVEREL KAWSAY"),
                        "conf.ini");
                }

                if (instance != null)
                {
                    return instance;
                }

                // instance must be assigned before Save, because Save reads Instance again. The
                // first access writes the loaded or default values back to disk; an empty file
                // gives the defaults.
                instance = Load() ?? new ApplicationConfig();
                Save();
                return instance;
            }
        }

        /// <summary>
        /// A missing file gives the defaults. When the file is present, Newtonsoft builds the
        /// object with the default constructor, so fields not in the JSON keep their initial
        /// values.
        /// </summary>
        private static ApplicationConfig Load()
        {
            if (!File.Exists(path))
            {
                return new ApplicationConfig();
            }

            using (StreamReader reader = File.OpenText(path))
            {
                return (ApplicationConfig) new JsonSerializer().Deserialize(reader, typeof(ApplicationConfig));
            }
        }

        public static void Save()
        {
            // Reading Instance fixes the desktop path; on iOS and Android no file is written.
            ApplicationConfig config = Instance;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (!File.Exists(path))
            {
                // The first save creates the parent folders under ApplicationData, which the
                // writer below needs to open the file.
                new FileInfo(path).Directory?.Create();
            }

            // CreateText truncates any existing file, so each save rewrites the whole object.
            using (StreamWriter writer = File.CreateText(path))
            {
                new JsonSerializer().Serialize(writer, config);
            }
        }
    }
}
