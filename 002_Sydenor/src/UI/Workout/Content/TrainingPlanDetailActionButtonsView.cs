/*
 * Builds the action-button row of a training-plan detail page. Initialize creates four buttons
 * once: join, ride next unit, leave and repeat. Populate then shows only the buttons that fit the
 * plan's state: join when not registered, ride-next and leave when in progress, and repeat when
 * completed. GetNodes adds every button to navigation but keeps only the active ones, so focus
 * skips hidden buttons. Leave and repeat ask for confirmation in a dialog first. Join, leave and
 * repeat each switch their button to a spinner and then start Join or Leave on the control
 * component without awaiting it.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Content.Components;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Workout.Content
{
    public class TrainingPlanDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<TrainingPlanDetailViewModel>>
    {
        private SimpleButton joinButton;

        private SimpleButton rideNextButton;

        private SimpleButton leaveButton;

        private SimpleButton repeatButton;

        /// <summary>
        /// Shared by Populate, which gives it the plan, and by the button actions, which call Join,
        /// Leave and GoToNextUnit on it.
        /// </summary>
        private TrainingPlanControlComponent controlComponent;

        protected override float BottomMargin => 80f;

        protected override void Initialize()
        {
            base.Initialize();

            // Must be created before the buttons, because rideNextButton binds
            // controlComponent.GoToNextUnit as a delegate. Creating that delegate on a null
            // instance throws.
            controlComponent = AddComponent<TrainingPlanControlComponent>();

            joinButton = AddButton(
                "joinButton",
                ButtonStyles.Accent.Jumbo,
                I18n.Get("TrainingPlanDetailJoin"),
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-training-plan"),
                RegisterToTrainingPlan
            );

            rideNextButton = AddButton(
                "rideNextButton",
                ButtonStyles.Accent.Jumbo,
                I18n.Get("TrainingPlanDetailNextUnit"),
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride"),
                controlComponent.GoToNextUnit
            );

            leaveButton = AddButton(
                "leaveButton",
                ButtonStyles.Tertiary.XXLarge,
                I18n.Get("TrainingPlanDetailLeave"),
                ShowLeaveDialog
            );

            repeatButton = AddButton(
                "repeatButton",
                ButtonStyles.Tertiary.XXLarge,
                I18n.Get("TrainingPlanRepeatDialogRepeat"),
                ShowRepeatDialog
            );

            leaveButton.Spinner();
        }

        protected override void Populate()
        {
            base.Populate();
            var trainingPlan = ContentContainer.Data;

            // The plan is handed over before any button becomes visible, so a click always acts on
            // the current data.
            controlComponent.SetTrainingPlan(trainingPlan);

            // Each of the three handled states activates its own buttons. Any other state leaves
            // all four buttons hidden.
            joinButton.Active = trainingPlan.State == TrainingPlanState.NotRegistered;
            rideNextButton.Active = trainingPlan.State == TrainingPlanState.InProgress;
            leaveButton.Active = trainingPlan.State == TrainingPlanState.InProgress;
            repeatButton.Active = trainingPlan.State == TrainingPlanState.Completed;

            // Hidden and shown buttons change the row's size, so the children are laid out again.
            NeedsLayoutChildren = true;
        }

        protected override List<Node> GetNodes(UINavigation navigation)
        {
            // All four buttons are registered, and the Where filter then drops inactive ones. For
            // a completed plan, only repeatButton remains as a node.
            return new List<Node>
                {
                    navigation.Add(joinButton.ButtonComponent),
                    navigation.Add(rideNextButton.ButtonComponent),
                    navigation.Add(leaveButton.ButtonComponent),
                    navigation.Add(repeatButton.ButtonComponent)
                }
                .Where(item => item.Rect.Active)
                .ToList();
        }

        private void RegisterToTrainingPlan()
        {
            // The spinner gives immediate feedback, because Join runs in the background and is not
            // awaited.
            joinButton
                .Spinner()
                .Activate();

            controlComponent
                .Join()
                .AsyncCall();
        }

        private void ShowLeaveDialog()
        {
            var leavePlanDialog = UIRect.Create<Design3Dialog>();
            leavePlanDialog.SetTitle(I18n.Get("TrainingPlanJoinDialogTitle"));
            leavePlanDialog.SetMessage(I18n.Get("TrainingPlanJoinDialogText"));

            leavePlanDialog.AddCancelButton(I18n.Get("TrainingPlanJoinDialogCancel"));
            // The destructive action starts Leave and closes the dialog at once, without waiting
            // for the result.
            leavePlanDialog.AddButton(I18n.Get("TrainingPlanJoinDialogLeave"), DialogActionStyle.Destructive, () =>
            {
                leaveButton
                    .Spinner()
                    .Activate();

                controlComponent
                    .Leave()
                    .AsyncCall();
                
                leavePlanDialog.HideDialog();
            });

            // Lets the user dismiss the dialog without choosing either button.
            leavePlanDialog.SetCancellable();
            leavePlanDialog.SetPreferredSize();
            leavePlanDialog.ShowDialog();
        }

        private void ShowRepeatDialog()
        {
            var repeatPlanDialog = UIRect.Create<Design3Dialog>();
            repeatPlanDialog.SetTitle(I18n.Get("TrainingPlanRepeatDialogTitle"));
            repeatPlanDialog.SetMessage(I18n.Get("TrainingPlanRepeatDialogText"));

            repeatPlanDialog.AddCancelButton(I18n.Get("TrainingPlanJoinDialogCancel"));
            // Repeating a completed plan uses the same Join call as first registration. Only the
            // spinner is on a different button.
            repeatPlanDialog.AddButton(I18n.Get("TrainingPlanRepeatDialogRepeat"), DialogActionStyle.Destructive, () =>
            {
                repeatButton
                    .Spinner()
                    .Activate();

                controlComponent
                    .Join()
                    .AsyncCall();

                repeatPlanDialog.HideDialog();
            });

            repeatPlanDialog.SetCancellable();
            repeatPlanDialog.SetPreferredSize();
            repeatPlanDialog.ShowDialog();
        }
    }
}
