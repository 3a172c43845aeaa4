using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObneTro.Lib.Unity.Log;

namespace ObneTro.Lib.Unity.Components.Multilanguage
{
    /// <summary>
    /// Gives the app's texts by lexicon key, read once from the lexicon in Resources (Lexicon.json).
    /// </summary>
    public class MultilanguageManager
    {
        private static MultilanguageManager instance;
        private readonly Dictionary<string, string> lexicon = new Dictionary<string, string>();

        public static MultilanguageManager Instance => instance ?? (instance = new MultilanguageManager());

        private MultilanguageManager()
        {
            TextAsset data = Resources.Load("Lexicon") as TextAsset;
            if (data == null)
            {
                Logging.LogError("MultilanguageManager: The lexicon could not be loaded.");
                return;
            }
            lexicon = JsonConvert.DeserializeObject<Dictionary<string, string>>(data.text);
        }

        /// <summary>
        /// An unknown key is logged and given back as its own text.
        /// </summary>
        public string GetTextForKey(string key)
        {
            if (key != null && lexicon.TryGetValue(key, out string text))
            {
                return text;
            }
            Logging.LogWarning("MultilanguageManager: No text for the key " + key + ".");
            return key;
        }
    }
}
