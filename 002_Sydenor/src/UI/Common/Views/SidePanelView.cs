/*
 * Abstract side panel with a header holding a centered title and a close button. Below it are a
 * vertically scrolling content area and a footer with two buttons under a separator. Subclasses
 * fill the scroll content, react to the buttons through OnResetButton and OnActionButton, and
 * build navigation with ControlButtonsNavigation and GetCloseNode. LayoutChildren places the
 * header from the top and the footer from the bottom. It then sizes the scroll view to fill the
 * gap between the two separators. Every separator made by CreateSeparator is stretched to full
 * width on each layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.SidePanelScreen;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using static Sydenor.UI.Common.Styles.ButtonStyles;

namespace Sydenor.UI.Common.Views
{
    public abstract class SidePanelView : UIView, IPanelView
    {
        protected enum SeparatorAnchor
        {
            Top,
            Bottom,
            None
        }

        public Action NeedsUpdateNavigation { get; set; }

        private const string CloseIconPath = "Images/Design3/MainScreen/ContentMenu/icon-close";
        protected UIScrollView scrollView;
        protected SimpleButton resetButton;
        protected SimpleButton actionButton;

        private SimpleButton closeButton;
        private UIView titleSeparator;
        /// <summary>
        /// Holds every separator, including those placed inside the scroll content, so layout can
        /// stretch them all to the panel width.
        /// </summary>
        private readonly List<UIView> separators = new List<UIView>();

        protected UILabel titleLabel;
        protected UIView buttonsSeparator;

        protected abstract void OnResetButton();
        protected abstract void OnActionButton();
        public abstract void UpdateNavigation(UINavigation navigation);
        protected Transform ContentTransform => scrollView.Content.transform;

        protected float ScrollViewContentHeight
        {
            get => scrollView.Content.Height;
            set => scrollView.Content.Height = value;
        }

        protected UIRect Content => scrollView.Content;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Subtle;

            closeButton = ButtonFactory.Design3.Create(transform, nameof(closeButton), Close.LargeDark, icon: Resources.Load<Sprite>(CloseIconPath));
            titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel), LabelStyles.Uppercase24, Colors.Design3.Text.Default);
            titleSeparator = CreateSeparator(transform);

            scrollView = CreateScrollView();

            buttonsSeparator = CreateSeparator(transform);
            // The buttons start with fixed texts; SetButtonTexts replaces them and resizes the
            // buttons.
            resetButton = ButtonFactory.Design3.Create(transform, nameof(resetButton), Tertiary.XLarge, "Reset", action: OnResetButton);
            actionButton = ButtonFactory.Design3.Create(transform, nameof(actionButton), Accent.XLarge, "Submit", action: OnActionButton);

            // Only a handler assigned before Initialize runs receives this call.
            NeedsUpdateNavigation?.Invoke();
        }

        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            NeedsLayoutChildren = true;
        }

        public void OnClose(Action action)
        {
            // Handlers accumulate, so each call adds one more action to the close button.
            closeButton.Action += action;
        }

        protected UIView CreateSeparator(Transform parent = null, SeparatorAnchor anchor = SeparatorAnchor.None)
        {
            if (parent == null)
            {
                // Without an explicit parent, separators go into the scroll content.
                parent = ContentTransform;
            }

            var result = Create<UIView>(parent, "separator");
            result.Position = Vector2.zero;
            result.Height = 2;
            result.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;

            if (anchor != SeparatorAnchor.None)
            {
                // Top pins the separator to the parent's top edge (y = 1) and Bottom to its bottom
                // edge (y = 0). Both stretch horizontally from 0 to 1.
                var anchorValue = anchor == SeparatorAnchor.Top ? 1 : 0;
                result.RectTransform.anchorMin = new Vector2(0, anchorValue);
                result.RectTransform.anchorMax = new Vector2(1, anchorValue);
            }

            separators.Add(result);
            return result;
        }

        protected void SetButtonTexts(string actionButtonName, string resetButtonName)
        {
            actionButton.Text = actionButtonName;
            resetButton.Text = resetButtonName;

            // The new sizes feed the centering of the two buttons in LayoutChildren.
            actionButton.SetPreferredSize();
            resetButton.SetPreferredSize();
        }

        private UIScrollView CreateScrollView()
        {
            var result = ScrollViewFactory.Create(transform);
            result.name = nameof(scrollView);
            result.Viewport.MaskChildren = true;
            result.Horizontal = false;
            result.EnsureVisibleVerticalMargins = new Vector2(40f, 40f);
            Destroy(result.HorizontalScrollBar.gameObject);
            result.MovementType = ScrollRect.MovementType.Clamped;
            result.Content.SizeChanged = () =>
            {
                // When content grows while the normalized vertical position is below 0.2, the view
                // jumps to the bottom. Shrinking, or growth at other positions, leaves the scroll
                // position alone.
                if (oldScrollHeight < result.Content.Height && result.VerticalNormalizedPosition < 0.2f)
                {
                    result.ScrollToBottom();
                }

                // Storing the latest height makes the next change compare against it. The field
                // starts at 0, so the first nonzero height counts as growth.
                oldScrollHeight = result.Content.Height;
            };
            return result;
        }

        protected static float GetGroupHeight<T>(ICollection<T> group, float space)
            where T : UIRect
        {
            // Only active items count, and a null or fully hidden group yields 0. For example,
            // three heights of 72 with space 16 give 216 + 32 = 248.
            var visibleItems = group?.Where(item => item.Active).ToList();
            
            if (visibleItems == null || visibleItems.Count == 0)
            {
                return 0f;
            }

            return visibleItems.Sum(item => item.Height) + (visibleItems.Count - 1) * space;
        }

        private float oldScrollHeight;

        protected void ScrollToBottom()
        {
            scrollView.ScrollToBottom();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            closeButton.Top = 24f;
            closeButton.Right = Width - 24f;

            titleLabel.TrimSize();
            titleLabel.CenterY = closeButton.CenterY;
            titleLabel.CenterX = Width * 0.5f;

            foreach (var separator in separators)
            {
                separator.Width = Width;
                separator.Left = 0;
            }
            // This must precede the scroll view placement below, which reads the separator's
            // position.
            titleSeparator.Top = closeButton.Bottom + 24f;

            scrollView.Width = Width;
            // separators[0] is titleSeparator, because it is the first separator created in
            // Initialize.
            scrollView.Top = separators[0].Bottom;

            actionButton.Bottom = Bottom - 24f;
            // The pair is centered with a 24 gap, action button first. For example, Width 600 with
            // buttons 200 and 180 give (600 - 404) / 2 = 98. The action button then spans 98 to
            // 298, and reset starts at 322.
            actionButton.Left = (Width - resetButton.Width - actionButton.Width - 24) * 0.5f;

            resetButton.CenterY = actionButton.CenterY;
            resetButton.Left = actionButton.Right + 24f;

            buttonsSeparator.Width = Width;
            buttonsSeparator.Top = actionButton.Top - 40f;
            buttonsSeparator.Left = 0;

            // This runs after buttonsSeparator is placed, so the scroll view exactly fills the
            // space between the two separators.
            scrollView.Height = buttonsSeparator.Top - titleSeparator.Bottom;
            scrollView.Content.Width = Width;
        }

        protected (Node reset, Node action) ControlButtonsNavigation(UINavigation navigation)
        {
            var reset = navigation.Add(resetButton.ButtonComponent);
            // The action button is registered only when active; otherwise the null-conditional
            // call below skips its links.
            var action = actionButton.Active ? navigation.Add(actionButton.ButtonComponent) : null;
            // Reset sits right of action, so moving Left or Down from reset reaches action, and
            // Right or Up from action returns to reset.
            reset.Left(action).Down(action);
            action?.Right(reset).Up(reset);

            // The tuple is returned as (reset, action), in the same order as the declared
            // names (reset, action).
            return (reset, action);
        }

        protected Node GetCloseNode(UINavigation navigation)
        {
            var result = navigation.Add(closeButton.ButtonComponent);
            // Each call makes the close button the default node of the given navigation, replacing
            // any earlier default.
            navigation.Default = result;
            return result;
        }
    }
}
