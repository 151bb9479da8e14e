/*
 * Exposes the list's visible items as an array.
 */
namespace PeldaRia.UI.ListView
{
    public interface IListView
    {
        UIListViewItem[] VisibleItems { get; }
    }
}
