/*
 * Shows a challenge leaderboard as a table inside a scroll view whose vertical scrolling is turned
 * off. The table has a header row of column titles and one row per entry from the container data.
 * When the current user is not already listed, a dots separator and a pinned user row follow the
 * entries, and an "explore more" link row comes last. Initialize builds the fixed controls once.
 * Populate rebuilds the entry rows from ContentContainer.Data and flags layout, and LayoutChildren
 * sizes the columns from the current Width and stacks the rows from the top down. The friends-only
 * switch and the explore button forward to the added control component, and the switch is also
 * reported to analytics.
 */
using System.Collections.Generic;
using IEVO.UI.uGUIDirectedNavigation;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.GlobalChallenge.Content.ControlComponents;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Content
{
    public class GlobalChallengeLeaderboardView : SingleDataContainerView<GlobalChallengeLeaderboardContainer>
    {
        /// <summary>
        /// The rider column is clamped between this minimum and UserColumnPreferredWidth in
        /// GetUserColumnWidth.
        /// </summary>
        private const float UserColumnMinWidth = 456f;
        private const float UserColumnPreferredWidth = 736f;
        /// <summary>
        /// The width used for the distance, age and category columns. It is also subtracted as a
        /// fixed amount when the team and user column widths are worked out.
        /// </summary>
        private const float CommonColumnWidth = 160f;
        private const float TeamColumnPreferredWidth = 280f;
        /// <summary>
        /// Used instead of TeamColumnPreferredWidth when the space left over cannot hold the
        /// preferred user column (see GetTeamColumnWidth).
        /// </summary>
        private const float TeamColumnCompactWidth = 240f;
        private const float SideMargin = 24f;
        private const float ColumnSpacing = 40f;
        /// <summary>
        /// The shared height of the header, every entry row, the separator, the pinned user row and
        /// the explore row.
        /// </summary>
        private const int EntryHeight = 72;
        
        // Layout
        private readonly List<GlobalChallengeLeaderboardEntryView> entries = new();
        private UIImage headerBackground;
        private UILabel positionLabel;
        private UILabel riderLabel;
        private UILabel categoryLabel;
        private UILabel ageLabel;
        private UILabel teamLabel;
        private UILabel distanceLabel;
        private UILabel friendsOnlyLabel;
        private UISwitch friendsOnlySwitch;
        private UIImage moreRidersSeparatorBackgroundImage;
        private UIImage moreRidersSeparatorImage;
        private UIImage exploreMoreBackgroundImage;
        private SimpleButton exploreMoreButton;
        private UIScrollView scrollView;
        /// <summary>
        /// One row for the current user, created once in Initialize and reused on every Populate
        /// instead of being rebuilt.
        /// </summary>
        private GlobalChallengeLeaderboardEntryView userEntry;
        
        // Control
        private GlobalChallengeLeaderboardControlComponent controlComponent;
        /// <summary>
        /// Resolved from the IoC container; only used to report switch toggles.
        /// </summary>
        private IUiAnalyticsManager uiAnalyticsManager;

        #region UI Lifecycle

        protected override void Awake()
        {
            base.Awake();
            
            // Added in Awake so the component exists before Populate binds the explore action and
            // before any switch callback can fire.
            controlComponent = this.AddComponent<GlobalChallengeLeaderboardControlComponent>();
            uiAnalyticsManager = Caliburn.Micro.IoC.Get<IUiAnalyticsManager>();
        }

        protected override void Start()
        {
            base.Start();

            // Relies on scrollView having been created in Initialize. It gives the inner scroll
            // view the enclosing page's ScrollRect as its parent scroll rect.
            if (GetParentContentPage() is UIScrollView scroller)
            {
                scrollView.ParentScrollRectComponent = scroller.ScrollRectComponent;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetTitles(I18n.Get("GlobalChallengeDetailLeaderboardTitle"));

            friendsOnlyLabel = LabelFactory.Design3.Create(transform, nameof(friendsOnlyLabel), LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            friendsOnlyLabel.Text = I18n.Get("GlobalChallengeDetailLeaderboardFriendsOnlyLabel");
            // Trimmed here so its Left is final; LayoutChildren places the switch against that
            // edge.
            friendsOnlyLabel.TrimSize();
            friendsOnlySwitch = ToggleFactory.Design3.Create(transform, nameof(friendsOnlySwitch), SwitchStyles.Medium);

            scrollView = ScrollViewFactory.Create(transform);
            scrollView.name = nameof(scrollView);
            // Children are not clipped, the horizontal scroll bar object is destroyed and vertical
            // scrolling is disabled.
            scrollView.MaskChildren = false;
            Destroy(scrollView.HorizontalScrollBar.gameObject);
            scrollView.Vertical = false;

            // The header and every row are parented to scrollView.Content, so they all move
            // together inside the scroll view.
            headerBackground = UIRect.Create<UIImage>(scrollView.Content.transform, nameof(headerBackground));
            headerBackground.Color = Colors.Design3.Background.Canvas;
            positionLabel = LabelFactory.Design3.Create(headerBackground.transform, nameof(positionLabel), LabelStyles.Text24, Colors.Design3.Text.Disabled);
            positionLabel.Text = "#";
            riderLabel = LabelFactory.Design3.Create(headerBackground.transform, nameof(riderLabel), LabelStyles.Text24, Colors.Design3.Text.Disabled);
            riderLabel.Text = I18n.Get("Rider");
            categoryLabel = LabelFactory.Design3.Create(headerBackground.transform, nameof(categoryLabel), LabelStyles.Text24, Colors.Design3.Text.Disabled);
            categoryLabel.Text = I18n.Get("Category");
            ageLabel = LabelFactory.Design3.Create(headerBackground.transform, nameof(ageLabel), LabelStyles.Text24, Colors.Design3.Text.Disabled);
            ageLabel.Text = I18n.Get("Age");
            teamLabel = LabelFactory.Design3.Create(headerBackground.transform, nameof(teamLabel), LabelStyles.Text24, Colors.Design3.Text.Disabled);
            teamLabel.Text = I18n.Get("Team");
            distanceLabel = LabelFactory.Design3.Create(headerBackground.transform, nameof(distanceLabel), LabelStyles.Text24, Colors.Design3.Text.Disabled);
            distanceLabel.Text = I18n.Get("Distance");

            moreRidersSeparatorBackgroundImage =
                UIRect.Create<UIImage>(scrollView.Content.transform, nameof(moreRidersSeparatorBackgroundImage));
            moreRidersSeparatorBackgroundImage.Color = Colors.Design3.Background.Canvas;
            moreRidersSeparatorImage = UIRect.Create<UIImage>(scrollView.Content.transform, nameof(moreRidersSeparatorImage));
            moreRidersSeparatorImage.Sprite = Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-dots-horizontal");
            moreRidersSeparatorImage.Color = Colors.Design3.Icon.Inactive;
            moreRidersSeparatorImage.Size = new Vector2(60, 60);

            userEntry = UIRect.Create<GlobalChallengeLeaderboardEntryView>(scrollView.Content.transform, nameof(userEntry));
            // Kept hidden until Populate decides whether the user needs a pinned row.
            userEntry.Hidden = true;

            exploreMoreBackgroundImage = UIRect.Create<UIImage>(scrollView.Content.transform, nameof(exploreMoreBackgroundImage));
            exploreMoreBackgroundImage.Color = Colors.Design3.Background.Canvas;

            exploreMoreButton = ButtonFactory.Design3.Create(scrollView.Content.transform, nameof(exploreMoreButton),
                ButtonStyles.TextLinkButton, I18n.Get("GlobalChallengeDetailLeaderboardExploreMoreLabel").ToUpperInvariant(), 
                Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-new-window"));
            // Hover colouring is turned off, and the icon gets the resting link colour instead.
            exploreMoreButton.GetComponent<SimpleButtonHoverColors>().enabled = false;
            exploreMoreButton.Image.Color = Colors.Design3.Link.Rest;
            LabelFactory.Design3.Style(exploreMoreButton.Label, LabelStyles.Text24ExtraBold);
        }

        protected override void Populate()
        {
            base.Populate();

            var leaderboardData = ContentContainer.Data.Data;
            friendsOnlySwitch.IsOn = ContentContainer.Data.ShowFriendsOnly;
            // Removing the listener before adding it keeps repeated Populate calls from stacking
            // duplicate ToggleFriendsOnly handlers.
            friendsOnlySwitch.OnValueChanged.RemoveListener(ToggleFriendsOnly);
            friendsOnlySwitch.OnValueChanged.AddListener(ToggleFriendsOnly);
            var unitSystem = ContentContainer.Data.UnitSystem;
            
            // Rows from the previous data are destroyed before new ones are created, so the list
            // matches only the current entries.
            ClearOldEntries();
            var userExists = leaderboardData.UserEntry != null;
            var teamColumnWidth = GetTeamColumnWidth();
            // Takes 204 (80 + 48 + 28 + 48) off the user column width to leave room for the name
            // text. For example, a 736 user column leaves 532, and a 456 column leaves 252.
            var nameColumnWidth = GetUserColumnWidth(teamColumnWidth) - 80 - 48 - 28 - 48; // Subtract paddings and avatar
            for (int i = 0; i < leaderboardData.Entries.Count; i++)
            {
                var entryView = UIRect.Create<GlobalChallengeLeaderboardEntryView>(scrollView.Content.transform, $"entry{i}");
                // A listed row is drawn as the user's own when its FirebaseUid equals the user
                // entry's.
                var showAsUser = userExists && leaderboardData.UserEntry.FirebaseUid.Equals(leaderboardData.Entries[i].FirebaseUid);
                entryView.Set(CommonColumnWidth, teamColumnWidth, nameColumnWidth, ColumnSpacing, leaderboardData.Entries[i], showAsUser, unitSystem);
                
                entries.Add(entryView);
            }

            if (userExists)
            {
                // When the user already appears among the entries, the pinned row and separator
                // stay hidden. Otherwise they are shown beneath the list.
                var userInList = leaderboardData.Entries.Exists(e => e.FirebaseUid.Equals(leaderboardData.UserEntry.FirebaseUid));
                userEntry.Set(CommonColumnWidth, teamColumnWidth, nameColumnWidth, ColumnSpacing, leaderboardData.UserEntry, true, unitSystem);
                userEntry.Hidden = userInList;
                moreRidersSeparatorBackgroundImage.Hidden = userInList;
                moreRidersSeparatorImage.Hidden = userInList;
            }
            else
            {
                userEntry.Hidden = true;
                moreRidersSeparatorBackgroundImage.Hidden = true;
                moreRidersSeparatorImage.Hidden = true;
            }

            // Reassigned on every Populate. The async call is started through AsyncCall, and its
            // result is not awaited here.
            exploreMoreButton.Action = () =>
            {
                controlComponent.ExploreMoreRidersAsync().AsyncCall();
            };
            
            // New rows are only positioned in the next LayoutChildren pass.
            NeedsLayoutChildren = true;
        }

        private void ToggleFriendsOnly(bool isOn)
        {
            // The toggle is reported as "on" or "off" before the control component changes the
            // filter.
            uiAnalyticsManager.SendInteraction(this, "show-friends-only", isOn ? "on" : "off");
            controlComponent.ToggleFriendsOnly(isOn);
        }

        private void ClearOldEntries()
        {
            for (var i = 0; i < entries.Count; i++)
            {
                Destroy(entries[i].gameObject);
            }

            entries.Clear();
        }

        private float GetTeamColumnWidth()
        {
            // Checks whether the preferred team column still leaves room for a full-width user
            // column. With Width 1800: 1800-480-48-160-280 = 832, which is at least 736, so 280 is
            // used. With Width 1500 the result is 532, so the team column falls back to 240.
            var remainingWidth = Width - 480f - 48f - CommonColumnWidth - TeamColumnPreferredWidth;
            return remainingWidth >= UserColumnPreferredWidth ? TeamColumnPreferredWidth : TeamColumnCompactWidth;
        }

        private float GetUserColumnWidth(float teamColumnWidth)
        {
            // The same subtraction using the chosen team width, then clamped to 456..736. With
            // Width 1500 and team 240: 1500-928 = 572, kept as is. With Width 1800 and team 280:
            // 832 becomes 736. With Width 1000 and team 240: 72 becomes 456.
            var width = Width - 480f - 48f - CommonColumnWidth - teamColumnWidth;
            return width < UserColumnMinWidth ? UserColumnMinWidth : width > UserColumnPreferredWidth ? UserColumnPreferredWidth : width;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            var teamColumnWidth = GetTeamColumnWidth();
            scrollView.Width = Width - LeftMargin;
            scrollView.Top = TopMargin;
            // The content can be wider than the scroll view when Width is small. With Width 1800
            // it is 640+280+736+48 = 1704. With Width 1000 it is 640+240+456+48 = 1384, more than
            // the view's Width - LeftMargin.
            scrollView.Content.Width = 640f + teamColumnWidth + GetUserColumnWidth(teamColumnWidth) + 48f;
            var entrySize = new Vector2(scrollView.Content.Width, EntryHeight);

            // Each header title is trimmed to its column width. The position title gets 80, and
            // the rider title keeps its natural width.
            positionLabel.TrimSize(80);
            riderLabel.TrimSize();
            distanceLabel.TrimSize(CommonColumnWidth);
            teamLabel.TrimSize(teamColumnWidth);
            ageLabel.TrimSize(CommonColumnWidth);
            categoryLabel.TrimSize(CommonColumnWidth);

            friendsOnlyLabel.Top = 6;
            // The label is right-aligned to the content edge (LeftMargin + HorizontalSpace), and
            // the switch sits SideMargin to its left.
            friendsOnlyLabel.Right = LeftMargin + HorizontalSpace;
            friendsOnlySwitch.Right = friendsOnlyLabel.Left - SideMargin;
            friendsOnlySwitch.Handle.Top = 4;

            headerBackground.Size = entrySize;
            headerBackground.Top = 0;
            headerBackground.Left = LeftMargin;
            positionLabel.CenterY = headerBackground.Height / 2;
            riderLabel.CenterY = headerBackground.Height / 2;
            categoryLabel.CenterY = headerBackground.Height / 2;
            ageLabel.CenterY = headerBackground.Height / 2;
            teamLabel.CenterY = headerBackground.Height / 2;
            distanceLabel.CenterY = headerBackground.Height / 2;
            // Position and rider titles run from the left. Distance, team, age and category are
            // chained leftwards from the right edge, ColumnSpacing apart.
            positionLabel.Left = SideMargin;
            riderLabel.Left = positionLabel.Right + 16f;
            distanceLabel.Right = headerBackground.Width - SideMargin;
            teamLabel.Right = distanceLabel.Left - ColumnSpacing;
            ageLabel.Right = teamLabel.Left - ColumnSpacing;
            categoryLabel.Right = ageLabel.Left - ColumnSpacing;

            var previousBottom = headerBackground.Bottom;
            // Each row is placed 2 units below the previous bottom, starting under the header.
            // previousBottom then carries on through the optional rows.
            for (var i = 0; i < entries.Count; i++)
            {
                entries[i].Left = LeftMargin;
                entries[i].Size = entrySize;
                entries[i].Top = previousBottom + 2;
                previousBottom = entries[i].Bottom;
            }

            // A hidden separator or user row is skipped, so it takes no vertical space.
            if (!moreRidersSeparatorBackgroundImage.Hidden)
            {
                moreRidersSeparatorBackgroundImage.Size = entrySize;
                moreRidersSeparatorBackgroundImage.Top = previousBottom + 2;
                moreRidersSeparatorBackgroundImage.Left = LeftMargin;
                moreRidersSeparatorImage.Center = moreRidersSeparatorBackgroundImage.Center;
                previousBottom = moreRidersSeparatorImage.Bottom;       
            }

            if (!userEntry.Hidden)
            {
                userEntry.Size = entrySize;
                userEntry.Top = previousBottom + 2;
                userEntry.Left = LeftMargin;
                previousBottom = userEntry.Bottom;  
            }

            // The explore row is always placed last, after whatever optional rows were shown.
            exploreMoreBackgroundImage.Size = entrySize;
            exploreMoreBackgroundImage.Left = LeftMargin;
            exploreMoreBackgroundImage.Top = previousBottom + 2;
            exploreMoreButton.Center = exploreMoreBackgroundImage.Center;
            
            // The scroll view and its content are as tall as the stacked rows. The view itself
            // adds 200 below that.
            scrollView.Height = exploreMoreBackgroundImage.Bottom;
            scrollView.Content.Height = scrollView.Height;
            Height = exploreMoreBackgroundImage.Bottom + 200;
        }

        #endregion

        #region UI Navigation

        /// <summary>
        /// Offers navigation nodes only while the view is active.
        /// </summary>
        public override bool HasNodes() => Active;

        public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            base.Navigation(navigation, surroundings);

            // The switch links down to the explore button and back up. Above the switch,
            // navigation goes to the surrounding top rect with a 0.5 weight.
            var switchNode = navigation.Add(friendsOnlySwitch.ToggleComponent);
            var exploreMoreButtonNode = navigation.Add(exploreMoreButton.ButtonComponent);

            switchNode.Down(exploreMoreButtonNode);
            exploreMoreButtonNode.Up(switchNode);
            switchNode.Up(surroundings.TopRect, 0.5f);
        }

        public override Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var nodes = base.GetBorderNodes(navigation);
            // The switch is the border node. The explore button is registered with navigation but
            // not returned.
            var switchNode = navigation.Add(friendsOnlySwitch.ToggleComponent);
            navigation.Add(exploreMoreButton.ButtonComponent);
            return new Node.NavBox(switchNode, nodes);
        }

        #endregion
    }
}
