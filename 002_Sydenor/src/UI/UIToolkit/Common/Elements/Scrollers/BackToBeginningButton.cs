/*
 * Shows a button that scrolls a ScrollView back to its start, and keeps the button hidden until
 * the view has scrolled past a small offset. The constructor reads the view's mode once. From it,
 * the constructor picks which axis a click resets and which scrollbar changes trigger a visibility
 * check. Layout changes of the view also trigger the check. The button starts hidden, and
 * CheckVisibility then shows or hides it through SetDisplay.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Scrollers
{
    public class BackToBeginningButton : UitkTemplateScript
    {
        /// <summary>
        /// Offset past which the button appears. In vertical mode an offset y of 30 shows it, while
        /// exactly 25 keeps it hidden because the comparison is strict.
        /// </summary>
        private const float ShowButtonOffsetThreshold = 25f;

        private readonly UnityEngine.UIElements.ScrollView scrollView;

        public BackToBeginningButton(Button button, UnityEngine.UIElements.ScrollView scrollView) : base(button)
        {
            this.scrollView = scrollView ?? throw new ArgumentNullException(nameof(scrollView));

            if (scrollView.mode == ScrollViewMode.Vertical)
            {
                // Only the vertical offset is reset, so the horizontal position is kept.
                button.clicked += () => { scrollView.scrollOffset = new Vector2(scrollView.scrollOffset.x, 0); };
                scrollView.verticalScroller.valueChanged += (float _) => CheckVisibility();
            }
            else if (scrollView.mode == ScrollViewMode.Horizontal)
            {
                button.clicked += () => { scrollView.scrollOffset = new Vector2(0, scrollView.scrollOffset.y); };
                scrollView.horizontalScroller.valueChanged += (float _) => CheckVisibility();
            }
            else
            {
                // The two-axis mode resets both axes and listens to both scrollbars.
                button.clicked += () => { scrollView.scrollOffset = Vector2.zero; };
                scrollView.verticalScroller.valueChanged += (float _) => CheckVisibility();
                scrollView.horizontalScroller.valueChanged += (float _) => CheckVisibility();
            }

            // The check also runs after every layout pass of the view, not only when a scroller
            // value changes.
            scrollView.RegisterCallback<GeometryChangedEvent>(_ => CheckVisibility());

            SetDisplay(false);
        }

        private void CheckVisibility()
        {
            // On tvOS visibility is never updated here, so the button keeps the hidden state the
            // constructor gave it.
            if (Platform.IsTvOs)
            {
                return;
            }

            bool visible;

            if (scrollView.mode == ScrollViewMode.Vertical)
            {
                visible = scrollView.scrollOffset.y > ShowButtonOffsetThreshold;
            }
            else if (scrollView.mode == ScrollViewMode.Horizontal)
            {
                visible = scrollView.scrollOffset.x > ShowButtonOffsetThreshold;
            }
            else
            {
                // In the two-axis mode, either axis past the threshold shows the button.
                visible = scrollView.scrollOffset.y > ShowButtonOffsetThreshold ||
                          scrollView.scrollOffset.x > ShowButtonOffsetThreshold;
            }

            SetDisplay(visible);
        }
    }
}
