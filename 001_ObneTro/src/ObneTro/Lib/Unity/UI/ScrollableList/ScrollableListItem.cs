using UnityEngine;

namespace ObneTro.Lib.Unity.UI.ScrollableList
{
    /// <summary>
    /// Base of a list row: the identifier of the item it shows and whether the user may remove it.
    /// </summary>
    public class ScrollableListItem : MonoBehaviour
    {
        public string identifier;
        public bool isRemovable;
    }
}
