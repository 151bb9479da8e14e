/*
 * Supplies a side panel list: it creates item views under a Transform, fills them by index, and
 * reports the count and the max height for each index.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.SidePanelScreen
{
    public interface IListSidePanelDataSource
    {
        UIRect CreateItem(Transform transform);
        void SetData(UIRect item, int index);
        int GetItemCount();
        float MaxItemHeight(int index);
    }
}
