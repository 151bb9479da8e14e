/*
 * Gives a UIHorizontalListView its item count, the items, and a width for each index, and carries
 * a settable RowIndex.
 */
namespace PeldaRia.UI.ListView
{
    public interface IHorizontalListViewDataSource
    {
        int GetItemCount(UIHorizontalListView listView);
        UIListViewItem GetItem(UIHorizontalListView listView, int index);
        float GetItemWidth(UIHorizontalListView listView, int index);

        int RowIndex { get; set; }
    }
}
