/*
 * Holds the theme data stored in "themes.jer" under the application's data path. The constructor
 * loads the file at once. A missing file gives an empty ThemesJson rather than an error. SaveSync
 * writes the current data back through the encrypting file writer and logs whether that write
 * succeeded.
 */
using System.IO;
using ObneTro.Lib.Unity.Json;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Utility.FileIO;

namespace ObneTro.Miverel {
  public class Themes {
    ThemesJson themes;

    public Themes() {
      themes = Load();
    }

    public ThemesJson Load() {
      var filePath = Path.Combine(MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.General.DataPath, "themes.jer");
      if (File.Exists(filePath)) {
        // The whole file is read as a string and deserialized from JSON.
        return FileIO.ReadFileToString(filePath).FromJson<ThemesJson>();
      } else {
        return new ThemesJson();
      }
    }

    public void SaveSync() {
      if (FileIO.WriteStringToFileEncrypt(Path.Combine(MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.General.DataPath, "themes.jer"), themes.ToJson(), true)) {
        Logging.Log("Themes: Successful saving themes.");
      } else {
        Logging.LogError("Themes: Error saving themes");
      }
    }
  }
}
