/*
 * Creates horizontal list views under a parent, gives them a 6-unit scrollbar and applies the
 * shared scroll-view styling.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Common.Factories
{
    public static class HorizontalListViewFactory
    {
        public static UIHorizontalListView Create(Transform parent)
        {
            UIHorizontalListView listView = UIRect.Create<UIHorizontalListView>(parent);
            SetStyle(listView);

            return listView;
        }

        public static void SetStyle(UIHorizontalListView listView)
        {
            // A null view is ignored, so callers may pass an optional view without checking it
            // first.
            if (listView == null)
            {
                return;
            }

            listView.SetScrollbarThickness(6);

            // Apply generic scroll view styles
            ScrollViewFactory.SetStyle(listView);
        }
    }
}
