/*
 * Scrolls a ScrollView so that a target element comes into view with given margins, and CSS
 * classes on the target can replace the vertical rule. Both rects are compared in content
 * coordinates. The target's rect is mapped into the content container, and the viewport rect is
 * shifted by the current offset. The resulting change is masked to the view's scroll axis and
 * added to scrollOffset.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Scrollers
{
    public static class ScrollViewExtensions
    {
        public const string NavigateToTopClassName = "navigation-top";
        public const string NavigateToBottomClassName = "navigation-bottom";
        public const string NavigateCenterClassName = "navigation-center";

        /// <summary>
        /// In each margin vector, x is the leading margin (top or left) and y is the trailing one
        /// (bottom or right).
        /// </summary>
        public static void ScrollToWithMargin(this UnityEngine.UIElements.ScrollView me, VisualElement target,
            Vector2 verticalMargins, Vector2 horizontalMargins)
        {
            var targetVisibleRect = target.ChangeCoordinatesTo(me.contentContainer, target.contentRect);
            var visibleRect = me.contentRect;

            visibleRect.position += me.scrollOffset;

            var scrollOffset = Vector2.zero;

            if (target.ClassListContains(NavigateToTopClassName))
            {
                // Extreme values jump toward the top or bottom end instead of computing an exact
                // distance.
                scrollOffset.y = float.MinValue;
            }
            else if (target.ClassListContains(NavigateToBottomClassName))
            {
                scrollOffset.y = float.MaxValue;
            }
            else if (target.ClassListContains(NavigateCenterClassName))
            {
                var targetCenter = targetVisibleRect.position + targetVisibleRect.size * 0.5f;
                var visibleCenter = visibleRect.size * 0.5f;

                // For example, with a target centre y of 500, a viewport height of 200 and an
                // offset of 100, the change is 500 - 100 - 100 = 300. The new offset of 400 puts
                // the target's centre mid-viewport. This branch also sets x.
                scrollOffset = targetCenter - visibleCenter - me.scrollOffset;
            }
            else
            {
                // The bottom edge is checked first and the top check can overwrite it, so the top
                // edge wins for a target taller than the viewport. For a viewport spanning y 100
                // to 300, a target spanning 280 to 350 and a bottom margin of 10, the change is
                // 60.
                if (visibleRect.yMax < targetVisibleRect.yMax + verticalMargins.y)
                {
                    scrollOffset.y = targetVisibleRect.yMax - visibleRect.yMax + verticalMargins.y;
                }

                if (visibleRect.yMin > targetVisibleRect.yMin - verticalMargins.x)
                {
                    scrollOffset.y = targetVisibleRect.yMin - visibleRect.yMin - verticalMargins.x;
                }
            }

            // The horizontal fit runs for every case, class-based ones included, and can replace
            // the x that centering computed.
            if (visibleRect.xMax < targetVisibleRect.xMax + horizontalMargins.y)
            {
                scrollOffset.x = targetVisibleRect.xMax - visibleRect.xMax + horizontalMargins.y;
            }

            if (visibleRect.xMin > targetVisibleRect.xMin - horizontalMargins.x)
            {
                scrollOffset.x = targetVisibleRect.xMin - visibleRect.xMin - horizontalMargins.x;
            }

            // The offset is masked only after all rules have run, so a single-axis view never
            // moves on its other axis.
            if (me.mode == ScrollViewMode.Vertical)
            {
                scrollOffset.x = 0;
            }
            else if (me.mode == ScrollViewMode.Horizontal)
            {
                scrollOffset.y = 0;
            }

            me.scrollOffset += scrollOffset;
        }
    }
}
