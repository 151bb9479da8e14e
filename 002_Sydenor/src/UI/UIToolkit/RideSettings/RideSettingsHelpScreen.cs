/*
 * Runs an overlay help screen whose content sits in a horizontal ScrollView, paged left and right
 * in fixed 680-pixel steps by two arrow elements. LoadViews looks up the required elements and
 * wires their clicks. After that, both the scroller's value changes and the first geometry change
 * call UpdateArrowButtons. That method shows an arrow only while the view can still scroll that
 * way, and it moves focus off an arrow button that is about to be hidden. SetUpNavigation links
 * the close button and the two arrow buttons for directional input. The first-time info block
 * stays hidden until ShowFirstTimeInfo is set, which relies on LoadViews having assigned it first.
 */
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.RideSettings
{
    public class RideSettingsHelpScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// The underlying values act as sign multipliers in Scroll: Left subtracts ScrollDelta and
        /// Right adds it.
        /// </summary>
        private enum ScrollDirection
        {
            Left = -1,
            Right = 1,
        }

        /// <summary>
        /// Horizontal pixels moved per arrow click; from offset 0 a Right click requests 680, and a
        /// Left click from 680 requests 0 again.
        /// </summary>
        private const int ScrollDelta = 680;

        private VisualElement firstTimeInfo;
        private Button closeButton;
        private VisualElement leftArrow;
        private Button leftButton;
        private VisualElement rightArrow;
        private Button rightButton;
        private ScrollView scrollView;

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }

        public override void OnEscape()
        {
            Close();
        }

        public bool ShowFirstTimeInfo
        {
            // Write-only, and it dereferences firstTimeInfo, so it can only be set after LoadViews
            // has run.
            set => firstTimeInfo.SetDisplay(value);
        }


        protected override void LoadViews()
        {
            base.LoadViews();

            firstTimeInfo = root.AssertQ(@"FirstTimeInfo");
            // Starts hidden so that only callers using ShowFirstTimeInfo reveal it.
            firstTimeInfo.SetDisplay(false);

            closeButton = root.AssertQ<Button>(@"CloseButton");
            closeButton.Clicked(Close);

            leftArrow = root.AssertQ(@"LeftScrollArrow");
            leftArrow.Clicked(() => Scroll(ScrollDirection.Left));
            leftButton = leftArrow.AssertQ<Button>(@"Button");
            leftButton.Clicked(() => Scroll(ScrollDirection.Left));

            rightArrow = root.AssertQ(@"RightScrollArrow");
            rightArrow.Clicked(() => Scroll(ScrollDirection.Right));
            rightButton = rightArrow.AssertQ<Button>(@"Button");
            rightButton.Clicked(() => Scroll(ScrollDirection.Right));

            scrollView = root.AssertQ<ScrollView>(@"ScrollView");
            // Reacts to every offset change, whether it comes from the arrows or from dragging, so
            // arrow visibility tracks the real position.
            scrollView.horizontalScroller.valueChanged += _ => UpdateArrowButtons();
            // Layout widths are only meaningful after the first layout pass, so the initial arrow
            // state is computed once the geometry is known.
            scrollView.RegisterCallbackOnce<GeometryChangedEvent>(_ => UpdateArrowButtons());
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            base.SetUpNavigation(navigationToSet);
            // Focus starts on the close button, which links down to the right arrow and left to
            // the left arrow.
            navigation.Default = closeButton;
            closeButton.Navigation(navigationToSet).
                Down(rightButton).
                Left(leftButton);
            leftButton.Navigation(navigationToSet)
                .Right(rightButton)
                .Up(closeButton);
            rightButton.Navigation(navigationToSet)
                .Left(leftButton)
                .Up(closeButton);
        }

        private void UpdateArrowButtons()
        {
            var currentOffset = scrollView.scrollOffset.x;

            // Farthest reachable offset, clamped at zero; with content 2000 wide and a viewport of
            // 680 it is 1320, and narrower content gives 0.
            var maxScroll = Mathf.Max(0, scrollView.contentContainer.layout.width - scrollView.contentViewport.layout.width);
            // The 0.1 tolerance absorbs float rounding at either end; at offset 1320 with a
            // maximum of 1320, canScrollRight is false.
            var canScrollLeft = currentOffset > 0.1f;
            var canScrollRight = currentOffset < maxScroll - 0.1f;

            // Nothing to do when both arrows already have the wanted visibility, which skips the
            // focus handling below.
            if (leftArrow.GetDisplay() == canScrollLeft && rightArrow.GetDisplay() == canScrollRight)
            {
                return;
            }

            // A focused left button is about to be hidden. The right arrow's display is set first
            // so that the new focus target is visible before focus moves, falling back to the
            // close button when neither arrow remains.
            if (!canScrollLeft && leftButton.IsFocused())
            {
                rightArrow.SetDisplay(canScrollRight);
                Focus(canScrollRight ? rightButton : closeButton);
            }

            // Mirror of the case above for a focused right button at the right end.
            if (!canScrollRight && rightButton.IsFocused())
            {
                leftArrow.SetDisplay(canScrollLeft);
                Focus(canScrollLeft ? leftButton : closeButton);
            }

            // Applies the final visibility for both arrows, including any already set in the
            // branches above.
            leftArrow.SetDisplay(canScrollLeft);
            rightArrow.SetDisplay(canScrollRight);
        }

        private void Scroll(ScrollDirection direction)
        {
            // Adds plus or minus 680 to the x offset and keeps the y offset unchanged.
            scrollView.scrollOffset = new Vector2(scrollView.scrollOffset.x + (int)direction * ScrollDelta, scrollView.scrollOffset.y);
        }
    }
}
