/*
 * Builds one UI entry per user tag collection from a template and keeps each entry's controller.
 * This lets the tag screen ask all of them at once whether the selection is valid and which tags
 * are active.
 */
using feature.userTags;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObneTro.Miverel;

public class UserTagsCollectionsController : MonoBehaviour
{
    public GameObject collectionsArea;
    public GameObject collectionTemplate;

    private List<UserTagCollection> collections;
    private List<UserTagCollectionController> collectionControllers = new List<UserTagCollectionController>();

    public void Init(List<UserTagCollection> collections)
    {
        // Sorts ascending by the collection field and stores the sorted copy, leaving the caller's
        // list as it is.
        this.collections = collections.OrderBy(collection => collection.collection).ToList();
        foreach (UserTagCollection collection in this.collections)
        {
            GameObject collectionGameObject = Instantiate(collectionTemplate);
            collectionGameObject.GetComponent<UserTagCollectionController>().SetCollection(collection);
            collectionGameObject.name = collection.name;
            collectionGameObject.transform.SetParent(collectionsArea.transform);
            // The scale is reset to one after parenting, because SetParent keeps the world scale
            // by default.
            collectionGameObject.transform.localScale = new Vector3(1, 1, 1);
            collectionGameObject.SetActive(true);
            // Each new entry is moved to the top, so the display order is the reverse of the
            // sorted order: collections 1, 2, 3 show as 3, 2, 1.
            collectionGameObject.transform.SetAsFirstSibling();
            this.collectionControllers.Add(collectionGameObject.GetComponent<UserTagCollectionController>());
        }
        // The whole component hides itself when the given list is empty.
        this.gameObject.SetActive(collections.Any());
    }

    /// <summary>
    /// Returns true when every collection is valid, also when there are none.
    /// </summary>
    public bool IsValid()
    {
        foreach (var collectionController in this.collectionControllers)
        {
            if (!collectionController.IsValid())
            {
                return false;
            }
        }

        return true;
    }

    public List<int> GetActiveTags()
    {
        List<int> activeTags = new List<int>();
        foreach (var collectionController in this.collectionControllers)
        {
            // Tags are joined in controller order, and duplicates are not removed.
            activeTags.AddRange(collectionController.GetActiveTags());
        }
        return activeTags;
    }

    private void ClearTags()
    {
        foreach (Transform child in this.collectionsArea.transform)
        {
            Destroy(child.gameObject);
        }

        this.collections.Clear();
    }
}
