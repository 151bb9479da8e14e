/*
 * Feeds a UIListView in sections: a row count per section, items and heights by section and row,
 * an update call, and a header with its height per section. GetHeader must assign its autoDestroy
 * out parameter on every path that returns.
 */
namespace PeldaRia.UI.ListView
{
    public interface IListViewDataSource
    {
        int GetSectionCount(UIListView listView);
        int GetRowCount(UIListView listView, int section);

        UIListViewItem GetItem(UIListView listView, int section, int row);
        void UpdateItem(UIListView listView, int section, int row);
        float GetItemHeight(UIListView listView, int section, int row);
        UIRect GetHeader(UIListView listView, int section, out bool autoDestroy);
        float GetHeaderHeight(UIListView listView, int section);
    }
}
