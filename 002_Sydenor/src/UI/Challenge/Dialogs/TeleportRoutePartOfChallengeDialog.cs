/*
 * Shows a challenge's logo and title with two choices: start the route from its beginning, or
 * teleport to a friend on it. Set stores the friend id and route id and fills in the logo and
 * title. Each button callback closes the dialog and dispatches a StartTrainingCommand built from
 * those stored values, so Set must run before either button is pressed. SetPreferredSize fixes the
 * dialog at 840 wide and sizes the description, while LayoutChildren centers the logo-and-title
 * row and the button pair horizontally. A view event goes to the analytics manager when the dialog
 * starts.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.Backend.Training.Command;
using Sydenor.UI.Training.Command;
using PeldaRia.Analytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Challenge.Dialogs {
    public class TeleportRoutePartOfChallengeDialog: Design3Dialog, IAddressableAnalyticView {
        private const string AnalyticsViewName = "teleport-route-part-of-challenge";
        private const int ChallengeLogoSize = 104;
        private const int Spacing = 40;
        private const int TitleVerticalSpacing = 16;
        private const int TitleHorizontalSpacing = 24;

        private UICachedImageView challengeLogo;
        private UILabel challengeTitleLabel;
        private UILabel descriptionLabel;
        private SimpleButton rideFromStartButton;
        private SimpleButton teleportToFriendButton;
        private IUiAnalyticsManager uiAnalyticsManager;

        private string teleportToFriendFirebaseUid;
        private int routeId;
        
        
        protected override void Awake() {
            base.Awake();
            // Resolved in Awake so it exists before Start sends the view event.
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
        }

        protected override void Initialize() {
            base.Initialize();

            challengeLogo = UIRect.Create<UICachedImageView>(transform);
            challengeLogo.name = "challengeLogo";
            challengeLogo.Size = new Vector2(ChallengeLogoSize, ChallengeLogoSize);

            challengeTitleLabel = LabelFactory.Design3.Create(transform, "challengeTitleLabel", LabelStyles.Display48);

            descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel", LabelStyles.Text32ExtraBold);
            descriptionLabel.Alignment = TextAnchor.MiddleCenter;
            descriptionLabel.Text = I18n.Get("TeleportRoutePartOfChallengeDialogDescription");

            rideFromStartButton = ButtonFactory.Design3.Create(transform, "rideFromStartButton",
                ButtonStyles.Accent.Large, I18n.Training.Get("continueOrRestartDialogFromTheStart"), null, true, RideFromStart);

            teleportToFriendButton = ButtonFactory.Design3.Create(transform, "teleportToFriendButton",
                ButtonStyles.Tertiary.Large, I18n.Get("TeleportToFriendButton"), null, true, Teleport);
        }

        protected override void Start() {
            base.Start();
            uiAnalyticsManager.SendView(this);
        }

        public void Set(ChallengeItem challenge, string friendFirebaseUid, int routeId) {
            teleportToFriendFirebaseUid = friendFirebaseUid;
            this.routeId = routeId;
            challengeLogo.Url = challenge.LogoUrl;
            challengeTitleLabel.Text = challenge.Title;
            NeedsLayoutChildren = true;
        }

        public override void SetPreferredSize() {
            Width = 840;
            // Wraps the description to 760 pixels, leaving 40 on each side, before its height
            // feeds the total below.
            descriptionLabel.TrimSize(Width - 80);
            // The fixed terms match the layout: 56 above the logo, the 104-pixel logo, 56 between
            // logo and description, and 40 between description and buttons. That leaves 40 below
            // the buttons out of the 192 added on top of the logo height.
            Height = 104 + descriptionLabel.Height + rideFromStartButton.Height + 4 * 40 + 32;
            NeedsLayoutChildren = true;
        }

        private void RideFromStart() {
            this.HideDialog();
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(new TrainingPrepareSettingsData { RouteId = routeId }));
        }
        
        private void Teleport() {
            this.HideDialog();
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(
                TrainingPrepareSettingsData.CreateTeleportToRider(teleportToFriendFirebaseUid, routeId)));
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // The title is trimmed on each layout because its width decides where the centered
            // logo-and-title row starts.
            challengeTitleLabel.TrimSize();
            var leftSideLayoutWidth = challengeTitleLabel.Width + challengeLogo.Width + TitleHorizontalSpacing;

            challengeLogo.Top = 56;
            // Centers logo, gap and title as one group: a 300-pixel title gives 300 + 104 + 24 =
            // 428, so the logo starts at (840 - 428) / 2 = 206.
            challengeLogo.Left = (Width - leftSideLayoutWidth) / 2;

            challengeTitleLabel.CenterY = challengeLogo.CenterY;
            challengeTitleLabel.Left = challengeLogo.Right + TitleHorizontalSpacing;

            descriptionLabel.CenterX = Width / 2;
            descriptionLabel.Top = challengeLogo.Bottom + TitleVerticalSpacing + Spacing;

            rideFromStartButton.SetPreferredSize();
            teleportToFriendButton.SetPreferredSize();

            // Both buttons plus a 20-pixel gap, used to center the pair as one row.
            float buttonSize = rideFromStartButton.Width + teleportToFriendButton.Width + Spacing / 2;

            rideFromStartButton.Top = descriptionLabel.Bottom + Spacing;
            rideFromStartButton.Left = (Width - buttonSize) / 2;
            
            teleportToFriendButton.Top = rideFromStartButton.Top;
            teleportToFriendButton.Left = rideFromStartButton.Right + Spacing/2;
        }

        public override void UpdateNavigation(UINavigation navigation) {
            if (navigation == null) {
                return;
            }

            // Existing nodes are dropped so the two buttons form the whole topology: left and
            // right move between them, and focus starts on the ride-from-start button.
            navigation.Deselect();
            navigation.Clear();
            var rideFromStartButtonNode = navigation.Add(rideFromStartButton.ButtonComponent);
            var teleportToFriendButtonNode = navigation.Add(teleportToFriendButton.ButtonComponent);
            rideFromStartButtonNode.Right(teleportToFriendButtonNode);
            teleportToFriendButtonNode.Left(rideFromStartButtonNode);
            navigation.Default = rideFromStartButtonNode;
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Escape closes the dialog without dispatching any training command.
        /// </summary>
        public override void OnEscape() {
            this.HideDialog();
        }

        /// <summary>
        /// Names the view for the analytics event sent in Start.
        /// </summary>
        public IAddressableViewAnalyticsData AnalyticPath =>
            new ViewAddressableViewAnalyticsData(AnalyticsViewName);
    }
}
