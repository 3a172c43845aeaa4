using System;
using UnityEngine;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Utility;

namespace ObneTro.Miverel
{
    [System.Serializable]
    public class MiverelImage
    {
        #region DECLARE_VARS
        public int id;

        /// <summary>
        /// Base64-encoded image data.
        /// </summary>
        public string image;

        private Sprite sprite;

        public Sprite Sprite { get => sprite; set => sprite = value; }
        #endregion

        #region FUNCTIONS
        /// <summary>
        /// Takes json string and converts it to a MiverelImage object
        /// 
        /// @param json-string data string
        /// @return           return MiverelImage object
        /// </summary>
        public static MiverelImage FromJson(string data)
        {
            return JsonUtility.FromJson<MiverelImage>(data);
        }

        /// <summary>
        /// Generate an image from the base64 string
        /// </summary>
        public void LoadSprite()
        {
            // The private sprite is not filled by FromJson. Sprite stays null until this is
            // called.
            sprite = Util.Base64ToSprite(image);
        }

        #endregion
    }
}
