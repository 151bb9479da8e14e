/*
 * Lays out the top bar from right to left: user avatar button, career level badge and number, coin
 * balance and an optional subscription button, with a sensors view on the left and a one-unit
 * activity line along the bottom. A TopBarViewController added in Awake fetches data and calls
 * SetUser, SetCareer, UpdateCoins and SetSubscriptionButton, each of which updates children and
 * requests layout. The avatar is read from MediaCache when it is set, and is replaced whenever the
 * cache reports a refreshed item with the same URL. SetNavigation links the bar's buttons into a
 * UINavigation graph, which SetSubscriptionButton rebuilds when the subscription button's
 * visibility changes.
 */
using System;
using System.Text.RegularExpressions;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    /// <summary>
    /// Information bar with icon shortcuts, user avatar and activity indicator.
    /// </summary>
    public class TopBarView : UIView
    {
        /// <summary>
        /// Default height of view.
        /// </summary>
        public const int DefaultHeight = 96;
        
        private SensorsView sensorsView;
        private SimpleButton subscriptionButton;
        private UIButton userButton;
        private UICachedRawImageView careerLevelImage;
        private UILabel careerLevelLabel;
        private CoinsView coinsView;
        private TopBarActivityIndicatorView activityIndicatorView;

        private UINavigation navigation;
        private Node downFromTopBar;

        private TopBarViewController controller;

        /// <summary>
        /// Kept so cache refresh events can be matched to the current avatar.
        /// </summary>
        private string avatarUrl;

        private UIWaitingIndicatorView startIndicator;
        private string subscriptionButtonLocalizedText;

        /// <inheritdoc />
        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<TopBarViewController>();
            // Subscribed to a static event, so OnDestroy must remove the handler or the event
            // keeps calling a destroyed view.
            global::Sydenor.Backend.Http.MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();
            
            Height = DefaultHeight;
            BackgroundColor = Colors.Workouts.TopBarBackground;

            sensorsView = Create<SensorsView>(transform);
            // The click goes to the controller added in Awake, which must already exist here. The
            // button stays hidden until SetSubscriptionButton decides otherwise.
            subscriptionButton = ButtonFactory.Design3.Create(transform, "subscriptionButton", ButtonStyles.Accent.Medium, 
                global::Sydenor.Backend.Translation.I18n.Dashboard.Get("dashboardSubscriptionBuyNow"), onClick: controller.ShowSubscription);
            subscriptionButton.Hidden = true;
            subscriptionButton.name = "subscriptionButton";
            coinsView = Create<CoinsView>(transform);
            coinsView.name = "coinsView";
            coinsView.SetIconLocation(PointsViewBase.IconLocation.Left);
            coinsView.SetStyle(PointsViewBase.StyleType.Normal);
            careerLevelImage = Create<UICachedRawImageView>(transform);
            careerLevelImage.name = "careerLevelImage";
            careerLevelImage.Size = new Vector2(40, 40);
            // Tinted again when loading finishes, and called once now so the empty image starts in
            // the background colour.
            careerLevelImage.Loaded = UpdateCareerLevelImageColor;
            UpdateCareerLevelImageColor();
            careerLevelLabel = LabelFactory.Design3.Create(transform, "careerLevelLabel", LabelStyles.Text20Bold, Colors.Workouts.White);
            userButton = Create<UIButton>(transform, "userButton");
            userButton.BackgroundColor = Colors.Clear;
            userButton.MinWidth = 44;
            userButton.LeftInset = 0;
            userButton.RightInset = 0;
            userButton.Space = 16;
            userButton.Label.Color = Colors.Workouts.White;
            userButton.Label.Font = Fonts.Design3.HeadingPro.DoubleExtraBold700;
            userButton.Label.FontSize = 20;
            userButton.Size = new Vector2(40, 40);
            // A radius of half of 40 makes the avatar button a circle.
            userButton.SetCornerRadius(userButton.Size.x * 0.5f);
            userButton.OnClick.AddListener(controller.ShowUserProfileScreen);
            userButton.AddComponent<MouseOverPointer>();
            activityIndicatorView = Create<TopBarActivityIndicatorView>(transform);
            // One unit high; LayoutChildren stretches it across the bottom edge.
            activityIndicatorView.Height = 1;
            
            startIndicator = Create<UIWaitingIndicatorView>(transform);
            startIndicator.SetTarget(this);
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();
            // The interaction id comes from whichever screen is on top when Start runs.
            subscriptionButton.GetAnalytics().Init(SubscriptionButtonGaInteractionId(), "TopBar_SubscriptionButton");
        }

        private IScreen ParentScreen()
        {
            return Screens.TopScreen;
        }

        /// <inheritdoc />
        protected override void OnDestroy()
        {
            base.OnDestroy();
            global::Sydenor.Backend.Http.MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
        }

        /// <summary>
        /// Refreshes data artifacts in top bar.
        /// </summary>
        public void Refresh()
        {
            // Delegates to the controller, which reads the current career state and calls
            // SetCareer.
            controller.UpdateCareer();
        }
        
        /// <summary>
        /// Enables "network activity is running" animation.
        /// </summary>
        public void ShowActivityIndicator()
        {
            activityIndicatorView.StartActivity();
        }

        /// <summary>
        /// Disables "network activity is running" animation.
        /// </summary>
        public void HideActivityIndicator()
        {
            activityIndicatorView.StopActivity();
        }

        /// <summary>
        /// Set an avatar image url and user's coins amount.
        /// </summary>
        /// <param name="avatarUrl">User's avatar image url.</param>
        /// <param name="coinsAmount">A amount of user's coins.</param>
        public void SetUser(string avatarUrl, int coinsAmount)
        {
            this.avatarUrl = avatarUrl;
            // With an empty URL the current avatar icon is left as it is, though the URL is still
            // stored.
            if (!string.IsNullOrEmpty(avatarUrl))
            {
                // The cached bytes are used now; a later refresh of the same URL arrives through
                // MediaCache_ItemRefreshed.
                byte[] data = global::Sydenor.Backend.Http.MediaCache.Get(avatarUrl);
                UpdateUserAvatar(data);
            }
            // Set without animation, unlike UpdateCoins.
            coinsView.Set(coinsAmount);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Updates coin balance.
        /// </summary>
        /// <param name="newCoinsAmount">New coin balance.</param>
        public void UpdateCoins(int newCoinsAmount)
        {
            coinsView.AnimateChange(newCoinsAmount);
        }

        /// <summary>
        /// Updates career items.
        /// </summary>
        /// <param name="imageUrl">Career level image url.</param>
        /// <param name="level">Career level.</param>
        public void SetCareer(string imageUrl, int level)
        {
            careerLevelImage.Url = imageUrl;
            UpdateCareerLevelImageColor();
            // The label still receives -1 in the no-level case, but it is hidden below.
            careerLevelLabel.Text = level.ToString();

            // The controller passes -1 when there is no current level and a null URL when there is
            // no badge; either one hides both badge and number.
            bool hidden = imageUrl == null || level == -1;

            careerLevelImage.Hidden = hidden;
            careerLevelLabel.Hidden = hidden;

            NeedsLayoutChildren = true;
        }

        /// <inheritdoc />
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sensorsView.SetPrefferedWidth();
            sensorsView.Height = Height;
            sensorsView.Position = Vector2.zero;

            // Children are placed right to left, starting 32 units inside the right edge with
            // 16-unit gaps. In a 1920-wide bar a 40-wide avatar spans 1848 to 1888, and the next
            // item ends at 1832.
            float x = Width - 32;

            // Without an avatar the image takes no space, so the button's preferred width comes
            // from its label and its minimum width.
            userButton.Image.Size = userButton.Icon != null ? new Vector2(40, 40) : new Vector2(0, 0);
            userButton.SetPreferredWidth();
            userButton.CenterY = Height / 2;
            userButton.Right = x;
            x = userButton.Left - 16;

            // Hidden career items take no space and leave x unchanged.
            if (!careerLevelLabel.Hidden || !careerLevelImage.Hidden)
            {
                careerLevelLabel.TrimSize();
                careerLevelLabel.CenterY = userButton.CenterY;
                careerLevelLabel.Right = x;

                careerLevelImage.CenterY = userButton.CenterY;
                careerLevelImage.Right = careerLevelLabel.Left;
                x = careerLevelImage.Left - 16;
            }
            
            coinsView.TrimSize();
            // The coins and the subscription button share the career image's vertical centre.
            coinsView.CenterY = careerLevelImage.CenterY;
            coinsView.Right = x;
            x = coinsView.Left - 16;

            subscriptionButton.SetPreferredWidth();
            subscriptionButton.CenterY = careerLevelImage.CenterY;
            subscriptionButton.Right = x;

            activityIndicatorView.Width = Width;
            activityIndicatorView.Left = 0;
            // A bottom equal to Height puts the line flush with the bar's lower edge.
            activityIndicatorView.Bottom = Height;
        }

        private void UpdateUserAvatar(byte[] data)
        {
            userButton.Icon = UIUtils.CreateSprite(data, Vector4.zero);
            NeedsLayoutChildren = true;
        }

        private void UpdateCareerLevelImageColor()
        {
            // Until the image loads, it shows no texture and takes the bar's colour, so it does
            // not stand out.
            if (careerLevelImage.IsLoaded)
            {
                careerLevelImage.Color = Color.white;
            }
            else
            {
                careerLevelImage.Texture = null;
                careerLevelImage.Color = BackgroundColor;
            }
        }

        private void MediaCache_ItemRefreshed(object sender, global::Sydenor.Backend.Http.MediaCacheEventArgs e)
        {
            // Refreshes for other URLs are ignored.
            if (e.Url == avatarUrl)
            {
                UpdateUserAvatar(e.Data);
            }
        }

        /// <summary>
        /// Sets the label of the waiting indicator.
        /// </summary>
        /// <param name="progressLabel">Text label which informs the user about the processes.</param>
        public void ShowWaitingIndicator(string progressLabel)
        {
            startIndicator.SetLabel(progressLabel, 0);
        }

        /// <summary>
        /// Shows a waiting indicator with a cancel action.
        /// </summary>
        public virtual void ShowWaitingIndicator(UnityEngine.Events.UnityAction cancelAction)
        {
            startIndicator.Show(cancelAction);
            // Focuses the cancel button so keyboard or remote input reaches it, then raises the
            // indicator above the other children.
            startIndicator.CancelButton.ButtonComponent.Select();
            startIndicator.SetAsLastSibling();
        }

        /// <summary>
        /// Hides a waiting indicator.
        /// </summary>
        public virtual void HideWaitingIndicator()
        {
            startIndicator.Hide();
        }
        
        /// <summary>
        /// Setups a navigation for this top bar.
        /// </summary>
        /// <param name="navigation">Navigation to configure this top bar on.</param>
        /// <param name="downFromTopBar">Node beneath top bar.</param>
        /// <returns>A left bound <see cref="SensorsView"/>.</returns>
        public Node SetNavigation(UINavigation navigation, Node downFromTopBar)
        {
            this.navigation = navigation;
            this.downFromTopBar = downFromTopBar;

            return UpdateNavigation();
        }

        private Node UpdateNavigation()
        {
            // There is nothing to link before SetNavigation has supplied a navigation, so callers
            // then get null.
            if (navigation == null)
            {
                return null;
            }

            // The subscription button gets a node only while it is visible, so navigation skips it
            // when hidden.
            Node subscriptionNode = subscriptionButton != null && !subscriptionButton.Hidden ? navigation.Add(subscriptionButton.ButtonComponent) : null;
            Node sensorsNode = sensorsView.Navigation(navigation);
            Node userNode = navigation.Add(userButton.ButtonComponent);

            // Right moves from sensors to subscription to user and back to sensors; left runs the
            // reverse; down from each goes to the node below the bar. Without a subscription node,
            // sensors and user link to each other in both directions.
            sensorsNode.Right(subscriptionNode ?? userNode).Left(userNode).Down(downFromTopBar);
            subscriptionNode?.Right(userNode).Left(sensorsNode).Down(downFromTopBar);
            userNode.Right(sensorsNode).Left(subscriptionNode ?? sensorsNode).Down(downFromTopBar);

            return sensorsNode;
        }

        private string SubscriptionButtonGaInteractionId()
        {
            // Strips the listed words from the screen name: a screen named WorkoutDesktopScreen
            // gives Workout_SubscriptionButton.
            return Regex.Replace(ParentScreen().name, "Desktop|Mobile|AppleTv|Screen|Base", "") + "_SubscriptionButton";
        }

        /// <summary>
        /// Sets the button for user to upgrade subscription if there is any such need.
        /// </summary>
        /// <param name="userSubscription">Current user's subscription</param>
        public void SetSubscriptionButton(global::Sydenor.Backend.User.Subscription.Model.UserSubscription userSubscription)
        {
            // A null subscription leaves the button as it was.
            if (userSubscription == null)
            {
                return;
            }
            
            // This button is visible only for expired, paused or free users.
            if (userSubscription.IsExpired || userSubscription.IsPaused || !userSubscription.HasAvailableSubscription)
            {
                subscriptionButton.Hidden = false;
                // Stored so ToggleSubscriptionButtonLoading can restore this text when loading
                // ends.
                subscriptionButtonLocalizedText = userSubscription.IsPaused
                    ? I18n.Get("ResumeSubscriptionButton")
                    : I18n.Dashboard.Get("subscriptionButtonUpgradeText");
                subscriptionButton.Text = subscriptionButtonLocalizedText;
                subscriptionButton.SetPreferredWidth();
            }
            else
            {
                subscriptionButton.Hidden = true;
            }

            // Visibility may have changed, so the navigation links are rebuilt.
            UpdateNavigation();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Sets the loading state of the subscription button.
        /// </summary>
        /// <param name="isLoading">A flag showing that subscription is not yet loaded.</param>
        public void ToggleSubscriptionButtonLoading(bool isLoading)
        {
            if (isLoading)
            {
                subscriptionButton.Text = Backend.Translation.I18n.General.Get("loading");
                // Disabling the Button component stops clicks while the loading text is shown.
                subscriptionButton.ButtonComponent.enabled = false;
            }
            else
            {
                subscriptionButton.Text = subscriptionButtonLocalizedText;
                subscriptionButton.ButtonComponent.enabled = true;
            }
            
            subscriptionButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }
    }
}
