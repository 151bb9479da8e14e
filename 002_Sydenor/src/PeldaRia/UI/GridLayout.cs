using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldaRia.UI
{
    public static class GridLayout
    {
        /// <summary>
        /// Places the active rects in rows of at most columns, left to right from origin; a row is as
        /// high as its highest rect.
        /// </summary>
        public static void LayoutGroup<T>(IEnumerable<T> rects, Vector2 origin, float horizontalSpacing, float verticalSpacing, int columns = int.MaxValue) where T : UIRect
        {
            var x = origin.x;
            var y = origin.y;
            var rowHeight = 0f;
            var column = 0;
            foreach (var rect in rects.Where(r => r != null && r.Active))
            {
                if (column == columns)
                {
                    column = 0;
                    x = origin.x;
                    y += rowHeight + verticalSpacing;
                    rowHeight = 0;
                }
                rect.Position = new Vector2(x, y);
                x += rect.Width + horizontalSpacing;
                rowHeight = Mathf.Max(rowHeight, rect.Height);
                column++;
            }
        }
    }
}
