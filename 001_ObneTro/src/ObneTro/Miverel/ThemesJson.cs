/*
 * Serializable container for the main theme and the last, popular and nearby theme collections.
 */
using System;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Obsolete;

namespace ObneTro.Miverel {
  [Serializable]
  public class ThemesJson : JsonObject {
    public SKEvent mainTheme;
    public SKLastEvents lastThemes;
    public SKPopularEvents popularThemes;
    public SKNearbyEvents nearbyThemes;
  }
}
