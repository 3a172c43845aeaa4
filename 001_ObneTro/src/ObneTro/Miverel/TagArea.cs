using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tag = ObneTro.Lib.Unity.UI.Tag.Tag;

namespace ObneTro.Miverel
{
    /// <summary>
    /// Shows inactive and active tags as rows cloned from a template; pressing a row moves its tag
    /// to the other area.
    /// </summary>
    public class TagArea : MonoBehaviour
    {
        public TagGameObj tagTemplate;
        public GameObject inactiveArea;
        public GameObject activeArea;

        private readonly List<TagGameObj> rows = new List<TagGameObj>();

        public List<Tag> ActiveTags { get; } = new List<Tag>();

        public void Init(List<Tag> inactiveTags, List<Tag> activeTags)
        {
            foreach (TagGameObj row in rows)
            {
                Destroy(row.gameObject);
            }
            rows.Clear();
            ActiveTags.Clear();

            foreach (Tag tag in inactiveTags)
            {
                AddRow(tag, false);
            }
            foreach (Tag tag in activeTags)
            {
                AddRow(tag, true);
            }
        }

        private void AddRow(Tag tag, bool active)
        {
            TagGameObj row = Instantiate(tagTemplate, (active ? activeArea : inactiveArea).transform, false);
            row.name = tag.name;
            row.isActiveTag = active;
            row.Init(tag.name, tag.count, tag.id);
            row.GetComponent<Button>().onClick.AddListener(() => Toggle(tag, row));
            row.gameObject.SetActive(true);
            rows.Add(row);
            if (active)
            {
                ActiveTags.Add(tag);
            }
        }

        /// <summary>
        /// The row moves to the end of the other area and shows its tag again, with the remove mark
        /// when it is active.
        /// </summary>
        private void Toggle(Tag tag, TagGameObj row)
        {
            row.isActiveTag = !row.isActiveTag;
            row.transform.SetParent((row.isActiveTag ? activeArea : inactiveArea).transform);
            row.Init(tag.name, tag.count, tag.id);
            if (row.isActiveTag)
            {
                ActiveTags.Add(tag);
            }
            else
            {
                ActiveTags.Remove(tag);
            }
        }
    }
}
