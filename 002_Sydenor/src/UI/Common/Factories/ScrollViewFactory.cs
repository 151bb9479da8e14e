/*
 * Creates scroll views whose horizontal and vertical scrollbars are both styled through
 * ScrollbarFactory. Create sets the thickness before styling, because the scrollbar styling
 * derives its corner radius from the thickness. SetStyle only styles, and returns on null.
 */
using PeldaRia.UI;
using UnityEngine;
using Colors = Sydenor.
    UI.Common.Consts.Colors;

namespace Sydenor.UI.Common.Factories
{
    public static class ScrollViewFactory
    { 
        public const float ScrollbarThickness = 6f;

        public static UIScrollView Create(Transform parent)
        {
            var scrollView = UIRect.Create<UIScrollView>(parent, null);
            
            scrollView.SetScrollbarThickness(ScrollbarThickness);
            
            SetStyle(scrollView);

            return scrollView;
        }

        public static void SetStyle(UIScrollView scrollView)
        {
            if (scrollView == null)
            {
                return;
            }
            
            ScrollbarFactory.SetStyle(scrollView.HorizontalScrollBar);
            ScrollbarFactory.SetStyle(scrollView.VerticalScrollBar);
        }
    }
}
