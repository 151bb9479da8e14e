/*
 * Lays out the main-screen status bar as a right-aligned row of equipment, level, coins,
 * notifications, online friends, connection status and a subscription button, with separators
 * between groups. Initialize creates every widget and fixes their order in the content list.
 * Setters such as SetSubscriptionButton and SetEquipment store state and mark layout dirty, and
 * LayoutChildren then applies visibility, shrinks widgets through space-saving strategies until
 * the row fits, and places them from the right. Keyboard or gamepad navigation is built from the
 * active entries of the same list, so a hidden widget also drops out of navigation.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.UI.Common.Responsive;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews;

namespace Sydenor.UI.StatusBar
{
    public class StatusBarView : ContainerView
    {
        private const float Margin = 16;

        /// <summary>
        /// Bar height; items are ItemHeight tall and centered at Height / 2, so with 152 and 72
        /// each sits 40 units from top and bottom.
        /// </summary>
        public const float FixedHeight = 152f;

        private readonly Vector2 notificationSize = new Vector2(32, 32);

        private const float ItemHeight = 72f;
        private const float SeparatorWidth = 42f;
        private const float NotificationButtonWidth = 40f;

        /// <summary>
        /// Static, so the sprite is loaded once and shared by every status bar instance.
        /// </summary>
        private static Sprite notificationIcon;

        /// <summary>
        /// Marks the area from level progress to connection status for onboarding; sized and placed
        /// in LayoutChildren.
        /// </summary>
        public UIView OnboardingPlaceholder { get; private set; }

        private ConnectionStatusView connectionStatusView;
        private CoinsView coinsView;
        private LevelProgressView levelProgressView;
        private SimpleButton subscriptionButton;
        /// <summary>
        /// Decided by SetSubscriptionButton and copied to the button's Active state only on the
        /// next layout.
        /// </summary>
        private bool showSubscriptionButton;
        /// <summary>
        /// Remembered so ToggleSubscriptionButtonLoading can restore the label after showing the
        /// loading text.
        /// </summary>
        private string subscriptionButtonLocalizedText;

        private EquipmentWidget equipmentWidget;
        private OnlineFriendsView onlineFriendsView;
        private SimpleButton notificationsButton;
        /// <summary>
        /// Read only in LayoutChildren, so a change takes effect on the next layout.
        /// </summary>
        public bool ShowNotificationButton { get; set; } = false;

        private StatusBarViewController controller;

        /// <summary>
        /// Order here is both the left-to-right display order and the navigation order; separators
        /// are entries too.
        /// </summary>
        private readonly List<UIRect> content = new List<UIRect>();
        /// <summary>
        /// Every separator made by CreateSeparator, kept so their visibility can be recomputed
        /// together.
        /// </summary>
        private readonly List<Separator> separators = new List<Separator>();

        /// <summary>
        /// Each read builds new strategy objects, so LayoutChildren reads it once and turns the
        /// same instances off and on. Strategies are tried in this order, and hiding all separators
        /// comes last.
        /// </summary>
        private SpaceSavingStrategy[] SpaceSavingStrategies =>
            new SpaceSavingStrategy[]
            {
                new UseAlternativeWidth<ConnectionStatusView>(connectionStatusView),
                new UseAlternativeWidth<LevelProgressView>(levelProgressView),
                new UseAlternativeWidth<EquipmentWidget>(equipmentWidget),
                new UseAlternativeWidth<CoinsView>(coinsView),
                new CustomStrategy(
                    on: () =>
                    {
                        separators.ForEach(x => x.ForceDeactivate = true);
                    },
                    off: () =>
                    {
                        separators.ForEach(x => x.ForceDeactivate = false);
                    }
                ),
            };

        protected override void Awake()
        {
            base.Awake();
            // Its methods are used as click handlers for the widgets created in Initialize.
            controller = AddComponent<StatusBarViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Height = FixedHeight;

            notificationIcon ??= Resources.Load<Sprite>("Images/Design3/MainScreen/StatusBar/icon-notification-outline");

            // Onboarding indicator placeholder
            OnboardingPlaceholder = UIRect.Create<UIView>(transform, "OnboardingPlaceholder");
            OnboardingPlaceholder.Height = ItemHeight;

            // Equipment
            equipmentWidget = UIRect.Create<EquipmentWidget>(transform, "equipmentWidget");
            UiAnalyticsExtensions.AddAddressableButtonAnalytics(equipmentWidget);
            equipmentWidget.Height = ItemHeight;
            // Connection
            connectionStatusView = UIRect.Create<ConnectionStatusView>(transform);
            connectionStatusView.Height = ItemHeight;
            connectionStatusView.SetCornerRadius(float.MaxValue);
            connectionStatusView.OnClick.AddListener(controller.ShowPairedDevicesScreen);
            UiAnalyticsExtensions.AddAddressableButtonAnalytics(connectionStatusView);
            // A content change can change the widget's width, so the whole bar is laid out again.
            connectionStatusView.ContentUpdated += () => LayoutChildren();
            // Forwarded so a host listening on this view learns when the connection view asks for
            // a navigation update.
            connectionStatusView.NeedsNavigationUpdate += () => NeedsNavigationUpdate?.Invoke();
            // Friends online count
            onlineFriendsView = UIRect.Create<OnlineFriendsView>(transform);
            onlineFriendsView.Height = ItemHeight;
            onlineFriendsView.SetCornerRadius(float.MaxValue);
            onlineFriendsView.OnClick.AddListener(controller.ShowFriendsScreen);
            UiAnalyticsExtensions.AddAddressableButtonAnalytics(onlineFriendsView);
            onlineFriendsView.ContentUpdated += () => LayoutChildren();
            // Notification
            notificationsButton = ButtonFactory.Design3.Create(transform, "notificationsButton",
                ButtonStyles.IconOnly(NotificationButtonWidth), icon: notificationIcon, onClick: controller.ShowNotificationsCenter);
            notificationsButton.NeedsLayoutChildren = true;
            notificationsButton.HoverColors(true);
            var animation = notificationsButton.AnimatedImage(true);
            animation.SetAnimationAsset("Images/Animations/notifications-hover", 40, 40);
            animation.AnimatedImage.FallbackImage = Resources.Load<Texture2D>("Images/Design3/MainScreen/StatusBar/icon-notification-outline");
            var overlay = notificationsButton.Notification(true);
            overlay.Size = notificationSize;

            // Coins 
            coinsView = UIRect.Create<CoinsView>(transform);
            coinsView.Height = ItemHeight;
            coinsView.SetCornerRadius(float.MaxValue);
            coinsView.Clicked += controller.ShowAvatarSetup;
            UiAnalyticsExtensions.AddAddressableButtonAnalytics(coinsView);

            // Level
            levelProgressView = UIRect.Create<LevelProgressView>(transform);
            levelProgressView.Height = ItemHeight;
            levelProgressView.SetCornerRadius(float.MaxValue);
            levelProgressView.OnClick.AddListener(controller.ShowCareer);
            UiAnalyticsExtensions.AddAddressableButtonAnalytics(levelProgressView);

            // Subscription
            subscriptionButton = CreateSubscriptionButton();
            UiAnalyticsExtensions.AddAddressableButtonAnalytics(subscriptionButton);

            // Init the content:
            content.Add(equipmentWidget);
            content.Add(CreateSeparator(new UIRect[] { equipmentWidget }, new UIRect[] { levelProgressView }));
            content.Add(levelProgressView);
            content.Add(CreateSeparator(new UIRect[] { levelProgressView }, new UIRect[] { coinsView }));
            content.Add(coinsView);
            // Spans groups: it shows between whichever of level or coins and notifications or
            // friends are visible.
            content.Add(CreateSeparator(new UIRect[] { levelProgressView, coinsView }, new UIRect[] { notificationsButton, onlineFriendsView }));
            content.Add(notificationsButton);
            content.Add(CreateSeparator(new UIRect[] { notificationsButton }, new UIRect[] { onlineFriendsView }));
            content.Add(onlineFriendsView);
            // No separator is placed between online friends and connection status.
            content.Add(connectionStatusView);
            content.Add(CreateSeparator(new UIRect[] { connectionStatusView }, new UIRect[] { subscriptionButton }));
            content.Add(subscriptionButton);
        }

        public void SetSubscriptionButton(UserSubscription userSubscription)
        {
            // A null subscription leaves the current button state unchanged.
            if (userSubscription == null)
            {
                return;
            }

            // Shown when the subscription is expired, paused or none is available; a paused one
            // gets resume text, the others upgrade text.
            if (userSubscription.IsExpired || userSubscription.IsPaused || !userSubscription.HasAvailableSubscription)
            {
                showSubscriptionButton = true;
                subscriptionButtonLocalizedText = userSubscription.IsPaused
                    ? I18n.Get("ResumeSubscriptionButton")
                    : I18n.Dashboard.Get("subscriptionButtonUpgradeText");

                subscriptionButton.Text = subscriptionButtonLocalizedText;
                subscriptionButton.SetPreferredWidth();
            }
            else
            {
                showSubscriptionButton = false;
            }

            // The button's Active state is only applied when the deferred layout runs.
            NeedsLayoutChildren = true;
        }

        public void SetEquipment(string imageUrl, string frameName, string wheelsName)
        {
            equipmentWidget.Set(imageUrl, frameName, wheelsName);
            NeedsLayoutChildren = true;
        }

        public void ToggleSubscriptionButtonLoading(bool isLoading)
        {
            if (isLoading)
            {
                subscriptionButton.Text = I18n.General.Get("loading");
                subscriptionButton.ButtonComponent.enabled = false;
            }
            else
            {
                subscriptionButton.Text = subscriptionButtonLocalizedText;
                subscriptionButton.ButtonComponent.enabled = true;
            }

            // Width is recomputed in both cases because the loading text and the stored label
            // differ in length; while loading the button also ignores clicks.
            subscriptionButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }

        public void SetNotificationCount(int count)
        {
            notificationsButton.Notification(false).SetNotificationCount(count);
        }

        private float CalculateContentWidth()
        {
            var nodes = content.Where(x => x.Active).ToList();
            // Sum of active widths plus one Margin between neighbours: widths 100, 42 and 200 give
            // 342 + 48 - 16 = 374; with nothing active it is -16.
            return nodes.Sum(x => x.Width) + nodes.Count * Margin - Margin;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var spaceSavingStrategies = SpaceSavingStrategies;

            // Prepare widgets: turn off all space saving method
            spaceSavingStrategies.ForEach(x => x.TurnOff());
            subscriptionButton.Active = showSubscriptionButton;
            notificationsButton.Active = ShowNotificationButton;
            // Separators depend on the Active states just set, so they are refreshed after them.
            separators.ForEach(x => x.UpdateVisibility());
            onlineFriendsView.SetPreferredWidth();
            // Compact-capable widgets are reset to their preferred width before fitting starts.
            content.Where(x => x is ISupportCompactWidth).ForEach(x => x.Width = ((ISupportCompactWidth) x).PreferredWidth);

            // Keeps 80 units free; the right-hand 40 is also where the placement cursor starts
            // below. E.g. Width 1920 allows 1840.
            float contentmaxWidth = Width-NotificationButtonWidth-NotificationButtonWidth; // Free space is assumed to be located on the left side

            // Apply space saving methods
            int i = 0;
            // Turns strategies on one at a time in array order until the row fits or all five are
            // on; the row may still be too wide after that.
            while (CalculateContentWidth() > contentmaxWidth && spaceSavingStrategies.Length > i)
            {
                spaceSavingStrategies[i].TurnOn();
                // The separator strategy only sets ForceDeactivate, which takes effect through
                // UpdateVisibility, so visibility is recomputed after each step.
                separators.ForEach(x => x.UpdateVisibility());
                i++;
            }

            // Arrange
            float cursor = Width - NotificationButtonWidth;
            // Walks active items from last to first, putting each right edge at the cursor: with
            // Width 1920 the last item's right is 1880, and a 200-wide item moves the cursor to
            // 1664.
            foreach (var x in content.Where(x => x.Active).Reverse())
            {
                x.CenterY = Height / 2;
                x.Right = cursor;

                cursor -= x.Width + Margin;
            }

            // Covers level progress through connection status with 16 extra units on each side,
            // aligned with the level widget's top.
            OnboardingPlaceholder.Width = connectionStatusView.Right - levelProgressView.Left + 32;
            OnboardingPlaceholder.Left = levelProgressView.Left - 16;
            OnboardingPlaceholder.Top = levelProgressView.Top;
        }

        private SimpleButton CreateSubscriptionButton()
        {
            var button = ButtonFactory.Design3.Create(transform, "subscriptionButton",
                ButtonStyles.Accent.Large,
                text: I18n.Dashboard.Get("dashboardSubscriptionBuyNow"), onClick: controller.ShowSubscription);
            button.SetPreferredSize();
            return button;
        }

        private Separator CreateSeparator(UIRect[] leftWidgets, UIRect[] rightWidgets)
        {
            var separator = UIRect.Create<Separator>(this.transform, "separator");
            separator.SetWidgets(leftWidgets, rightWidgets);
            separator.Size = new Vector2(SeparatorWidth, ItemHeight);
            separators.Add(separator);
            return separator;
        }

        /// <summary>
        /// Vertical divider whose visibility depends on its neighbours; its 2 by 56 line is
        /// centered in the 42 by 72 separator.
        /// </summary>
        private class Separator : UIRect
        {
            public bool ForceDeactivate { get; set; }

            private UIView line;

            private UIRect[] leftWidgets;
            private UIRect[] rightWidgets;

            public void SetWidgets(UIRect[] left, UIRect[] right)
            {
                leftWidgets = left;
                rightWidgets = right;
            }

            public void UpdateVisibility()
            {
                // Null widget arrays, as before SetWidgets is called, keep the separator hidden.
                Active = !ForceDeactivate && 
                         leftWidgets != null && leftWidgets.Any(x => x.Active) &&
                         rightWidgets != null && rightWidgets.Any(x => x.Active);
            }

            protected override void Initialize()
            {
                base.Initialize();
                line = UIRect.Create<UIView>(transform, "line");
                line.BackgroundColor = Colors.Design3.Border.Default;
            }

            protected override void LayoutChildren()
            {
                base.LayoutChildren();
                line.Size = new Vector2(2, 56);
                line.Center = Size / 2;
            }
        }

        #region Navigation

        /// <summary>
        /// Reports nodes even when no active entry is selectable.
        /// </summary>
        public override bool HasNodes() => true;

        /// <summary>
        /// One node per active content entry that has a Selectable, in content order; the
        /// connection view also adds its navigation buttons right after itself, and entries without
        /// a Selectable add nothing.
        /// </summary>
        private List<Node> GetNodes(UINavigation navigation)
        {
            var nodes = new List<Node>();
            foreach (var rect in content.Where(x => x.Active))
            {
                if (rect.TryGetComponent<Selectable>(out var selectable))
                {
                    nodes.Add(navigation.Add(selectable));
                }

                if (rect is ConnectionStatusView connectionStatus)
                {
                    nodes.AddRange(connectionStatus.GetNavigationButtons().Select(button => navigation.Add(button.ButtonComponent)));
                }
            }

            return nodes;
        }

        public override Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            // With no nodes the base result is returned unchanged.
            Node.NavBox defaultFocusNavBox = base.GetBorderNodes(navigation);
            var nodes = GetNodes(navigation);
            if (nodes.Count > 0)
            {
                // All four entry points use the first, leftmost node, and the base box is kept as
                // topNodes.
                defaultFocusNavBox = new Node.NavBox(
                    left: nodes[0], // The leftmost button
                    top: nodes[0],  // Left button at top level
                    right: nodes[0],// Left button as right
                    bottom: nodes[0], // For now for bottom

                    edgeRectTop: null,
                    edgeRectLeft: null,
                    edgeRectRight: null,
                    edgeRectBottom: null,

                    topNodes: defaultFocusNavBox,

                    topNextNodes: null,
                    leftNodes: null,
                    rightNodes: null,
                    bottomNodes: null);
            }

            return defaultFocusNavBox;
        }

        public void Navigation(
            UINavigation navigation,
            Node leftNeighbour,
            Node topNeighbour,
            Node bottomNeighbour)
        {
            var nodes = GetNodes(navigation);
            for (int i = 0; i < nodes.Count; i++)
            {
                // Nodes are chained left and right in content order; the first links left to
                // leftNeighbour, the last gets no right link, and every node shares the same up
                // and down targets.
                nodes[i].Left(i > 0 ? nodes[i - 1] : leftNeighbour); // For the first node - provide the left neighbour
                nodes[i].Right(i < (nodes.Count - 1) ? nodes[i + 1] : null); // For the last node - do not set direction for now
                nodes[i].Up(topNeighbour).Down(bottomNeighbour);
            }
        }

        public override void Navigation(
            UINavigation navigation,
            Node.NavBox surroundings)
        {
            var nodes = GetNodes(navigation);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (i > 0)
                {
                    nodes[i].Left(nodes[i - 1]);
                }
                else
                {
                    // The first node links left to the surrounding left rect rather than to a
                    // node.
                    nodes[i].Left(surroundings.LeftRect, 0.5f, false, false);
                }

                if (i < (nodes.Count - 1))
                {
                    nodes[i].Right(nodes[i + 1]);
                }

                nodes[i].Up(surroundings.TopRect, 0.5f, false, false);

                // Without a bottom rect, down falls back to the surrounding Bottom box.
                if (surroundings.BottomRect != null)
                {
                    nodes[i].Down(surroundings.BottomRect, 0.5f, false, false);
                }
                else
                {
                    nodes[i].Down(surroundings.Bottom); // Use default casting logic
                }
            }
        }

        #endregion Navigation
    }
}
