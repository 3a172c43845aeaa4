/*
 * Keeps the program's settings as one lazily loaded object that is read from and written back to a
 * JSON file in the user's configuration folder. The first read of Instance loads the file or falls
 * back to field defaults, rewrites four known group codes into their dash-prefixed form, and saves
 * the result at once. Later reads return the cached object. Callers change fields on that object
 * and then call Save to persist them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ObneTro.Miverel.WinService
{
    [Serializable]
    public class ApplicationConfig
    {
        /// <summary>
        /// Runs before any static member is used, so _path is set before Load, Save or Remove touch
        /// the file.
        /// </summary>
        static ApplicationConfig()
        {
            if (String.IsNullOrEmpty(_path))
            {
                _path = Path.Combine(Util.GetConfigPath(), "conf.ini");
            }
        }

        private static ApplicationConfig _instance;
        private static string _path;

        public float? Longitude = 0;
        public float? Latitude = 0;
        public long Lastvote = 0;
        public long Timeout = 5400; // in seconds (1,5h)
        public string Group;
        public string BackendUrl = "https://readapi.example/skBackend/api/v1";
        public string LastCluster = "";
        public List<string> Cluster = new List<string>();
        public List<int> UserTags = new List<int>();
        public string NewsUrl = "https://dors.today/data:ajax-json/ask";
        public string SmtpHost;
        public int SmtpPort = 587;
        public bool SmtpTls = true;

        public static ApplicationConfig Instance
        {
            get
            {
                try
                {
                    if (_instance != null) return _instance;

                    // _instance is assigned before Save runs, so Save's own read of Instance
                    // returns this cached object instead of loading again.
                    _instance = Load();

                    // Fix Group Ids
                    GroupFix();

                    Save();
                    return _instance;
                }
                catch
                {
                    // If Load throws, _instance stays null and the next read tries again; if only
                    // Save throws, the loaded object is already cached and later reads return it.
                    return null;
                }
            }
        }

        private static ApplicationConfig Load()
        {
            // Read json file if exists
            if (File.Exists(_path))
            {
                using (StreamReader file = File.OpenText(_path))
                {
                    var serializer = new JsonSerializer();
                    // Fields absent from the file keep their initializer values.
                    return (ApplicationConfig)serializer.Deserialize(file, typeof(ApplicationConfig));
                }
            }

            return new ApplicationConfig();
        }

        private static void GroupFix()
        {
            switch (_instance.Group)
            {
                // RestApi.GetKey takes the text after the first '-', so each bare code gets a
                // prefix here; any other value is left unchanged.
                case "NBTK11OK":
                    _instance.Group = "7-NBTK11OK";
                    break;
                case "Z7VJVKNE":
                    _instance.Group = "4-Z7VJVKNE";
                    break;
                case "BLTGHPZ2":
                    _instance.Group = "6-BLTGHPZ2";
                    break;
                case "1TQK9OU8":
                    _instance.Group = "2-1TQK9OU8";
                    break;
            }
        }

        public static void Remove()
        {
            if (File.Exists(_path))
            {
                // Only the file is deleted; the cached instance stays in memory, and the next Save
                // writes it back.
                File.Delete(_path);
            }
        }

        public static void Save()
        {
            // Directory create if not exists
            if (!File.Exists(_path))
            {
                FileInfo info = new FileInfo(_path);
                info.Directory?.Create();
            }

            // Write JSON file
            using (StreamWriter file = File.CreateText(_path))
            {
                var serializer = new JsonSerializer();
                // Serializes the cached instance; File.CreateText replaces any earlier content.
                serializer.Serialize(file, Instance);
            }
        }
    }
}
