/*
 * Manages the group settings scene, which lists the user's groups and lets the user add one by
 * code. The controller subscribes to the shared group list in Awake and unsubscribes in OnDestroy.
 * Any change to the list triggers ObserverChanged, which rebuilds the rows. AddGroup passes the
 * typed code to LoadGroup. Its callback only shows a success or error popup, because the rows are
 * refreshed through the observer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ObneTro.Lib.Unity.Components.Multilanguage;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel {
  public class GroupsSettingsController : SceneController, ElbeNo.Pattern.IObserverListener {

    public GameObject groupEntry;
    public GameObject groupsContent;
    public InputField groupCode;

    protected override void Awake() {
      base.Awake();
      // Subscribing in Awake means changes made before Start also reach ObserverChanged.
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Groups.Subscribe(this);
    }

    // Use this for initialization
    public void Start() {
      AddGroupsToUI();
    }

    private void OnDestroy() {
      // The null-conditionals skip unsubscription when the singleton or its group list is already
      // gone, for example while the application shuts down.
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance?.Groups?.UnSubscribe(this);
    }

    public void AddGroup() {
      MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Groups.LoadGroup(groupCode.text, AddGroupCallback);
    }

    private void AddGroupsToUI() {
      List<Group> groups = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Groups.Groups;
      // Destroy is deferred to the end of the frame, so the old rows remain children until then
      // while the new ones are added.
      foreach (Transform child in groupsContent.transform) {
        Destroy(child.gameObject);
      }

      foreach (Group group in groups) {
        // Groups whose token is an empty string get no row.
        if (group.token != "") {
          // Passing worldPositionStays true keeps the prefab's world transform, so the local scale
          // is reset to one right after.
          var entry = Instantiate(groupEntry, groupsContent.transform, true);
          entry.name = group.name;
          entry.transform.localScale = new Vector3(1f, 1f, 1f);
          entry.GetComponent<GroupEntry>().Init(group.token, group.name, group.IdCode);
          entry.SetActive(true);
        }
      }
    }

    void AddGroupCallback(bool success, string idCode, string groupName, string errorMessage = null) {
      if (success) {
        var popup = new DialogPopUp {
          Head = MultilanguageManager.Instance.GetTextForKey("ML_GROUPS_SUCCESS_HEADER"),
          Body = MultilanguageManager.Instance.GetTextForKey("ML_GROUPS_SUCCESS") + groupName
        };
        popup.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_NEXT"), () => { });
        popup.Show();
      } else {
        var popup = new DialogPopUp {
          Head = MultilanguageManager.Instance.GetTextForKey("ML_GROUPS_ADD_HEADER")
        };
        // A missing or empty backend message falls back to a generic invalid-code text.
        if(string.IsNullOrEmpty(errorMessage)) {
          popup.Body = MultilanguageManager.Instance.GetTextForKey("ML_GROUPS_ADD_INVALID");
        } else {
          popup.Body = errorMessage;
        }
        popup.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_NEXT"), () => { });
        popup.Show();
      }
    }

    public void ObserverChanged(object obj) {
      AddGroupsToUI();
    }
  }
}
