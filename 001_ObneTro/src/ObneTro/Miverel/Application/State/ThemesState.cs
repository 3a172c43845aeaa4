/*
 * Serializable theme data: Theme carries a theme's metadata, and ThemeList holds string entries
 * with the ETag given alongside them. ThemesState keeps the active theme, all known themes and
 * three such lists. ThemeList.CreateThemeListToThemeList builds a list from a JSON array string
 * through Util.GetJsonArray.
 */
using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Json;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Utility;


namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class Theme : JsonObject
    {
        public string name;
        public string access;
        public List<string> appIds;
        public int circleImageId;
        public string code;
        public long created;
        public string description;
        public string dorsUrl;
        public long end;
        public string image;
        public int imageId;
        public float latitude;
        public int linkImageId;
        public string linkImage;
        public string linkText;
        public string linkUrl;
        public float longitude;
        public long priority;
        public string qrCode;
        public long start;
        public string url;
        public string twitterUrl;
        public string eTag;
        public long lastVote;
        public int numberOfNews;
        public long lastDorsUpdateTimestamp;
        /// <summary>
        /// Copies this theme's eTag and lastVote onto the given theme and returns that same object.
        /// The caller can then keep these two values on a newer Theme instance; the argument's
        /// other fields stay as they are.
        /// </summary>
        public Theme Update(Theme theme)
        {
            theme.eTag = eTag;
            theme.lastVote = lastVote;
            return theme;
        }
    }

    [Serializable]
    public class ThemeList
    {
        public List<string> Themes = new List<string>();

        public string ETag;

        public static ThemeList CreateThemeListToThemeList(string json, string eTag)
        {
            // Copies the parsed array into a new list and stores eTag exactly as passed, which may
            // be null.
            return new ThemeList { Themes = new List<string>(Util.GetJsonArray<string>(json)), ETag = eTag};
        }
    }

    [Serializable]
    public class ThemesState
    {
        public Theme activeTheme;
        public List<Theme> themes = new List<Theme>();
        /// <summary>
        /// my, current and nearby each start as an empty ThemeList with a null ETag.
        /// </summary>
        public ThemeList my = new ThemeList();
        public ThemeList current = new ThemeList();
        public ThemeList nearby = new ThemeList();
    }
}
