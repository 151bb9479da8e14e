/*
 * Shows the action area of a single notification. It can show up to two action buttons, a label
 * with the reaction the user already gave, a spinner while an action runs, or a promo text with a
 * link button for user-stats notifications. Set chooses one of these modes from the notification,
 * hides the other parts and requests a layout. LayoutChildren then places whichever parts are
 * active and sets Height. A button press goes through OnActionPress, which shows the spinner,
 * awaits the controller and switches to the impression label on success. Controller must be
 * assigned before a button is pressed, because every button action calls into it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Notification.Model.Customizations;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Notification
{
    public class NotificationActionsView : UIRect, IAddressableAnalyticView
    {
        /// <summary>
        /// Horizontal gap between the two buttons. LayoutChildren also subtracts it before
        /// splitting the width between them.
        /// </summary>
        private const float ButtonSpacing = 16;
        private const float SpinnerSize = 72;
        /// <summary>
        /// Invoked by ShowLoading after the visible parts change, so the owner can rebuild focus
        /// navigation.
        /// </summary>
        public Action NeedsUpdateNavigation;
        /// <summary>
        /// Static, so all instances share these sprites. The first Initialize loads them and later
        /// instances reuse them.
        /// </summary>
        private static Sprite positiveIcon = null;
        private static Sprite negativeIcon = null;

        private SimpleButton primaryButton;
        private SimpleButton secondaryButton;
        private UIImageLabel impressionLabel;
        private LoadingView spinnerView;

        private SimpleButton extraButtonLink;
        private UILabel extraTextLabel;

        public NotificationImpression Impression { get; private set; }
        public NotificationController Controller { get; set; }
        public IAddressableViewAnalyticsData AnalyticPath { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            LayoutChildrenMode = LayoutChildrenModeType.Width;

            if (positiveIcon is null)
            {
                positiveIcon = Resources.Load<Sprite>("Images/Design3/Notification/icon-yes");
            }

            if (negativeIcon is null)
            {
                negativeIcon = Resources.Load<Sprite>("Images/Design3/Notification/icon-no");
            }

            // Both buttons start hidden until Set reveals them. Ellipsis overflow matters because
            // LayoutChildren may cap MaxWidth and cut long action text.
            primaryButton = ButtonFactory.Design3.Create(transform, "primaryButton", Common.Styles.ButtonStyles.Secondary.Large);
            primaryButton.Label.OverflowMode = TextOverflowModes.Ellipsis;
            primaryButton.Hidden = true;
            secondaryButton = ButtonFactory.Design3.Create(transform, "secondaryButton", Common.Styles.ButtonStyles.Tertiary.Large);
            secondaryButton.Label.OverflowMode = TextOverflowModes.Ellipsis;
            secondaryButton.Hidden = true;

            // The link button and text label are only used by the user-stats path. Every other
            // notification keeps them hidden.
            extraButtonLink = ButtonFactory.Design3.Create(transform, "extraButtonLink", Common.Styles.ButtonStyles.Notification.ActionsExtraLinkButton, icon: Resources.Load<Sprite>("Images/Design3/Notification/icon-new-window"));
            extraButtonLink.Hidden = true;

            extraTextLabel = LabelFactory.Design3.Create(transform, "extraTextLabel", Common.Styles.LabelStyles.Text24, Colors.Design3.Text.Default);
            extraTextLabel.Hidden = true;

            CreateImpressionLabel();
            CreateLoadingSpinner();
        }

        public void Set(Backend.Notification.Model.Notification notification)
        {
            var content = notification.Content.NotificationCenter;

            // User-stats notifications return early here. The extras are shown or hidden by their
            // own method instead of the reset below.
            if (notification.HasUserStatsPayload)
            {
                SetUserStatsNotificationActions(notification);
                return;
            }

            // Hides extras that an earlier Set call on this view may have shown.
            extraTextLabel.Hidden = true;
            extraButtonLink.Hidden = true;

            var notificationId = notification.Id;
            var actions = content.Actions;
            var impression = notification.UserImpression;

            // With no actions, the whole view is hidden.
            if (actions.IsNullOrEmpty())
            {
                Hidden = true;
                return;
            }

            // If the user already reacted, the label for the matching action replaces the buttons.
            // If no action carries that impression, SetImpression gets null and only logs a
            // warning. SetImpression requests its own layout, so the early return skips nothing
            // needed.
            if (impression != NotificationImpression.None)
            {
                SetImpression(actions.FirstOrDefault(a => a.Impression == impression));
                return;
            }
            else
            {
                impressionLabel.Hidden = true;

                var primaryAction = actions.FirstOrDefault();
                if (primaryAction != null)
                {
                    primaryButton.Active = true;
                    primaryButton.Hidden = false;
                    primaryButton.Text = primaryAction.Text;
                    primaryButton.SetPreferredSize();
                    // The closure captures this notification's id and action. AsyncCall starts the
                    // task without awaiting it.
                    primaryButton.Action = () => OnActionPress(notificationId, primaryAction).AsyncCall();
                }
                else
                {
                    primaryButton.Active = false;
                }

                // The second button appears only when there are exactly two actions. For example,
                // with three actions the secondary button is deactivated and only the first action
                // is offered.
                if (actions.Count == 2)
                {
                    var secondaryAction = actions.ElementAt(1);
                    secondaryButton.Active = true;
                    secondaryButton.Hidden = false;
                    secondaryButton.Text = secondaryAction.Text;
                    secondaryButton.SetPreferredSize();
                    secondaryButton.Action = () => OnActionPress(notificationId, secondaryAction).AsyncCall();
                }
                else
                {
                    secondaryButton.Active = false;
                }
            }

            NeedsLayoutChildren = true;
        }

        private void SetUserStatsNotificationActions(Backend.Notification.Model.Notification ntf)
        {
            // The payload must be a NotificationUserStatsTeaserPayload. Missing content or a
            // payload of another type throws ArgumentException.
            var payload = ntf.Content.NotificationCenter?.CustomPayload as NotificationUserStatsTeaserPayload;
            if (payload == null)
            {
                throw new ArgumentException("Invalid user stats teaser payload");
            }

            // Both the promo text and the URL are required. The button text is not checked.
            if (payload.CompanionAppPromoText == null || payload.CompanionAppPromoUrl == null)
            {
                extraButtonLink.Hidden = true;
                extraTextLabel.Hidden = true;
                return;
            }

            // The payload is wrapped as an action with impression None, so ProcessAction skips the
            // impression request and only follows the URL.
            var action = new NotificationAction(new NotificationActionContractData
            {
                Text = payload.CompanionAppButtonText,
                AppActionUrl = payload.CompanionAppPromoUrl,
                Impression = NotificationImpressionContractData.None,
            });

            extraTextLabel.Text = payload.CompanionAppPromoText;
            extraTextLabel.TrimSize();

            extraButtonLink.Text = action.Text;
            // The icon follows the branch ProcessAction will take: a chevron for a deep link and a
            // new-window icon for an external URL.
            extraButtonLink.Icon = action.IsDeeplink
                ? Resources.Load<Sprite>("Images/Design3/Notification/icon-chevron-right")
                : Resources.Load<Sprite>("Images/Design3/Notification/icon-new-window");
            // This calls ProcessAction directly, so no analytics interaction is sent and no
            // spinner or impression label is shown.
            extraButtonLink.Action = () => Controller.ProcessAction(ntf.Id, action).AsyncCall();

            extraButtonLink.SetPreferredSize();

            extraTextLabel.Hidden = false;
            extraButtonLink.Hidden = false;

            // Hides the button row and the impression label so only the promo text and link remain
            // visible.
            impressionLabel.Hidden = true;
            primaryButton.Hidden = true;
            secondaryButton.Hidden = true;

            NeedsLayoutChildren = true;
        }

        private void CreateImpressionLabel()
        {
            // Starts with the positive icon, so Initialize must load the sprites before calling
            // this. SetImpression swaps the sprite later.
            impressionLabel = LabelFactory.Design3.CreateImageLabel(transform, "impressionLabel", Common.Styles.LabelStyles.Text24, Colors.Design3.Text.Muted, iconSprite: positiveIcon, iconSize: new Vector2(32, 32));
            impressionLabel.Image.Color = Colors.Design3.Text.Muted;
            impressionLabel.Space = 8;
            impressionLabel.Hidden = true;
        }

        private void CreateLoadingSpinner()
        {
            spinnerView = Create<LoadingView>(transform, "spinnerView");
            spinnerView.Sprite = Resources.Load<Sprite>("Images/Design3/Notification/notification-spinner");
            spinnerView.Size = new Vector2(SpinnerSize, SpinnerSize);
            // Stays inactive until ShowLoading(true).
            spinnerView.Active = false;
        }

        /// <summary>
        /// Records the chosen impression and shows the action's OnPressText beside its icon. It
        /// deactivates both buttons, which takes them out of LayoutChildren and GetNodes.
        /// </summary>
        private void SetImpression(NotificationAction action)
        {
            if (action == null)
            {
                log.Warn("SetImpression called with null action.");
                return;
            }

            Impression = action.Impression;

            // Any impression other than Positive, including None, gets the negative icon.
            impressionLabel.Sprite = action.Impression == NotificationImpression.Positive ? positiveIcon : negativeIcon;
            impressionLabel.Text = action.OnPressText;

            impressionLabel.TrimSize();
            impressionLabel.Active = true;

            primaryButton.Active = secondaryButton.Active = false;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The controller sends an analytics interaction and then processes the action. The result
        /// decides whether the label replaces the buttons or the buttons return.
        /// </summary>
        private async Task OnActionPress(string notificationId, NotificationAction action)
        {
            ShowLoading(true);
            var success = await Controller.ProcessNotificationAction(this, notificationId, action);
            if (success)
            {
                SetImpression(action);
            }

            ShowLoading(false, success);
        }

        private void ShowLoading(bool show, bool onSuccess = true)
        {
            spinnerView.Active = show;

            if (show)
            {
                // While the spinner is shown, the label and both buttons are hidden.
                impressionLabel.Hidden = primaryButton.Hidden = secondaryButton.Hidden = true;
            }
            else if (onSuccess)
            {
                // SetImpression has already filled and activated the label, so only unhiding is
                // left.
                impressionLabel.Hidden = false;
            }
            else
            {
                // On failure the buttons come back so the user can retry. The impression label
                // stays hidden.
                secondaryButton.Hidden = primaryButton.Hidden = false;
            }

            NeedsLayoutChildren = true;
            NeedsUpdateNavigation?.Invoke();
            // The parent also needs a relayout because this view's Height may change.
            if (ParentRect != null)
            {
                ParentRect.NeedsLayoutChildren = true;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Layout priority: impression label, then spinner, then promo extras, then buttons.
            // The first two branches return before button layout.
            if (impressionLabel.Active)
            {
                impressionLabel.Position = new Vector2(0, 0);
                Height = impressionLabel.Height;
                return;
            }
            else if (spinnerView.Active)
            {
                impressionLabel.Position = new Vector2(0, 0);
                Height = spinnerView.Height;
                return;
            }
            else if (!extraButtonLink.Hidden && !extraTextLabel.Hidden)
            {
                extraTextLabel.Position = new Vector2(0, 0);
                extraButtonLink.Left = extraTextLabel.Right + 8;
                extraButtonLink.CenterY = extraTextLabel.CenterY;

                Height = extraTextLabel.Bottom;
            }

            if (primaryButton.Active)
            {
                primaryButton.Position = new Vector2(0, 0);

                if (secondaryButton.Active)
                {
                    // The buttons are split only if they don't fit together. Example: with Width
                    // 500, m = (500 - 16) * 0.5 = 242, so each button is capped at 242 and
                    // re-measured.
                    if (primaryButton.Width + secondaryButton.Width + ButtonSpacing > Width)
                    {
                        var m = (Width - ButtonSpacing) * 0.5f;
                        primaryButton.MaxWidth = m;
                        primaryButton.SetPreferredSize();
                        secondaryButton.MaxWidth = m;
                        secondaryButton.SetPreferredSize();
                    }

                    // The secondary button starts one spacing after the primary button's right
                    // edge, measured after any capping above.
                    var posX = primaryButton.Right + ButtonSpacing;
                    secondaryButton.Position = new Vector2(posX, 0);
                }
                else if (primaryButton.Width > Width)
                {
                    primaryButton.MaxWidth = Width;
                    primaryButton.SetPreferredSize();
                }

                Height = primaryButton.Height;
            }
        }

        /// <summary>
        /// Adds each active button to navigation in the order primary, secondary, extra. A node is
        /// null when its button is inactive.
        /// </summary>
        public (Node PrimaryNode, Node SecondaryNode, Node ExtraNode) GetNodes(UINavigation navigation)
        {
            Node primaryNode = null;
            if (primaryButton.Active)
            {
                primaryNode = navigation.Add(primaryButton.ButtonComponent);
            }

            Node secondaryNode = null;
            if (secondaryButton.Active)
            {
                secondaryNode = navigation.Add(secondaryButton.ButtonComponent);
            }

            Node extraNode = null;
            if (extraButtonLink.Active)
            {
                extraNode = navigation.Add(extraButtonLink.ButtonComponent);
            }

            return (primaryNode, secondaryNode, extraNode);
        }
    }
}
