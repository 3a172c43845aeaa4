using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ObneTro.Miverel;
using ObneTro.Lib.Unity.Pattern;
using Tag = ObneTro.Lib.Unity.UI.Tag.Tag;

namespace feature.userTags
{
    /// <summary>
    /// One tag collection (e.g. age): its name and its tags to choose in a tag area; valid when the
    /// number chosen lies within the collection's min..max.
    /// </summary>
    public class UserTagCollectionController : MonoBehaviour
    {
        public Text title;
        public TagArea tagArea;

        private UserTagCollection collection;

        /// <summary>
        /// The tags the user holds start chosen.
        /// </summary>
        public void SetCollection(UserTagCollection collection)
        {
            this.collection = collection;
            title.text = collection.name;
            List<int> userTags = MonoBehaviorSingleton<MiverelApplication.Utility.ApplicationUtility>.Instance.User.Tags;
            List<Tag> tags = collection.userTags.Select(tag => new Tag(tag.name, 0, tag.id)).ToList();
            tagArea.Init(tags.Where(tag => !userTags.Contains(tag.id)).ToList(), tags.Where(tag => userTags.Contains(tag.id)).ToList());
        }

        public bool IsValid()
        {
            int count = tagArea.ActiveTags.Count;
            return count >= collection.min && count <= collection.max;
        }

        public IEnumerable<int> GetActiveTags()
        {
            return tagArea.ActiveTags.Select(tag => tag.id);
        }
    }
}
