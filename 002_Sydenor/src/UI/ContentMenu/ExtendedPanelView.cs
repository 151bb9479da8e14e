/*
 * Builds a scrollable panel. Its header holds a title, a subtitle and a row of icon-with-label
 * buttons at the top right, and a vertical list of content buttons sits below the header.
 * Initialize must run first, because it creates the scroll view, the labels and the two layout
 * rects that every Add and Set method parents into or positions. Add and Set calls only record the
 * change and raise NeedsLayoutChildren, and LayoutChildren then sizes the rects from the stored
 * button lists. Navigation and GetBorderNodes register the active buttons with a UINavigation and
 * link them up, down, left and right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.ContentMenu.Buttons;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.ContentMenu
{
    public class ExtendedPanelView : UIView
    {
        /// <summary>
        /// Serves both as the right margin of the top button row and as the left margin of the
        /// title.
        /// </summary>
        private const int VerticalSpace = 40;
        private const int TopButtonsSpacing = 32;
        private const int HeaderHeight = 164;
        public Action NeedsUpdateNavigation;
        protected Transform ContentTransform => scrollView.Content.transform;
        private UIScrollView scrollView;
        /// <summary>
        /// Content buttons in insertion order, which sets both the vertical navigation chain and
        /// the content height.
        /// </summary>
        private readonly List<SimpleButton> content = new List<SimpleButton>();

        /// <summary>
        /// Top buttons in insertion order, which sets the left-to-right navigation chain and the
        /// row width.
        /// </summary>
        private readonly List<IconButtonWithLabel> topButtons = new List<IconButtonWithLabel>();

        protected UILabel titleLabel;
        protected UILabel subtitleLabel;
        private UIRect contentRect;
        private UIRect topButtonsRect;
        private VerticalLayoutGroup verticalLayout;
        private HorizontalLayoutGroup horizontalLayout;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Design3.Background.Subtle;

            scrollView = CreateScrollView();

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Display40, Design3.Text.Default);
            titleLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            titleLabel.EnableWordWrapping = false;
            // Both labels start hidden and only appear once SetTitle or SetSubtitle makes them
            // active.
            titleLabel.Hidden = true;

            subtitleLabel = LabelFactory.Design3.Create(transform, "subtitleLabel", LabelStyles.Text20Bold, Design3.Text.Muted);
            subtitleLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            subtitleLabel.EnableWordWrapping = false;
            subtitleLabel.Hidden = true;

            // The content rect sits inside the scroll view's content, so the vertical list scrolls
            // beneath the fixed header.
            contentRect = Create<UIRect>(ContentTransform, "contentRect");
            SetVerticalLayout(contentRect);

            topButtonsRect = Create<UIRect>(transform, "topButtonsRect");
            SetHorizontalLayout(topButtonsRect);
        }

        private void SetVerticalLayout(UIRect rect)
        {
            verticalLayout = rect.AddComponent<VerticalLayoutGroup>();
            verticalLayout.childControlWidth = true;
            // The layout stretches each button to the rect width, but each button keeps its own
            // height, and GetGroupHeight sums those heights.
            verticalLayout.childControlHeight = false;
            verticalLayout.spacing = 0;
        }

        private void SetHorizontalLayout(UIRect rect)
        {
            horizontalLayout = rect.AddComponent<HorizontalLayoutGroup>();
            horizontalLayout.childControlWidth = false;
            horizontalLayout.childControlHeight = false;
            horizontalLayout.spacing = TopButtonsSpacing;
        }

        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            titleLabel.Active = true;
            NeedsLayoutChildren = true;
        }

        public void SetSubtitle(string subtitle)
        {
            subtitleLabel.Text = subtitle;
            subtitleLabel.Active = true;
            NeedsLayoutChildren = true;
        }

        private UIScrollView CreateScrollView()
        {
            UIScrollView uiScrollView = ScrollViewFactory.Create(transform);
            uiScrollView.name = "scrollView";

            uiScrollView.Viewport.MaskChildren = true;
            uiScrollView.Horizontal = false;
            // Only vertical scrolling is used, so the horizontal scroll bar object is removed.
            UnityEngine.Object.Destroy(uiScrollView.HorizontalScrollBar.gameObject);
            return uiScrollView;
        }

        /// <summary>
        /// Sums the heights of the active items plus one gap between each neighbouring pair. For
        /// example, active heights 100, 100 and 80 with space 10 give 280 + 2 * 10 = 300. A null
        /// collection, or one with no active items, gives 0, and inactive items add neither height
        /// nor gap.
        /// </summary>
        protected static float GetGroupHeight<T>(ICollection<T> group, float space) where T : UIRect
        {
            List<T> visibleList = group?.Where(item => item.Active).ToList();
            if (visibleList == null || visibleList.Count == 0) return 0;

            return visibleList.Sum(item => item.Height) + ((visibleList.Count - 1) * space);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Row width is the sum of the button widths plus one gap between neighbours, so widths
            // 80 and 100 give 80 + 100 + 32 = 212. The row is then pinned 40 units from the right
            // edge.
            topButtonsRect.Width = topButtons.Sum(b => b.Width) + ((topButtons.Count - 1) * TopButtonsSpacing);
            topButtonsRect.Right = Width - VerticalSpace;
            topButtonsRect.Top = 28;

            // The title and subtitle get the width left over after the top buttons and the fixed
            // margins. With Width 1200 and a row of 212 this is 1200 - 212 - 24 - 80 = 884.
            float maxWidth = Width - topButtonsRect.Width - 24f - 80;
            titleLabel.TrimSize(maxWidth);
            titleLabel.Top = 44;
            titleLabel.Left = VerticalSpace;

            subtitleLabel.TrimSize(maxWidth);
            // The subtitle sits 12 units under the title's bottom, so the title must be trimmed
            // and placed first.
            subtitleLabel.Top = titleLabel.Bottom + 12;
            subtitleLabel.Left = titleLabel.Left;

            contentRect.Width = Width;
            // Only active buttons count toward the content height, so hiding a button shrinks the
            // scrollable area on the next layout.
            contentRect.Height = GetGroupHeight(content, verticalLayout.spacing);

            scrollView.Width = Width;
            // The scroll view fills everything below the fixed header height.
            scrollView.Top = HeaderHeight;
            scrollView.Height = Height - scrollView.Top;

            scrollView.Content.Width = Width;
            scrollView.Content.Height = GetGroupHeight(content, verticalLayout.spacing);
        }

        /// <summary>
        /// Each active content button is added to the navigation and its node is kept in list
        /// order; inactive buttons get no node.
        /// </summary>
        private List<Node> GetNodes(UINavigation navigation) => content
            .Where(button => button.Active)
            .Select(button => navigation.Add(button.ButtonComponent))
            .ToList();

        private List<Node> GetTopNodes(UINavigation navigation) => topButtons
            .Where(button => button.Active)
            .Select(button => navigation.Add(button.ButtonComponent))
            .ToList();

        /// <summary>
        /// Gives neighbouring panels their entry points: the first top button and the active
        /// content nodes, each null when its list is empty. The first top button is taken from the
        /// list whether or not it is active.
        /// </summary>
        public (Node, List<Node>) GetBorderNodes(UINavigation navigation)
        {
            List<Node> nodes = content.Count > 0 ? GetNodes(navigation) : null;
            Node firstTopNode = topButtons.Count > 0 ? navigation.Add(topButtons.First().ButtonComponent) : null;
            return (firstTopNode, nodes);
        }

        /// <summary>
        /// Links the content nodes into a vertical chain whose top leads to the first active top
        /// button and whose left leads to leftNeighbour. It also links the top buttons into a row
        /// that starts from topLeftNeighbour, with each one pointing down to the first content
        /// node. The last content node gets no down link and the last top button gets no right
        /// link.
        /// </summary>
        public void Navigation(UINavigation navigation, Node topLeftNeighbour, Node leftNeighbour)
        {
            List<Node> nodes = GetNodes(navigation);
            List<Node> topNodes = GetTopNodes(navigation);
            Node firstTopNode = topNodes.Count > 0 ? topNodes.First() : null;

            // Vertical line:
            for (int i = 0; i < nodes.Count; i++)
            {
                // The first content node goes up to the first top button, or to null when no top
                // button is active.
                nodes[i].Up(i > 0 ? nodes[i - 1] : firstTopNode);
                nodes[i].Left(leftNeighbour);
                nodes[i].Down(i < nodes.Count - 1 ? nodes[i + 1] : null);
            }

            // Horizontal line:
            for (int i = 0; i < topNodes.Count; i++)
            {
                // Every top button leads down to the same first content node, or to null if none
                // is active.
                topNodes[i].Down(nodes.FirstOrDefault());
                if (i > 0)
                {
                    topNodes[i].Left(topNodes[i - 1]);
                }
                else
                {
                    topNodes[i].Left(topLeftNeighbour);
                }

                if (i < topNodes.Count - 1)
                    topNodes[i].Right(topNodes[i + 1]);
            }
        }

        /// <summary>
        /// This overload takes an async action. With isRedirect the action becomes the redirect
        /// button's AsyncAction; otherwise it goes to the factory in the slot after null.
        /// </summary>
        public SimpleButton AddPrimaryButton(string label, Sprite icon, Func<Task> action = null, bool isRedirect = false)
        {
            if (isRedirect)
                return AddContentButton(CreateRedirectButton(label, icon, action));

            return AddContentButton(ButtonFactory.Design3.Create(contentRect.transform, label + "Button",
                ButtonStyles.ExtendedContentMenu.Primary, label, icon, true, null, action));
        }

        public SimpleButton AddPrimaryButton(string label, Sprite icon, Action action = null, bool isRedirect = false)
        {
            if (isRedirect)
                return AddContentButton(CreateRedirectButton(label, icon, action));

            return AddContentButton(ButtonFactory.Design3.Create(contentRect.transform, label + "Button",
                ButtonStyles.ExtendedContentMenu.Primary, label, icon, true, action));
        }

        /// <summary>
        /// Redirect buttons also pass through here. The button is not reparented, so callers must
        /// already have created it under contentRect for it to join the vertical layout.
        /// </summary>
        public SimpleButton AddContentButton(SimpleButton button)
        {
            content.Add(button);
            NeedsLayoutChildren = true;
            return button;
        }

        private RedirectMenuButton CreateRedirectButton(string label, Sprite icon, Action action = null)
        {
            // Calls the two-argument overload, which C# picks because it needs no default
            // parameters.
            RedirectMenuButton button = CreateRedirectButton(label, icon);
            button.Action = action;
            return button;
        }

        private RedirectMenuButton CreateRedirectButton(string label, Sprite icon, Func<Task> action = null)
        {
            RedirectMenuButton button = CreateRedirectButton(label, icon);
            button.AsyncAction = action;
            return button;
        }

        private RedirectMenuButton CreateRedirectButton(string label, Sprite icon)
        {
            // Shared setup for both redirect variants: the button is created under contentRect,
            // given the icon and text, and styled like the primary buttons.
            RedirectMenuButton button = Create<RedirectMenuButton>(contentRect.transform, label + "Button");
            button.Icon = icon;
            button.Label.Text = label;
            ButtonFactory.Design3.Style(button, ButtonStyles.ExtendedContentMenu.Primary);
            return button;
        }

        /// <summary>
        /// text is the visible caption, while label only forms the object names.
        /// </summary>
        public void AddTopButton(string text, Sprite icon, Action action, string label)
        {
            IconButtonWithLabel button = Create<IconButtonWithLabel>(topButtonsRect.transform, label + "ComposedButton");
            button.SetButtonName(label + "Button");
            button.Height = 108;
            button.Set(text, icon, action);
            // Must come after Set, because the width comes from the caption text and from the
            // button's preferred size that Set applies.
            button.TrimWidth();
            topButtons.Add(button);
            NeedsLayoutChildren = true;
        }
    }
}
