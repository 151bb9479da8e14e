/*
 * Builds the row of action buttons on a challenge detail page: join, ride next, a more-info link
 * and leave. Initialize creates the buttons once and wires each one to a shared
 * ChallengeControlComponent. Populate hands the container's challenge to that component and turns
 * each button on or off from its joined, completed and ride-next state. GetNodes offers only the
 * visible buttons to controller navigation. Leaving asks for confirmation in a dialog before the
 * component unregisters the challenge.
 */
using Sydenor.Backend.Translation;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Challenge.Models;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Challenge.Content.ControlComponents;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Challenge.Content {
    public class ChallengeDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<ChallengeButtonsViewModel>> {
        #region Fields / UI

        private SimpleButton joinButton;
        private SimpleButton rideNextButton;
        private SimpleButton moreInfoButton;
        private SimpleButton leaveButton;

        #endregion

        #region Fields / Components

        /// <summary>
        /// Shared by every button action and by Populate; the buttons act on whichever challenge
        /// the last Populate passed to SetChallenge.
        /// </summary>
        private ChallengeControlComponent control;

        #endregion

        protected override float BottomMargin => 60;

        #region UI Lifecycle

        protected override void Initialize() {
            base.Initialize();
            // Must be created before the buttons, because binding the method group
            // control.RideNext on a null control would throw at once.
            control = AddComponent<ChallengeControlComponent>();

            var joinIcon = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-challenge");
            var rideNextIcon = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride");
            var moreInfoIcon = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-hyperlink");

            // The task returned by JoinChallenge ends only ten seconds after the join call, so
            // anything AddButton ties to a running asyncAction lasts at least that long.
            joinButton = AddButton("joinButton", ButtonStyles.Accent.Jumbo, I18n.Get("ChallengeDetailButtonsJoinChallengeButton"), icon: joinIcon, asyncAction: JoinChallenge);
            rideNextButton = AddButton("rideNextButton", ButtonStyles.Accent.Jumbo, I18n.Get("ChallengeDetailButtonsRideNextButton"), icon: rideNextIcon, action: control.RideNext);
            moreInfoButton = AddButton("moreInfoButton", ButtonStyles.Tertiary.XLargeHyperlink, I18n.Get("MoreInfoAtSydenorComLabel"), icon: moreInfoIcon,
                action: () => { control.MoreInfo().AsyncCall(); });
            leaveButton = AddButton("leaveButton", ButtonStyles.Tertiary.XLargeHyperlink, I18n.Get("ChallengeDetailButtonsLeaveChallengeButton"),
                action: ShowLeaveDialog);
        }

        protected override void Populate() {
            base.Populate();
            // With no data, the method returns before SetChallenge and the visibility updates, so
            // every button keeps its previous Active state.
            if (ContentContainer.Data == null) {
                return;
            }

            control.SetChallenge(ContentContainer.Data);

            // Join shows only before joining, and Leave only while joined and not completed, so a
            // completed challenge shows neither of them.
            joinButton.Active = !control.IsJoined;
            rideNextButton.Active = control.CanRideNext;
            moreInfoButton.Active = !Platform.IsTvOs;
            leaveButton.Active = control.IsJoined && !control.IsCompleted;

            // The set of visible buttons may have changed, so the row is laid out again.
            NeedsLayoutChildren = true;
        }

        private async Task JoinChallenge() {
            control.JoinChallenge();
            await Task.Delay(System.TimeSpan.FromSeconds(10));
        }

        protected override System.Collections.Generic.List<Node> GetNodes(UINavigation navigation) {
            var nodes = new System.Collections.Generic.List<Node> {
                navigation.Add(joinButton.ButtonComponent),
                navigation.Add(rideNextButton.ButtonComponent),
                navigation.Add(moreInfoButton.ButtonComponent),
                navigation.Add(leaveButton.ButtonComponent)
            };
            // All four buttons are passed to navigation.Add, but only nodes whose rect is active
            // are returned, so hidden buttons are left out of this list.
            return nodes.Where(item => item.Rect.Active).ToList();
        }

        private void ShowLeaveDialog() {
            var leaveChallengeDialog = Create<Design3Dialog>();

            leaveChallengeDialog.SetTitle(I18n.Get("ChallengeLeaveDialogTitle"));
            leaveChallengeDialog.SetMessage(I18n.Get("ChallengeLeaveDialogText"));
            leaveChallengeDialog.AddCancelButton(I18n.Get("ChallengeLeaveDialogCancel"));
            leaveChallengeDialog.AddButton(I18n.Get("ChallengeDetailButtonsLeaveChallengeButton"), DialogActionStyle.Destructive, () => {
                // The spinner goes on the leave button before the unregister call, and the dialog
                // closes afterwards.
                leaveButton.Spinner(true).Activate();
                control.UnregisterChallenge();
                leaveChallengeDialog.HideDialog();
            });
            leaveChallengeDialog.SetCancellable();
            leaveChallengeDialog.SetPreferredSize();
            leaveChallengeDialog.ShowDialog();
        }

        #endregion
    }
}
