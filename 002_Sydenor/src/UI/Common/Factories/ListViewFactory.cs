/*
 * Creates list views and styles their scrollbars. SetStyle sets the scrollbar thickness to 6 and
 * then applies the shared scroll view styling from ScrollViewFactory. A null list view makes it
 * return without doing anything.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Common.Factories
{
    public static class ListViewFactory
    {
        public static UIListView Create(Transform parent)
        {
            var listView = UIRect.Create<UIListView>(parent, null);
            
            SetStyle(listView);
            
            return listView;
        }

        public static void SetStyle(UIListView listView)
        {
            if (listView == null)
            {
                return;
            }
            
            listView.SetScrollbarThickness(6);
            
            ScrollViewFactory.SetStyle(listView);
        }
    }
}
