/*
 * Provides two abstract base views for a detail page. The first is a header that stacks an
 * optional partner logo with tags, top text, title, a row of subtitle attributes, subtitle text
 * and a row of value attributes inside a main box. The second is a strip of action buttons laid
 * out left to right in a horizontally scrolling view. Subclasses fill each view through the
 * protected setters and adders, most of which set NeedsLayoutChildren. LayoutChildren then places
 * the content top-down by passing a running top offset through each layout step. Both views
 * register directed-navigation nodes so a controller can move focus between their buttons and the
 * surrounding page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IEVO.UI.uGUIDirectedNavigation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using static Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Search.RouteSearch;
using PeldaRia.UI;
using UnityEngine;
using TextOverflowModes = TMPro.TextOverflowModes;
using Sydenor.Backend;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.Translation;
using F = Sydenor.UI.Common.Factories.LabelFactory;
using S = Sydenor.UI.Common.Styles.LabelStyles;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage
{
    /// <summary>
    /// Header for a detail page; its height grows to fit the main box plus BottomMargin but never
    /// drops below MinHeight plus BottomMargin.
    /// </summary>
    public abstract class DetailHeaderView<TContainer> : SingleDataContainerView<TContainer>
        where TContainer : IDataContentContainer<IContentData>
    {
        /// <summary>
        /// The vertical gaps below are added to the running top offset only when the row they
        /// precede is shown; AttributeSpacing is the horizontal gap between items in one row.
        /// </summary>
        private const float AttributeTopMargin = 48f;
        private const float TopContentBottomMargin = 24f;
        /// <summary>
        /// Caps the title height; combined with the ellipsis overflow mode, longer titles are cut
        /// off with an ellipsis.
        /// </summary>
        private const float TitleMaxHeight = 192f;
        private const float SubtitleTopMargin = 24f;
        private const float SubtitleAttributeTopMargin = 24f;
        private const float TagHeight = 32f;
        private const float AttributeSpacing = 48f;
        /// <summary>
        /// Serves both as the logo's height and as the horizontal gap between the logo and the
        /// first tag.
        /// </summary>
        protected const float PartnerLogoHeight = 40f;

        /// <summary>
        /// Parent of all header content; its width is MainBoxWidth and its height is the total
        /// returned by LayoutMainBoxComponents.
        /// </summary>
        private UIRect mainBox;
        /// <summary>
        /// These lists own the views they hold; the Clear methods destroy their game objects before
        /// emptying them.
        /// </summary>
        private readonly List<UIRect> attributes = new List<UIRect>();
        private readonly List<UIRect> subtitleAttributes = new List<UIRect>();
        private readonly List<TileTagView> tags = new List<TileTagView>();

        // Labels
        protected UILabel topText, titleLabel;
        protected SubtitleWidget subtitleWidget;
        protected UICachedRawImageView partnerLogo;
        /// <summary>
        /// Set only by AddAuthorSubtitleAttribute, so it stays null until then; the navigation code
        /// reads it with null-conditional access.
        /// </summary>
        private AuthorAttributeView authorView;

        public override bool IsNecessaryForPage => true;
        protected virtual float MainBoxWidth => 840;
        protected virtual float BottomMargin => 48;
        protected virtual float MinHeight => 464;
        protected Transform MainBox => mainBox.transform;

        protected Vector2 MainBoxBottomRightCorner => new Vector2(mainBox.Right, mainBox.Bottom);

        /// <summary>
        /// Builds the child views under the main box; the partner logo starts hidden until
        /// SetPartnerLogo or SetBrandingLogo enables it.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            LayoutChildrenMode = LayoutChildrenModeType.Width;
            MaskChildren = false;
            // Gives the view its minimum height before the first layout pass runs.
            Height = MinHeight;
            mainBox = Create<UIRect>(transform, "mainBox");
            titleLabel = F.Design3.Create(MainBox, "titleLabel", S.Display84, Design3.Text.Default);
            titleLabel.OverflowMode = TextOverflowModes.Ellipsis;
            subtitleWidget = Create<SubtitleWidget>(MainBox, "subtitleWidget");
            topText = F.Design3.Create(MainBox, "topText", S.Text24ExtraBold, Design3.Text.Default);
            partnerLogo = Create<UICachedRawImageView>(MainBox, "partnerLogo");
            partnerLogo.Active = false;
        }

        protected void SetTitle(string text)
        {
            titleLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        protected void SetSubtitle(string text)
        {
            subtitleWidget.Text = text;
            NeedsLayoutChildren = true;
        }

        protected void SetTopText(string text)
        {
            topText.Text = text;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Hides the logo when there is no partner or no logo URL; otherwise it enables raw-image
        /// loading and then sets the URL.
        /// </summary>
        protected void SetPartnerLogo(PartnerViewModel partnerData)
        {
            if (partnerData == null || string.IsNullOrEmpty(partnerData.LogoImageUrl))
            {
                partnerLogo.Active = false;
                return;
            }
            partnerLogo.LoadRawImage = true;
            partnerLogo.Active = true;
            // A layout pass is requested on load because SetHeightPreserveAspect sizes the logo
            // from the loaded image's proportions.
            partnerLogo.Loaded += () => NeedsLayoutChildren = true;
            partnerLogo.Url = partnerData.LogoImageUrl;
        }

        /// <summary>
        /// Shows a branding logo in the logo place; null hides it.
        /// </summary>
        protected void SetBrandingLogo(Texture2D logo)
        {
            partnerLogo.Active = logo != null;
            partnerLogo.Texture = logo;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Formatters whose ShouldShow is false add nothing; the created view joins the subtitle
        /// row, and no layout pass is requested here.
        /// </summary>
        protected void AddSubtitleAttribute(ApiBaseFormatter formatter)
        {
            if (!formatter.ShouldShow)
            {
                return;
            }
            subtitleAttributes.Add(formatter.CreateSubtitleAttributeView(MainBox));
        }

        /// <summary>
        /// Requires a non-null creator with a non-empty FirebaseUid. Each call creates a new author
        /// view and keeps only the latest in authorView, while every one stays in the subtitle row.
        /// </summary>
        protected void AddAuthorSubtitleAttribute(CreatedByViewModel createdByInfo, bool clickable = false)
        {
            if (createdByInfo == null || string.IsNullOrEmpty(createdByInfo.FirebaseUid))
            {
                return;
            }
            authorView = Create<AuthorAttributeView>(MainBox, "authorView");
            authorView.SetData(createdByInfo);
            // A click action is attached only when the caller asks for it and the creator is not
            // the official account.
            if (!SydenorConstants.IsOfficialSydenorAccount(createdByInfo.FirebaseUid) && clickable)
            {
                authorView.SetClickAction(() =>
                {
                    var page = UitkScreensManager.Instance.InstantiateScreen<RouteSearchScreen>();
                    page.SetInitialUserFilter(createdByInfo.FirebaseUid);
                    // If a route search screen is already on the stack, it and every screen above
                    // it are popped before the new filtered one is pushed, so only one route
                    // search screen remains.
                    var existedPage = ScreenSystem.Screens.GetScreen<RouteSearchScreen>();
                    if (existedPage != null)
                    {
                        ScreenSystem.Screens.PopAbove(existedPage);
                        ScreenSystem.Screens.Pop(existedPage);
                    }
                    ScreenSystem.Screens.Push(page);
                });

            }
            subtitleAttributes.Add(authorView);
        }

        /// <summary>
        /// Same ShouldShow filter as AddSubtitleAttribute, but the view goes into the lower
        /// attribute row using the 28-point bold style.
        /// </summary>
        protected void AddAttribute(ApiBaseFormatter formatter, bool showIcon = true)
        {
            if (!formatter.ShouldShow)
            {
                return;
            }
            attributes.Add(formatter.CreateValueView(MainBox, S.Text28Bold, Design3.Text.Default, showIcon));
        }


        protected void ClearAllAttributes()
        {
            ClearAttributes();
            ClearSubtitleAttributes();
        }

        protected void ClearAttributes()
        {
            attributes.ForEach(x => Destroy(x.gameObject));
            attributes.Clear();
        }

        protected void ClearSubtitleAttributes()
        {
            subtitleAttributes.ForEach(x => Destroy(x.gameObject));
            subtitleAttributes.Clear();
        }

        // tags

        private TileTagView CreateTag(Transform parent, string goName, string iconPath, string text,
            Color backgroundColor, Color? textColor = null, Color? iconColor = null)
        {
            // Every tag gets the same fixed height, insets, spacing and icon size, and is trimmed
            // to the width of its content.
            var tileTagView = Create<TileTagView>(parent, goName);
            tileTagView.Height = TagHeight;
            tileTagView.HorizontalInset = 12;
            tileTagView.Space = 8;
            tileTagView.IconSize = 20;
            tileTagView.EarlySet(iconPath, text, backgroundColor, textColor, iconColor);
            tileTagView.TrimWidth();
            return tileTagView;
        }

        protected void AddTag(TileTagView tileTagView)
        {
            tags.Add(tileTagView);
        }

        protected void AddTag(string iconPath, string text, Color backgroundColor, Color? textColor = null,
            Color? iconColor = null)
        {
            // The game-object name combines the current tag count with the text, so the third tag
            // added is named with the prefix tag_2_.
            var tileTagView = CreateTag(MainBox, $"tag_{tags.Count}_{text}", iconPath, text, backgroundColor,
                textColor, iconColor);
            tags.Add(tileTagView);
        }

        /// <summary>
        /// These presets differ only in icon, translated label and colours; the official and
        /// private tags keep the default text and icon colours.
        /// </summary>
        protected void AddDoneTag()
        {
            AddTag("Images/Design3/RouteDetail/icon-yes-bold", I18n.Get("DoneTag"), Design3.NonContextual.JonquilYellow.Default,
                Design3.Text.OnColor, Design3.Icon.OnColor);
        }

        protected void AddJoinedTag()
        {
            AddTag("Images/Design3/RouteDetail/icon-yes-bold", I18n.Get("JoinedTag"), Design3.NonContextual.Eucalyptus.Default,
                Design3.Text.OnColor, Design3.Icon.OnColor);
        }

        protected void AddOfficialTag()
        {
            AddTag("Images/Design3/RouteDetail/icon-official", I18n.Get("OfficialTag"), Design3.Background.Canvas,
                Design3.NonContextual.JonquilYellow.Default);
        }

        protected void AddPrivateTag()
        {
            AddTag("Images/Design3/RouteDetail/icon-lock", I18n.Get("EventDetailHeaderPrivateTitle"), Design3.Background.Canvas);
        }
        
        protected void ClearTags()
        {
            tags.ForEach(x => Destroy(x.gameObject));
            tags.Clear();
        }

        /// <summary>
        /// Lays out the main box first, then sizes the view from the box's height. With MinHeight
        /// 464, BottomMargin 48 and a 300-high box, Height is 512 and CenterY is (512 - 48) / 2 =
        /// 232. A 600-high box gives Height 648 and sits at the top.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            mainBox.Left = LeftMargin;
            mainBox.Width = MainBoxWidth;
            var mainBoxHeight = LayoutMainBoxComponents();
            mainBox.Height = mainBoxHeight;
            Height = Mathf.Max(MinHeight, mainBoxHeight) + BottomMargin;
            // A short main box is centred vertically in the space above the bottom margin; a box
            // taller than MinHeight is placed at the top.
            if (mainBox.Height < MinHeight)
            {
                mainBox.CenterY = (Height - BottomMargin) * 0.5f;
            }
            else
            {
                mainBox.Top = 0f;
            }
        }

        /// <summary>
        /// The order here sets the vertical stacking, and the subtitle attribute row comes before
        /// the subtitle text. Each step advances top by the space it uses, and the final value is
        /// the box's height.
        /// </summary>
        protected virtual float LayoutMainBoxComponents()
        {
            var top = 0f;
            LayoutTopContent(ref top);
            LayoutTitle(ref top);
            LayoutSubtitleAttributes(ref top);
            LayoutSubtitle(ref top);
            LayoutAttributes(ref top);
            return top;
        }

        /// <summary>
        /// Places the logo at the far left, raised 4 units. Tags follow 8 apart, starting one logo
        /// height after the logo; a 120-wide logo puts the first tag at 160. The row reserves 56
        /// units whenever a logo or any active tag is shown.
        /// </summary>
        protected virtual void LayoutTopContent(ref float top)
        {
            var left = 0f;
            if (partnerLogo.Active)
            {
                partnerLogo.SetHeightPreserveAspect(PartnerLogoHeight);
                partnerLogo.Left = 0;
                left = partnerLogo.Right + PartnerLogoHeight;
                partnerLogo.Top = -4;
            }

            foreach (TileTagView tagView in tags.Where(x => x.Active))
            {
                tagView.Height = TagHeight;
                tagView.TrimWidth();
                tagView.Left = left;
                tagView.Top = top;
                left += tagView.Width + 8;
            }

            if (tags.Any(t => t.Active) || partnerLogo.Active)
            {
                top += 56f;
            }

            // Top text is hidden when empty, and its height is capped at 30 so it stays on a
            // single line.
            topText.Active = !string.IsNullOrEmpty(topText.Text);
            if (topText.Active)
            {
                topText.TrimSize();
                topText.Height = Mathf.Min(topText.Height, 30);
                topText.Left = 0;
                topText.Top = top;
                top += topText.Height + TopContentBottomMargin;
            }
        }

        protected virtual void LayoutTitle(ref float top)
        {
            // Measures the title against the full box width before the height cap is applied.
            titleLabel.TrimSize(MainBoxWidth);
            titleLabel.Height = Mathf.Min(titleLabel.Height, TitleMaxHeight);
            titleLabel.Left = 0;
            titleLabel.Top = top;
            top += titleLabel.Height;
        }

        /// <summary>
        /// Returns without moving top when the widget is missing or its text is empty, so the
        /// subtitle margin is added only for a visible subtitle.
        /// </summary>
        protected virtual void LayoutSubtitle(ref float top)
        {
            if (subtitleWidget == null)
            {
                return;
            }
            subtitleWidget.Active = !string.IsNullOrEmpty(subtitleWidget.Text);
            if (!subtitleWidget.Active)
            {
                return;
            }
            top += SubtitleTopMargin;

            subtitleWidget.Width = MainBoxWidth;
            subtitleWidget.Left = 0;
            subtitleWidget.Top = top;
            top += subtitleWidget.Height;
        }
        /// <summary>
        /// Lays the active items out left to right, skipping inactive ones. Widths 100 and 150 put
        /// the items at 0 and 148. The row's height is that of its tallest item.
        /// </summary>
        protected virtual void LayoutSubtitleAttributes(ref float top)
        {
            // Returning early when nothing is active also keeps the Max below from running on an
            // empty sequence, which would throw.
            if (!subtitleAttributes.Any(x => x.Active))
            {
                return;
            }
            top += SubtitleTopMargin;
            var left = 0f;
            foreach (var r in subtitleAttributes)
            {
                if (!r.Active)
                {
                    continue;
                }
                r.Left = left;
                r.Top = top;
                left += r.Width + AttributeSpacing;
            }
            top += subtitleAttributes.Where(x => x.Active).Max(x => x.Height);
        }
        /// <summary>
        /// Works the same way as the subtitle attribute row, but begins with the larger
        /// AttributeTopMargin.
        /// </summary>
        protected virtual void LayoutAttributes(ref float top)
        {
            if (!attributes.Any(x => x.Active))
            {
                return;
            }
            top += AttributeTopMargin;
            var left = 0f;
            foreach (var r in attributes)
            {
                if (!r.Active)
                {
                    continue;
                }
                r.Left = left;
                r.Top = top;
                left += r.Width + AttributeSpacing;
            }
            top += attributes.Where(x => x.Active).Max(x => x.Height);
        }

        /// <summary>
        /// The header takes part in navigation only when the subtitle button is shown or the author
        /// view is interactable.
        /// </summary>
        public override bool HasNodes()
        {
            return subtitleWidget.ButtonActive || (authorView?.Interactable ?? false);
        }

        /// <summary>
        /// Entering from the right lands on the author view if there is one, and from the left on
        /// the subtitle button if there is one; each falls back to the other.
        /// </summary>
        public override Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var box = base.GetBorderNodes(navigation);
            var subtitleWidgetNavNode = navigation.Add(subtitleWidget.ButtonActive ? subtitleWidget.ButtonComponent : null,
                null, true, null, Node.ModePresetAuto);
            var authorViewNavNode = navigation.Add(authorView?.ButtonComponent, null, true, null, Node.ModePresetAuto);
            var rightNavNode = authorViewNavNode ?? subtitleWidgetNavNode;
            var leftNavNode = subtitleWidgetNavNode ?? authorViewNavNode;
            return new Node.NavBox(rightNavNode, box.Right, leftNavNode, box.Left, null, null, null, null, box);
        }

        /// <summary>
        /// When both nodes exist, down from the author leads to the subtitle button and up from the
        /// subtitle button leads back. Otherwise each links out to the neighbouring areas, and the
        /// author always goes up and the subtitle button always goes down to them.
        /// </summary>
        public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            var subtitleWidgetNavNode = navigation.Add(subtitleWidget.ButtonActive ? subtitleWidget.ButtonComponent : null,
                null, true, null, Node.ModePresetAuto);
            var authorViewNavNode = navigation.Add(authorView?.ButtonComponent, null, true, null, Node.ModePresetAuto);
            if (subtitleWidgetNavNode != null && authorViewNavNode != null)
            {
                authorViewNavNode.Down(subtitleWidgetNavNode);
                subtitleWidgetNavNode.Up(authorViewNavNode);
            }
            else
            {
                authorViewNavNode?.Down(surroundings.BottomRect);
                subtitleWidgetNavNode?.Up(surroundings.TopRect);
            }
            authorViewNavNode?.Up(surroundings.TopRect);
            subtitleWidgetNavNode?.Down(surroundings.BottomRect);
        }
    }

    /// <summary>
    /// A row of action buttons in a horizontal scroll view; its height is 112 plus BottomMargin,
    /// and the buttons are centred in the first 112 units.
    /// </summary>
    public abstract class ActionButtonsView<TContainer> : SingleDataContainerView<TContainer>
        where TContainer : IDataContentContainer<IContentData>
    {
        protected global::PeldaRia.UI.UIScrollView scrollView;
        protected List<SimpleButton> buttons;

        private float BaseHeight => 112f;
        protected virtual float BottomMargin => 0f;
        public override bool IsNecessaryForPage => true;
        public float DefaultHeight => BaseHeight + BottomMargin;

        protected override void Initialize()
        {
            base.Initialize();
            scrollView = ScrollViewFactory.Create(transform);
            scrollView.name = "scrollView";
            // Configures horizontal scrolling only, clamped at the ends, without a scrollbar and
            // without clipping by the viewport, keeping focused buttons 40 units from the edges.
            scrollView.EnsureVisibleVerticalMargins = new Vector2(40f, 40f);
            scrollView.EnsureVisibleHorizontalMargins = new Vector2(40f, 40f);
            scrollView.Vertical = false;
            Destroy(scrollView.HorizontalScrollBar.gameObject);
            scrollView.Viewport.MaskChildren = false;
            scrollView.MovementType = UnityEngine.UI.ScrollRect.MovementType.Clamped;

            buttons = new List<SimpleButton>();
            Height = DefaultHeight;
        }

        protected override void Start()
        {
            base.Start();
            // When the enclosing content page is itself a scroll view, its scroll rect is assigned
            // as this strip's parent scroll rect.
            if (GetParentContentPage() is global::PeldaRia.UI.UIScrollView contentPageScrollView && scrollView != null)
            {
                scrollView.ParentScrollRectComponent = contentPageScrollView.ScrollRectComponent;
            }
        }

        /// <summary>
        /// Creates a pill-shaped button inside the scroll content; the order of the calls becomes
        /// the left-to-right order and the navigation order.
        /// </summary>
        protected SimpleButton AddButton(string buttonName,
            Styles.ButtonStyle style,
            string text, Sprite icon = null,
            Action action = null,
            Func<Task> asyncAction = null)
        {
            var button = ButtonFactory.Design3.Create(scrollView.Content.transform, buttonName,
                style, text, icon, isPill: true, action: action, asyncAction: asyncAction);
            buttons.Add(button);
            return button;
        }

        /// <summary>
        /// Takes an existing button, moves it under the scroll content and appends it to the row.
        /// </summary>
        protected T AddButton<T>(T button) where T : SimpleButton
        {
            buttons.Add(button);
            button.Parent = scrollView.Content.transform;
            return button;
        }

        /// <summary>
        /// Buttons of equal height sit 24 apart, and buttons of different heights sit 40 apart.
        /// </summary>
        protected virtual float GetSpaceBetweenButtons(UIButton leftButton, UIButton rightButton)
        {
            return leftButton.Height == rightButton.Height ? 24 : 40;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var left = 0f;
            var centerY = BaseHeight / 2f;
            // Only active buttons are laid out. Two equal-height buttons 200 and 180 wide are
            // placed at 0 and 224, giving a row 404 wide.
            var arr = buttons.Where(b => b.Active).ToArray();
            for (var i = 0; i < arr.Count(); i++)
            {
                var button = arr[i];
                button.SetPreferredSize();
                button.CenterY = centerY;
                button.Left = left;
                left += button.Width;
                if (i < arr.Count() - 1)
                {
                    left += GetSpaceBetweenButtons(button, arr[i + 1]);
                }
            }
            scrollView.Height = Height;
            scrollView.Content.Height = Height;
            scrollView.Width = HorizontalSpace;
            // The content is at least as wide as the viewport, so the strip can scroll only when
            // the buttons are wider than the available space.
            scrollView.Content.Width = Mathf.Max(left, HorizontalSpace);
            scrollView.Top = TopMargin;
            scrollView.Left = LeftMargin;
        }

        public override bool HasNodes()
        {
            return true;
        }

        protected virtual List<Node> GetNodes(UINavigation navigation)
        {
            // Registers every button, inactive ones included, and drops any null node that
            // navigation.Add returns.
            return Unity.VisualScripting.LinqUtility.NotNull(buttons.Select(item => navigation.Add(item.ButtonComponent))).ToList();
        }

        public override Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var box = base.GetBorderNodes(navigation);
            var nodes = GetNodes(navigation);
            if (nodes.Count > 0)
            {
                // Focus entering from any side lands on the first button.
                box = new Node.NavBox(nodes.First(), nodes.First(), nodes.First(), nodes.First(), null, null, null,
                    null, box);
            }
            return box;
        }

        public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            var nodes = GetNodes(navigation);
            for (var i = 0; i < nodes.Count; i++)
            {
                if (i == 0)
                {
                    // Only the first button leads left out of the strip; the other horizontal
                    // moves are resolved automatically, and up and down always leave the strip.
                    nodes[i].Left(surroundings.LeftRect);
                }
                else
                {
                    nodes[i].Left(DirectedNavigationType.Value.Automatic);
                }
                nodes[i].Up(surroundings.TopRect);
                nodes[i].Down(surroundings.BottomRect);
                nodes[i].Right(DirectedNavigationType.Value.Automatic);
            }
        }
    }
}
