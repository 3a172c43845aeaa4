/*
 * Loads the user tags for every group the user belongs to and hands them to two views. Plain tags
 * go to the tag area, split into active and inactive tags. Tags that carry collection attributes
 * go to the collection controller. Start sends one request per group and records each one in
 * tagRequests. TagsReceived matches each response to its request by id, parses it, and removes the
 * request. Once no request is pending, TagsLoaded removes duplicate tags by id and initializes
 * both views. GetActiveTags gathers the chosen ids from both views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObneTro.Lib.Unity.Components.Multilanguage;
using ObneTro.Lib.Unity.Json;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel {
  public class UserTagsController : MonoBehaviour {
    public TagArea tagArea;
    public UserTagsCollectionsController userTagsCollectionController;

    private readonly List<UserTagRequest> tagRequests = new List<UserTagRequest>();
    private readonly List<UserTag> tags = new List<UserTag>();
    private readonly List<UserTagCollection> collections = new List<UserTagCollection>();

    /// <summary>
    /// Pairs a pending backend request with its group so that a response can be traced back by id.
    /// </summary>
    private class UserTagRequest {
      public readonly Group group;
      public readonly int id;

      public UserTagRequest(Group group, int id) {
        this.group = group;
        this.id = id;
      }
    }

    public void OpenDataProtectionPopup() {
      var popup = new DialogPopUp {
        Head = MultilanguageManager.Instance.GetTextForKey("ML_DATA_PROTECTION"),
        Body = MultilanguageManager.Instance.GetTextForKey("ML_DATA_PROTECTION_BODY")
      };

      popup.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_NEXT"), () => { });
      popup.Show();
    }

    public void Start() {
      RequestAllTags();
    }

    public bool IsValid() {
      return userTagsCollectionController.IsValid();
    }

    public List<int> GetActiveTags() {
      var result = new List<int>();
      result.AddRange(tagArea.ActiveTags.Select(tag => tag.id).ToList());
      result.AddRange(userTagsCollectionController.GetActiveTags());
      return result;
    }

    private void RequestAllTags() {
      foreach (var group in MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.Groups.Groups) {
        // The request id is the group's hash code, and TagsReceived uses the same value to find
        // the request.
        var request = new UserTagRequest(group, group.GetHashCode());
        tagRequests.Add(request);
        SKBackendAPI.Instance.GetUserTags(request.id, TagsReceived, group);
      }
    }

    private void TagsReceived(int id, System.Net.HttpStatusCode code, string response, System.Net.WebHeaderCollection header) {
      var request = tagRequests.Find(x => x.id == id);
      // A response with an unknown id changes nothing and does not count toward completion.
      if (request == null) {
        Logging.LogError("UserTagsSettingsController: Request could not be found, ignoring backend response.");
        return;
      }

      if (code == System.Net.HttpStatusCode.OK) {
        Logging.Log($"UserTagsSettingsController: Received tags for group {request.group.name}");
        var userTags = response.FromJson<UserTags>();
        foreach (var userTag in userTags.userTags) {
          // Tags with attributes are parsed as collection tags; tags without keep a null
          // userTagCollection and stay plain tags.
          if(userTag.attributes != null) {
            var collection = userTag.attributes.FromJson<UserTagCollection>();
            userTag.userTagCollection = collection;
          }
        }
        var collectionTags = userTags.userTags.Where(userTag => userTag.userTagCollection != null).ToList();
        userTags.userTags = userTags.userTags.Where(userTag => userTag.userTagCollection == null).ToList();
        foreach (var collectionTag in collectionTags) {
          // Tags are merged by collection key across all groups; name, min and max come from the
          // first tag seen for that key.
          var index = collections.FindIndex(collection => collection.collection == collectionTag.userTagCollection.collection);
          if(index == -1) {
            collections.Add(new UserTagCollection {
              name = collectionTag.userTagCollection.name,
              collection = collectionTag.userTagCollection.collection,
              min = collectionTag.userTagCollection.min,
              max = collectionTag.userTagCollection.max,
              userTags = new List<UserTag> { collectionTag }
            });
          } else {
            collections[index].userTags.Add(collectionTag);
          }
        }
        // Tags from a group with an empty token go to the front of the list, so the de-duplication
        // in TagsLoaded keeps those copies.
        if(request.group.token != "") {
          tags.AddRange(userTags.userTags);
        } else {
          tags.InsertRange(0, userTags.userTags);
        }
      } else {
        Logging.LogError("UserTagsSettingsController: Status Code for backend response is not 200, ignore it.");
      }
      // Failed responses are removed too, so one error does not block TagsLoaded.
      tagRequests.Remove(request);
      // When there are no groups, no request is sent and TagsLoaded is never called.
      if (tagRequests.Count < 1) {
        TagsLoaded();
      }
    }

    private void TagsLoaded() {
      // GroupBy keeps first-seen order and First keeps the earliest copy of each id, so a tag
      // appearing as ids 5, 5, 7 leaves one 5 and one 7.
      List<UserTag> tagsNoDuplications = tags.GroupBy(x => x.id).Select(x => x.First()).ToList();
      foreach (var collection in collections) {
        collection.userTags = collection.userTags.GroupBy(x => x.id).Select(x => x.First()).ToList();
      }
      var activeTagIds = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.User.Tags;
      // Tags are split by the user's stored tag ids; both lists use 0 as the second constructor
      // argument.
      var activeTags = tagsNoDuplications.Where(x => activeTagIds.Contains(x.id)).Select(y => new Lib.Unity.UI.Tag.Tag(y.name, 0, y.id)).ToList();
      var inactiveTags = tagsNoDuplications.Where(x => !activeTagIds.Contains(x.id)).Select(y => new Lib.Unity.UI.Tag.Tag(y.name, 0, y.id)).ToList();
      tagArea.Init(inactiveTags, activeTags);

      userTagsCollectionController.Init(collections);
    }
  }
}
