/*
 * Shows a friend's profile in a panel that scrolls only vertically: avatar, blurred avatar
 * backdrop, career badge, name, online state, gender, age group and country, plus an optional card
 * for an event or route with tags, stats and an action button. Initialize builds every child view
 * once and parents it to the scroll content. Callers then use one of three Set overloads. The
 * event and route overloads first run the plain one, which hides the card and destroys old tags,
 * and then show and fill the card again. Set asks for a new layout and raises
 * NeedsUpdateNavigation, and the host then calls UpdateNavigation, which links the close button
 * and, when the card is showing, the action button.
 */
using IconPosition = Sydenor.UI.Common.Formatting.IconPosition;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.Event.Common;
using Sydenor.UI.Event.Content;
using Sydenor.UI.Route.Content;
using Sydenor.UI.Route.Tiles.Widgets;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using EventType = Sydenor.Backend.Event.Model.EventType;

namespace Sydenor.UI.Friend.Dialogs
{
    public class FriendDetailPanelView : UIView
    {
        private const string PlaceholderImagePath = "Images/Design3/Tiles/image-route-placeholder";
        private const string PlaceholderIconPath = "Images/avatar-placeholder";
        private const string MaskPath = "Images/Design3/Masks/background-mask";
        private const string ActionButtonRideIconPath = "Images/Design3/Friend/icon-ride-default";
        private const string ActionButtonWatchIconPath = "Images/Design3/Friend/icon-watch-default";
        private const int AvatarBackgroundSize = 1280;
        private const int AvatarImageSize = 240;
        private const int CareerLevelBadgeSize = 80;
        private const int OnlineStateIndicatorSize = 20;
        private const int Spacing = 64;

        /// <summary>
        /// Added in Awake, before Initialize binds the action button's click to its
        /// ActionButtonClicked.
        /// </summary>
        public FriendDetailPanelViewController Controller { get; private set; }
        public Action OnClose { get; set; }
        /// <summary>
        /// Raised at the end of the plain Set. The action button only joins navigation while the
        /// route card is active, so the host should call UpdateNavigation again when this fires.
        /// </summary>
        public Action NeedsUpdateNavigation { get; set; }

        private SimpleButton closeButton;

        private UIMaskedCachedRawImageView avatarBackground;
        private UICachedRawImageView avatarImage;
        private UICachedRawImageView careerLevelBadge;
        private UILabel userNameLabel;

        private UIView onlineStateBackground;
        private UIView onlineStateIndicator;
        private UILabel onlineStateLabel;

        private UILabel genderLabel;
        private UILabel genderValueLabel;
        private UILabel ageGroupLabel;
        private UILabel ageGroupValueLabel;
        private UILabel countryLabel;
        private UIRect countryValueRect;

        private UIView routeBackground;
        private UICachedImageView routeImage;
        private UIRawImageView routeGradient;
        private TileRouteProfileView profileView;
        private UILabel nameLabel;
        private UILabel infoLabel;
        private SimpleButton actionButton;

        /// <summary>
        /// Tag views on the route image, kept so the next Set can destroy them and SetTagsLayout
        /// can place them in order.
        /// </summary>
        private readonly List<TileTagView> tags = new();
        /// <summary>
        /// Value views for the card's stats, rebuilt by ClearAttributes and AddAttribute on each
        /// event or route Set.
        /// </summary>
        private readonly List<UIRect> attributes = new();

        private UIScrollView scrollView;

        /// <summary>
        /// Static, so all instances share it; only the first Initialize loads it, through the
        /// null-coalescing assignment.
        /// </summary>
        private static Texture2D mask;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<FriendDetailPanelViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            MaskChildren = true;
            mask ??= Resources.Load<Texture2D>(MaskPath);

            BackgroundColor = Colors.Design3.Background.Default;

            scrollView = ScrollViewFactory.Create(transform);
            scrollView.Horizontal = false;
            // Only vertical scrolling is used, so the horizontal scrollbar object is removed
            // rather than left hidden.
            Destroy(scrollView.HorizontalScrollBar.gameObject);

            avatarBackground = UIRect.Create<UIMaskedCachedRawImageView>(scrollView.Content.transform, nameof(avatarBackground));
            avatarBackground.Color = Colors.Clear;
            // Gets the same URL as avatarImage in Set and is drawn blurred and very large behind
            // it. It stays clear until then.
            avatarBackground.Blurred = true;

            avatarImage = UIRect.Create<UICachedRawImageView>(scrollView.Content.transform, nameof(avatarImage));
            avatarImage.Texture = Resources.Load<Texture>(PlaceholderIconPath);
            avatarImage.Size = new Vector2(AvatarImageSize, AvatarImageSize);
            avatarImage.MaskChildren = true;
            // A radius of half the side (240 / 2 = 120) turns the square avatar into a circle;
            // MaskChildren clips the texture to it.
            avatarImage.SetCornerRadius(AvatarImageSize / 2f);

            careerLevelBadge = UIRect.Create<UICachedRawImageView>(scrollView.Content.transform, nameof(careerLevelBadge));
            careerLevelBadge.Size = new Vector2(CareerLevelBadgeSize, CareerLevelBadgeSize);
            // The badge starts clear so that nothing shows before a texture arrives;
            // CareerLevelBadgeLoaded turns it white only once IsLoaded is true.
            careerLevelBadge.Loaded = CareerLevelBadgeLoaded;
            careerLevelBadge.Color = Colors.Clear;

            userNameLabel = LabelFactory.Design3.Create(scrollView.Content.transform, nameof(userNameLabel),
                LabelStyles.Display60, Colors.Design3.Text.Default);
            userNameLabel.OverflowMode = TextOverflowModes.Ellipsis;

            // Until the first Set, the online-state views use the offline colour.
            var onlineState = FriendOnlineState.Offline;

            onlineStateBackground = UIView.Create<UIView>(scrollView.Content.transform, nameof(onlineStateBackground));
            onlineStateBackground.BackgroundColor = onlineState.GetOnlineStateColor();
            // Same colour as the indicator and label, but at 16% alpha, so the strip reads as a
            // tinted band behind them.
            onlineStateBackground.Alpha = 0.16f;

            onlineStateIndicator = UIView.Create<UIView>(scrollView.Content.transform, nameof(onlineStateIndicator));
            onlineStateIndicator.Size = new Vector2(OnlineStateIndicatorSize, OnlineStateIndicatorSize);
            onlineStateIndicator.SetCornerRadius(OnlineStateIndicatorSize / 2f);
            onlineStateIndicator.BackgroundColor = onlineState.GetOnlineStateColor();

            onlineStateLabel = LabelFactory.Design3.Create(scrollView.Content.transform, nameof(onlineStateLabel),
                LabelStyles.Text20, onlineState.GetOnlineStateColor());

            genderLabel = CreateLabel(I18n.Get("FriendGender"), nameof(genderLabel));
            genderValueLabel = CreateValueLabel(nameof(genderValueLabel));

            ageGroupLabel = CreateLabel(I18n.Get("FriendAgeGroup"), nameof(ageGroupLabel));
            ageGroupValueLabel = CreateValueLabel(nameof(ageGroupValueLabel));

            countryLabel = CreateLabel(I18n.Get("FriendCountry"), nameof(countryLabel));
            // An empty rect at first. Set destroys it and puts a country value view in its place.
            countryValueRect = UIRect.Create<UIRect>(scrollView.Content.transform);

            closeButton = ButtonFactory.Design3.Create(scrollView.Content.transform, nameof(closeButton),
                ButtonStyles.Close.LargeDark, null,
                Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"), true,
                () => OnClose?.Invoke());

            routeBackground = UIView.Create<UIView>(scrollView.Content.transform, nameof(routeBackground));
            routeBackground.BackgroundColor = Colors.Design3.Background.Canvas;

            routeImage = UIRect.Create<UICachedImageView>(routeBackground.transform, nameof(routeImage));
            routeImage.Sprite = Resources.Load<Sprite>(PlaceholderImagePath);
            routeImage.PreserveAspect = false;

            routeGradient = UIRect.Create<UIRawImageView>(routeImage.transform, nameof(routeGradient));
            // A 1×320 texture fading from clear to dark ink blue. Layout stretches it over the
            // whole 320×320 route image, so the profile drawn at the bottom sits on the dark end.
            routeGradient.Texture = Graphics2DUtils.CreateVerticalLinearGradientTexture(1, 320,
                new[]
                {
                    Colors.Clear,
                    Colors.Design3.NonContextual.DarkInkBlue.Default
                });

            profileView = UIRect.Create<TileRouteProfileView>(routeImage.transform, nameof(profileView));

            nameLabel = LabelFactory.Design3.Create(routeBackground.transform, nameof(nameLabel),
                LabelStyles.Display48, Colors.Design3.Text.Default);
            nameLabel.OverflowMode = TextOverflowModes.Ellipsis;
            infoLabel = LabelFactory.Design3.Create(routeBackground.transform, nameof(infoLabel),
                LabelStyles.Text20, Colors.Design3.Text.Default);
            // Hidden until the event overload sets it. SetNameInfoAndAttributesLayout leaves out
            // its height while it is inactive.
            infoLabel.Active = false;

            actionButton = ButtonFactory.Design3.Create(routeBackground.transform, nameof(actionButton),
                ButtonStyles.Secondary.XLarge, string.Empty, null, false, Controller.ActionButtonClicked);

            // The card stays hidden until an event or route overload turns it on. LayoutChildren
            // and UpdateNavigation both check this flag.
            routeBackground.Active = false;
        }

        /// <summary>
        /// Uses scrollView.Content, so it works only after Initialize has created the scroll view.
        /// </summary>
        private UILabel CreateLabel(string text, string name)
        {
            var label = LabelFactory.Design3.Create(scrollView.Content.transform, name, LabelStyles.Text20,
                Colors.Design3.Text.Muted, text);
            label.Alignment = TextAnchor.MiddleCenter;
            return label;
        }

        private UILabel CreateValueLabel(string name)
        {
            var label = LabelFactory.Design3.Create(scrollView.Content.transform, name, LabelStyles.Text32ExtraBold,
                Colors.Design3.Text.Default);
            label.Alignment = TextAnchor.MiddleCenter;
            return label;
        }

        /// <summary>
        /// Loaded callback for the badge. It shows the badge only when the load succeeded, so a
        /// failed load leaves it clear.
        /// </summary>
        private void CareerLevelBadgeLoaded()
        {
            if (careerLevelBadge.IsLoaded)
            {
                careerLevelBadge.Color = Colors.White;
            }
        }

        /// <summary>
        /// Resets the panel to profile-only. The card is hidden and tags are destroyed, so a plain
        /// call after an event or route call leaves no card behind.
        /// </summary>
        public void Set(string userName, string avatarUrl, string careerLevelBadgeUrl,
            FriendOnlineState onlineState, UserGender gender, int age, string countryCode)
        {
            routeBackground.Active = false;
            tags.ForEach(x => x.gameObject.Destroy());
            tags.Clear();

            avatarImage.Url = avatarUrl;
            avatarBackground.Url = avatarUrl;
            careerLevelBadge.Url = careerLevelBadgeUrl;

            userNameLabel.Text = userName;

            onlineStateBackground.BackgroundColor = onlineState.GetOnlineStateColor();
            onlineStateLabel.Text = onlineState.GetOnlineStateText();
            onlineStateIndicator.BackgroundColor = onlineState.GetOnlineStateColor();
            onlineStateLabel.Color = onlineState.GetOnlineStateColor();

            // Only Male maps to GenderMale; every other UserGender value shows the GenderFemale
            // text.
            genderValueLabel.Text = I18n.Get(gender is UserGender.Male ? "GenderMale" : "GenderFemale");
            ageGroupValueLabel.Text = new AgeGroup(age).ToString();
            // The format string comes from the online state, and userName fills any {0}
            // placeholder in it.
            actionButton.Text = string.Format(onlineState.GetActionButtonText(), userName);

            var countryFormatter = new FriendFormatter(countryCode);
            // Builds a new value view on every call, and the view from an earlier call is
            // destroyed first.
            countryValueRect.gameObject.Destroy();
            countryValueRect = countryFormatter.CountryCode.CreateValueView(scrollView.Content.transform,
                LabelStyles.Text32ExtraBold, Colors.Design3.Text.Default);

            // Layout is deferred to LayoutChildren rather than done here, so the new texts are
            // trimmed and placed together in one pass.
            NeedsLayoutChildren = true;
            NeedsUpdateNavigation?.Invoke();
        }

        public void Set(string userName, string avatarUrl, string careerLevelBadgeUrl,
            FriendOnlineState onlineState, UserGender gender, int age, string countryCode, EventDetail eventDetail)
        {
            // Must run first: the plain Set hides the card and clears tags, and the lines below
            // show the card and add fresh tags.
            Set(userName, avatarUrl, careerLevelBadgeUrl, onlineState, gender, age, countryCode);

            routeBackground.Active = true;

            actionButton.Icon = Resources.Load<Sprite>(ActionButtonWatchIconPath);
            actionButton.Image.Active = true;
            // The watch button is clickable only when the event is watchable. The route overload
            // makes it clickable again.
            actionButton.Interactable = eventDetail.IsWatchable;

            routeImage.Url = eventDetail.ImageUrl;

            // Passes default in place of user progress. The ascended metres are cast to int, which
            // truncates, e.g. 412.7 becomes 412.
            profileView.Set(
                eventDetail.Route.SimplifiedGeometryPoints.ToList(),
                default,
                (int)eventDetail.Route.AscendedMeters);

            // EventTypeTag returns null for types other than Race and GroupRide, and the tag is
            // still added, with null text.
            AddTag(routeImage.transform, "eventTypeTag",
                text: EventTypeTag(eventDetail.Type),
                backgroundColor: Colors.Design3.NonContextual.DarkInkBlue.Default);

            // Tags from an earlier call are destroyed in the base Set, so new tag views don't
            // stack up next to the old ones.
            if (eventDetail.IsOfficial)
            {
                AddTag(routeImage.transform, "officialTag",
                    iconPath: "Images/Design3/Tiles/icon-tag-official",
                    backgroundColor: Colors.Design3.NonContextual.JonquilYellow.Default,
                    iconColor: Colors.Design3.NonContextual.DarkInkBlue.Default);
            }

            nameLabel.Text = eventDetail.Title;
            infoLabel.Active = true;
            infoLabel.Text = EventTimeHelper.GetEventTimeStatusText(eventDetail.StartTimeUtc,
                eventDetail.Status, eventDetail.Type);

            // ClearAttributes runs before the adds, so stats never pile up across calls.
            // AddAttribute skips any formatter whose ShouldShow is false, so between zero and four
            // views are created.
            var formatter = new EventTileFormatter(new EventTileViewModel(eventDetail));
            ClearAttributes();
            AddAttribute(formatter.Distance);
            AddAttribute(formatter.UpClimb);
            AddAttribute(formatter.RegisteredUsers);
            AddAttribute(formatter.Coins);
        }

        public void Set(string userName, string avatarUrl, string careerLevelBadgeUrl,
            FriendOnlineState onlineState, UserGender gender, int age, string countryCode, RouteOverview routeOverview)
        {
            Set(userName, avatarUrl, careerLevelBadgeUrl, onlineState, gender, age, countryCode);

            routeBackground.Active = true;

            actionButton.Icon = Resources.Load<Sprite>(ActionButtonRideIconPath);
            actionButton.Image.Active = true;
            // Re-enables clicking, which the event overload may have turned off.
            actionButton.Interactable = true;

            // The null-conditional chain gives a null Url when Thumbnails or Medium is missing.
            routeImage.Url = routeOverview.Thumbnails?.Medium?.ToString();

            profileView.Set(
                routeOverview.SimplifiedGeometryPoints.ToList(),
                routeOverview.UserProgress,
                routeOverview.AscendedMeters);

            nameLabel.Text = routeOverview.Name;
            // Routes show no info line, so the layout centres only the name and the stats.
            infoLabel.Active = false;

            var formatter = new RouteTileFormatter(new RouteTileViewModel(routeOverview));
            ClearAttributes();
            AddAttribute(formatter.Length);
            AddAttribute(formatter.UpClimb);
            AddAttribute(formatter.EstimatedTime);
            AddAttribute(formatter.Coins);
        }

        /// <summary>
        /// Tags are fixed at 24 in height, and their width is trimmed later in SetTagsLayout.
        /// Registering each one in tags is what lets the plain Set destroy it later.
        /// </summary>
        private TileTagView AddTag(Transform parent, string name,
            string iconPath = null, string text = null, Color backgroundColor = default, Color? textColor = null,
            Color? iconColor = null)
        {
            var tagView = UIRect.Create<TileTagView>(parent, name);
            tagView.Height = 24f;
            tagView.EarlySet(iconPath, text, backgroundColor, textColor, iconColor);
            tags.Add(tagView);
            return tagView;
        }

        /// <summary>
        /// Returns the upper-cased translated label for races and group rides, and null for every
        /// other type.
        /// </summary>
        private static string EventTypeTag(EventType type)
        {
            return type switch
            {
                EventType.Race => I18n.Get("EventTileTypeRaceTag").ToUpper(),
                EventType.GroupRide => I18n.Get("EventTileTypeGroupRideTag").ToUpper(),
                _ => null
            };
        }

        /// <summary>
        /// Value views are parented to the card with the icon above the value. Layout later forces
        /// each one to a height of 65.
        /// </summary>
        private void AddAttribute(ApiBaseFormatter formatter, bool showIcon = true)
        {
            if (!formatter.ShouldShow)
            {
                return;
            }

            attributes.Add(formatter.CreateValueView(routeBackground.transform,
                LabelStyles.Text20Bold, Colors.Design3.Text.Default, showIcon, 32f, default, IconPosition.Top));
        }

        private void ClearAttributes()
        {
            attributes.ForEach(x => x.gameObject.Destroy());
            attributes.Clear();
        }

        /// <summary>
        /// Places the left side (avatar, backdrop, badge), then the right side (name, info
        /// columns), then the online strip, then the card. Each step reads positions set by the one
        /// before it.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            scrollView.Size = Size;

            closeButton.Top = 24f;
            closeButton.Right = Width - 40f;

            // LeftSide

            avatarImage.Left = Spacing;
            avatarImage.Top = 120f;

            avatarBackground.Size = new Vector2(AvatarBackgroundSize, AvatarBackgroundSize);
            // The 1280 square is centred on the avatar. With the avatar at left 64 and top 120,
            // its centre is (184, 240). The panel's MaskChildren clips whatever falls outside the
            // panel.
            avatarBackground.Center = avatarImage.Center;

            careerLevelBadge.Bottom = avatarImage.Bottom;
            // The badge is 80 wide and starts 176 in from the avatar's left edge, so it spans
            // 176–256 and hangs 16 past the avatar's right edge, resting on its bottom line.
            careerLevelBadge.Left = avatarImage.Left + 176f;

            // RightSide

            userNameLabel.Size = new Vector2(848f, 72f);
            // 64 + 240 + 64 puts the name and the info columns at x = 368.
            userNameLabel.Left = avatarImage.Right + Spacing;
            userNameLabel.Top = 160f;
            SetInfoLabelsLayout();

            // Sets the content height from the online strip. If the card is active,
            // SetRouteDetailLayout then replaces that height with the card's.
            SetOnlineStateLayout();

            if (routeBackground.Active)
            {
                SetRouteDetailLayout();
            }
        }

        /// <summary>
        /// Sizes everything first, because the text width depends on the button's preferred width.
        /// Then it places the parts, then the text, stats and tags, and finally extends the scroll
        /// content.
        /// </summary>
        private void SetRouteDetailLayout()
        {
            // Width minus 128 leaves the same 64 margin on both sides, matching Left = 64 below.
            routeBackground.Size = new Vector2(Width - 128f, 320f);

            routeImage.Size = new Vector2(320f, 320f);
            routeGradient.Size = routeImage.Size;

            profileView.Size = new Vector2(routeImage.Width, 50f);

            actionButton.SetPreferredSize();

            // Room left for the text and stats. For example, a 1920 panel with a 300-wide button
            // gives 1792 − 320 − 120 − 300 = 1052.
            var nameInfoAttributesWidth = routeBackground.Width - routeImage.Width - 120 - actionButton.Width;

            nameLabel.TrimSize(nameInfoAttributesWidth);
            infoLabel.TrimSize(nameInfoAttributesWidth);
            // Caps the title at 94 high however long it is; the ellipsis set in Initialize cuts
            // off the rest.
            nameLabel.Height = Mathf.Min(nameLabel.Height, 94f);

            routeBackground.Left = 64f;
            routeBackground.Top = onlineStateBackground.Bottom + 24f;

            routeImage.Left = 0f;
            routeImage.Top = 0f;

            routeGradient.Position = routeImage.Position;
            profileView.Bottom = routeImage.Bottom;
            profileView.Left = 0f;

            actionButton.Right = routeBackground.Width - 40f;
            actionButton.CenterY = routeBackground.Height / 2f;

            SetNameInfoAndAttributesLayout();
            SetTagsLayout();

            // Replaces the height that SetOnlineStateLayout set, so the card fits inside the
            // scroll area with a 64 bottom margin.
            scrollView.Content.Height = routeBackground.Bottom + 64f;
        }

        /// <summary>
        /// Stacks tags from the route image's top-right corner leftward, 12 in from the edges with
        /// gaps of 4. For example, on a 320 image a tag 60 wide spans 248–308, and the next one
        /// ends at 244.
        /// </summary>
        private void SetTagsLayout()
        {
            if (tags.IsNullOrEmpty())
            {
                return;
            }

            var top = 12f;
            var right = routeImage.Width - 12f;

            foreach (var tag in tags)
            {
                tag.TrimWidth();

                tag.Top = top;
                tag.Right = right;

                right = tag.Left - 4f;
            }
        }

        /// <summary>
        /// Centres info, name and the row of stats as one block inside the 320-high card. For
        /// example, with a 60-high name, no info line and 65-high stats, the block is 60 + 65 + 24
        /// = 149 high. The name then sits at y = 85.5 and the stats at 169.5.
        /// </summary>
        private void SetNameInfoAndAttributesLayout()
        {
            // 320 + 64 − 24 = 360 from the card's left edge, just right of the image.
            var left = routeImage.Right + Spacing - 24f;
            nameLabel.Left = left;

            if (attributes.IsNullOrEmpty())
            {
                // With no stats, only the name is centred. The info label is not repositioned in
                // this case.
                nameLabel.CenterY = routeBackground.Height / 2;
                return;
            }

            attributes.ForEach(a => a.Height = 65);

            // All stats were just set to 65 high, so the first one stands for the whole row.
            var sumHeight = nameLabel.Height + attributes.First().Height + 24f + (infoLabel.Active ? infoLabel.Height + 24f : 0);
            var top = (routeBackground.Height - sumHeight) / 2f;
            if (infoLabel.Active)
            {
                infoLabel.Left = left;
                infoLabel.Top = top;
                top = infoLabel.Bottom + 24f;
            }
            nameLabel.Top = top;
            top = nameLabel.Bottom + 24f;

            foreach (var attribute in attributes)
            {
                attribute.Top = top;
                attribute.Left = left;
                // Stats run left to right, with a gap of 20 after each one's right edge.
                left = attribute.Right + 20f;
            }
        }

        /// <summary>
        /// Centres the indicator and label as one group inside a strip 64 below the avatar. For
        /// example, with a label 100 wide the group is 100 + 20 + 8 = 128 wide, and on a 1792 strip
        /// it starts 832 in from the strip's left.
        /// </summary>
        private void SetOnlineStateLayout()
        {
            onlineStateBackground.Size = new Vector2(Width - 128f, 78f);
            onlineStateBackground.CenterX = Width / 2f;
            onlineStateBackground.Top = avatarImage.Bottom + Spacing;

            onlineStateLabel.TrimSize();

            var totalWidth = onlineStateLabel.Width + OnlineStateIndicatorSize + 8f;

            onlineStateIndicator.Left = onlineStateBackground.Left + (onlineStateBackground.Width - totalWidth) / 2f;
            onlineStateLabel.Left = onlineStateIndicator.Right + 8f;

            onlineStateLabel.CenterY = onlineStateBackground.CenterY;
            onlineStateIndicator.CenterY = onlineStateLabel.CenterY;

            scrollView.Content.Height = onlineStateBackground.Bottom + Spacing;
        }

        /// <summary>
        /// Lays out three columns below the user name, each with a caption and a value 8 below it.
        /// A column's width is the wider of its two labels, and the next column starts 48 after
        /// that. The country value rect is placed but not trimmed.
        /// </summary>
        private void SetInfoLabelsLayout()
        {
            genderLabel.TrimSize();
            genderValueLabel.TrimSize();
            ageGroupLabel.TrimSize();
            ageGroupValueLabel.TrimSize();
            countryLabel.TrimSize();

            var right = 0f;

            genderLabel.Left = userNameLabel.Left;
            genderLabel.Top = userNameLabel.Bottom + 24f;

            genderValueLabel.Left = genderLabel.Left;
            genderValueLabel.Top = genderLabel.Bottom + 8f;

            right = Mathf.Max(genderLabel.Right, genderValueLabel.Right);

            ageGroupLabel.Left = right + 48f;
            ageGroupLabel.Top = genderLabel.Top;

            ageGroupValueLabel.Left = ageGroupLabel.Left;
            ageGroupValueLabel.Top = ageGroupLabel.Bottom + 8f;

            right = Mathf.Max(ageGroupLabel.Right, ageGroupValueLabel.Right);

            countryLabel.Left = right + 48f;
            countryLabel.Top = ageGroupLabel.Top;

            countryValueRect.Left = countryLabel.Left;
            countryValueRect.Top = countryLabel.Bottom + 8f;
        }

        /// <summary>
        /// The close button is always the default node. When the card is hidden, actionNode stays
        /// null: Down receives null, and the null-conditional skips the Up link.
        /// </summary>
        public void UpdateNavigation(UINavigation navigation)
        {
            var closeNode = navigation.Add(closeButton.ButtonComponent);
            Node actionNode = null;


            if (routeBackground.Active)
            {
                actionNode = navigation.Add(actionButton.ButtonComponent);
            }

            navigation.Default = closeNode;
            closeNode.Down(actionNode);

            actionNode?.Up(closeNode);
        }
    }
}
