/*
 * Creates standalone scrollbars 6 units thick with a faint track and a slightly brighter handle,
 * plus a hover pointer. SetStyle ignores null and rounds the track and handle by half the current
 * thickness.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Common.Factories
{
    public static class ScrollbarFactory
    {
        public const float ScrollbarThickness = 6f;

        public static UIScrollbar Create(Transform parent)
        {
            var scrollbar = UIRect.Create<UIScrollbar>(parent, null);
            
            scrollbar.Thickness = ScrollbarThickness;

            SetStyle(scrollbar);
            
            scrollbar.AddComponent<MouseOverPointer>();

            return scrollbar;
        }

        public static void SetStyle(UIScrollbar scrollbar)
        {
            if (scrollbar == null)
            {
                return;
            }
            
            // Half the thickness turns the ends into semicircles. For example, a thickness of 6
            // gives a radius of 3. Set the thickness before calling SetStyle.
            var radius = scrollbar.Thickness / 2f;

            scrollbar.BackgroundColor = Colors.White5;
            scrollbar.SetCornerRadius(radius);
            
            scrollbar.Handle.BackgroundColor = Colors.White20;
            scrollbar.Handle.SetCornerRadius(radius);
        }
    }
}
