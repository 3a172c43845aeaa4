/*
 * Represents one row in the group list. Init stores the group's token and code, names the object,
 * and writes the name into its child "Text" component. On Windows and macOS editor or player
 * builds, Init hides the remove icon for groups listed as persistent. Remove looks the group up by
 * token, removes it from the shared group list, and destroys the row.
 */
using UnityEngine;
using UnityEngine.UI;
using ObneTro.Lib.Unity.Pattern;

namespace ObneTro.Miverel {
  public class GroupEntry : MonoBehaviour {

    public Image removeIcon;

    string token;
    Text text;

    string code;

    public void Init(string token, string name, string code) {
      this.token = token;
      // This sets the GameObject's name, not a field of its own.
      this.name = name;
      this.code = code;
      text = transform.Find("Text").GetComponent<Text>();
      text.text = name;
      if(UnityEngine.Application.platform == RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.OSXEditor || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer) {
        if(MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.General.PersistentGroups.Contains(this.code)) {
          removeIcon.gameObject.SetActive(false);
        }
      }
    }

    public void Remove() {
      // The group is found by token only; if no group matches, List.Find returns null and that
      // null is what RemoveGroup receives.
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Groups.RemoveGroup(MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Groups.Groups.Find(group => group.token == token));
      Destroy(gameObject);
    }
  }
}
