/*
 * Implementers refresh themselves from the ScrollableListItem passed to UpdateItem.
 */
namespace ObneTro.Lib.Unity.UI.ScrollableList
{
    public interface IScrollableListItem
    {
        void UpdateItem(ScrollableListItem item);
    }
}
