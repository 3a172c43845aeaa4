/*
 * Manages the user settings scene. Several on/off options are shown as sliders: Start sets each
 * slider to 1 or 0 from the stored setting. UpdateValues writes them back, with any value above
 * 0.5 counting as on. Settings are written back only when UpdateValues runs, which Close does
 * before closing the scene. The controller also watches the group list to keep a comma-separated
 * preview of group names current. It buttons into the group, user tag and notification scenes, and
 * it checks start view choices against the stored flags.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Unity.Components.Multilanguage;

namespace ObneTro.Miverel {
  public class UserSettingsController : SceneController, ElbeNo.Pattern.IObserverListener {
    [FormerlySerializedAs("NearbyOptionSlider")]
    public Slider nearbyOptionSlider;
    public Slider dorsNewsSlider;
    [FormerlySerializedAs("PopularOptionSlider")]
    public Slider popularOptionSlider;
    [FormerlySerializedAs("TagSearchOptionSlider")]
    public Slider tagSearchOptionSlider;
    [FormerlySerializedAs("SearchOptionSlider")]
    public Slider searchOptionSlider;
    [FormerlySerializedAs("TwitterOptionSlider")]
    public Slider twitterOptionSlider;
    [FormerlySerializedAs("CurrentGroupsPreview")]
    public Text currentGroupsPreview;
    public Dropdown dropdown;
    public GameObject notificationSettings;

    /// <summary>
    /// Writing the values before closing keeps slider changes that would otherwise be lost with the
    /// scene.
    /// </summary>
    public override void Close() {
      UpdateValues();
      SceneMgr.CloseScene(null);
    }

    protected override void Awake() {
      base.Awake();
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Groups.Subscribe(this);
    }

    // Use this for initialization
    protected void Start() {
      // Booleans map to the slider ends, true to 1 and false to 0, matching the 0.5 threshold used
      // in UpdateValues.
      nearbyOptionSlider.normalizedValue = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowNearbyThemes?1:0;
      popularOptionSlider.normalizedValue = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowCurrentThemes?1:0;
      tagSearchOptionSlider.normalizedValue = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowTagSearch?1:0;
      searchOptionSlider.normalizedValue = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowSearch?1:0;
      twitterOptionSlider.normalizedValue = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowTwitter?1:0;
      dorsNewsSlider.normalizedValue = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.News?1:0;
      // The dropdown index is the StartView enum's underlying value, and DropDownChanged casts it
      // back the same way.
      dropdown.value = (int)MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.StartView;
      // Notification settings stay visible only on Android, iOS and in the editor.
      if (UnityEngine.Application.platform != RuntimePlatform.Android && UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer && !UnityEngine.Application.isEditor) {
        notificationSettings.SetActive(false);
      }

      SetGroupPreview();
    }

    #region Group Settings
    public void OpenGroupSettings() {
      SceneMgr.OpenScene("005-GroupsSettings");
    }
    #endregion

    #region UserTags Settings
    public void OpenUserTagsSettings() {
      SceneMgr.OpenScene("006-UserTagsSettings");
    }
    #endregion

    #region Notification Settings
    public void OpenNotificationSettings() {
      SceneMgr.OpenScene("013-NotificatioNSettings");
    }
    #endregion

    private void OnDestroy() {
      // When the singleton is already destroyed, the ?. skips the call.
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance?.Groups.UnSubscribe(this);
    }

    private void SetGroupPreview() {
      // Names are joined with a comma and no space; groups "A" and "B" give "A,B".
      currentGroupsPreview.text = string.Join(",", MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Groups.Groups.Select(x => x.name).ToArray());
    }

    public void UpdateValues() {
      // A slider counts as on only above the midpoint; a value of exactly 0.5 stores false.
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowTwitter = twitterOptionSlider.normalizedValue > 0.5;
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowSearch = searchOptionSlider.normalizedValue > 0.5;
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowTagSearch = tagSearchOptionSlider.normalizedValue > 0.5;
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowNearbyThemes = nearbyOptionSlider.normalizedValue > 0.5;
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowCurrentThemes = popularOptionSlider.normalizedValue > 0.5;
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.News = dorsNewsSlider.normalizedValue > 0.5;
    }

    public void DropDownChanged(int value) {
      // Indices 0, 1 and 3 are accepted only while their feature flag is on in the stored
      // settings, not the sliders, which are written back only on Close. Indices 2 and 4 are
      // always accepted. For example, choosing 1 while ShowNearbyThemes is false sets the dropdown
      // back to the stored StartView. Any other index is also rejected.
      if(value == 0 && MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowCurrentThemes ||
          value == 1 && MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowNearbyThemes ||
          value == 2 ||
          value == 3 && MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.ShowSearch ||
          value == 4) {
        MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.StartView = (StartView)value;
      } else {
        // Setting dropdown.value may raise the change event again with the stored value; that
        // value is handled by the same checks.
        dropdown.value = (int)MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Settings.StartView;
      }
    }

    public void ObserverChanged(object obj) {
      SetGroupPreview();
    }
  }
}
