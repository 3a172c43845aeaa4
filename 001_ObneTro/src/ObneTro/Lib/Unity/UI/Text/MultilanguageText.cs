using ObneTro.Lib.Unity.Components.Multilanguage;

namespace ObneTro.Lib.Unity.UI.Text
{
    /// <summary>
    /// A text that shows the lexicon's text for its key; an empty key keeps the text as set.
    /// </summary>
    public class MultilanguageText : UnityEngine.UI.Text
    {
        private string key;

        public string lexiconKey
        {
            get => key;
            set
            {
                key = value;
                if (!string.IsNullOrEmpty(key))
                {
                    text = MultilanguageManager.Instance.GetTextForKey(key);
                }
            }
        }
    }
}
