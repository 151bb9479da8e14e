using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Lays rects out in a row inside an area: each keeps its width, spacing between them, the row aligned in the
    /// area and every rect centred on the area's height.
    /// </summary>
    public static class HorizontalLayout
    {
        public static void LayoutGroup<T>(IEnumerable<T> items, Rect area, float spacing, HorizontalAlignment alignment) where T : UIRect
        {
            var rects = items.ToList();
            var rowWidth = rects.Sum(r => r.Width) + spacing * Mathf.Max(0, rects.Count - 1);
            var left = alignment switch
            {
                HorizontalAlignment.Center => area.x + (area.width - rowWidth) / 2,
                HorizontalAlignment.Right => area.x + area.width - rowWidth,
                _ => area.x,
            };
            foreach (var rect in rects)
            {
                rect.Left = left;
                rect.CenterY = area.y + area.height / 2;
                left += rect.Width + spacing;
            }
        }
    }
}
