/*
 * Feeds a grid view: it creates tiles, binds data by index, reports the item count and tile size,
 * and attaches analytics by row and column.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Views.GridView
{
    public interface IGridViewDataSource
    {
        UIRect CreateItem(Transform transform);
        void SetData(UIRect item, int index);
        int GetItemCount();
        Vector2 TileSize();
        void SetAnalytics(UIRect item, int row, int column);
    }
}
