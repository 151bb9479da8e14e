/*
 * Shows the training plan detail page's action buttons and turns on only those that fit the plan's
 * current state. Initialize builds the four buttons once, along with the
 * TrainingPlanControlComponent that all of their actions share. Populate then hands the
 * container's model to that component and sets each button's Active flag from the model's State.
 * GetNodes offers only the active buttons to directional navigation. Leave and repeat ask for
 * confirmation in a dialog first, and both join and repeat end in the component's Join call.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.TrainingPlan.Content.Components;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.TrainingPlan.Content
{
    public class TrainingPlanDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<TrainingPlanButtonsViewModel>>
    {
        /// <summary>
        /// The button to join a training plan.
        /// </summary>
        private SimpleButton joinButton;

        /// <summary>
        /// The button to navigate to next training unit.
        /// </summary>
        private SimpleButton rideNextButton;

        /// <summary>
        /// The button to leave a training plan.
        /// </summary>
        private SimpleButton leaveButton;

        /// <summary>
        /// The button to repeat a training plan.
        /// </summary>
        private SimpleButton repeatButton;

        /// <summary>
        /// The component for controlling <see cref="TrainingPlanDetailActionButtonsView"/>.
        /// </summary>
        private TrainingPlanControlComponent controlComponent;

        protected override float BottomMargin => 80f;

        protected override void Initialize()
        {
            base.Initialize();

            // The component must exist before the buttons are built, because rideNextButton binds
            // controlComponent.GoToNextUnit to this instance at creation time.
            controlComponent = new TrainingPlanControlComponent();

            joinButton = AddButton("joinButton",
                ButtonStyles.Accent.Jumbo,
                I18n.Get("TrainingPlanDetailJoin"),
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-training-plan"),
                RegisterToTrainingPlan);

            rideNextButton = AddButton("rideNextButton",
                ButtonStyles.Accent.Jumbo,
                I18n.Get("TrainingPlanDetailNextUnit"),
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride"),
                controlComponent.GoToNextUnit);

            leaveButton = AddButton("leaveButton",
                ButtonStyles.Tertiary.XXLarge,
                I18n.Get("TrainingPlanDetailLeave"),
                action: ShowLeaveDialog);

            repeatButton = AddButton("repeatButton",
                ButtonStyles.Tertiary.XXLarge,
                I18n.Get("TrainingPlanRepeatDialogRepeat"),
                action: ShowRepeatDialog);

            leaveButton.Spinner();
        }

        protected override void Populate()
        {
            base.Populate();

            var model = ContentContainer.Data;
            // The model is passed on before the buttons are toggled, so any button that becomes
            // visible acts on the plan now displayed.
            controlComponent.SetTrainingPlan(model);

            // The state is mapped to buttons like this: JOIN shows only join, ACTIVE shows next
            // unit and leave, and COMPLETE shows only repeat. Any other state hides all four
            // buttons.
            joinButton.Active = model.State == ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanState.JOIN;
            rideNextButton.Active = model.State == ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanState.ACTIVE;
            leaveButton.Active = model.State == ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanState.ACTIVE;
            repeatButton.Active = model.State == ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanState.COMPLETE;

            // The set of visible buttons may have changed, so a relayout is requested.
            NeedsLayoutChildren = true;
        }

        protected override List<Node> GetNodes(UINavigation navigation)
        {
            // All four buttons are added to the navigation, but the returned list is filtered by
            // Rect.Active, so hidden buttons get no node in it.
            return new List<Node>
            {
                navigation.Add(joinButton.ButtonComponent),
                navigation.Add(rideNextButton.ButtonComponent),
                navigation.Add(leaveButton.ButtonComponent),
                navigation.Add(repeatButton.ButtonComponent)
            }.Where(item => item.Rect.Active).ToList();
        }

        private void RegisterToTrainingPlan()
        {
            // The spinner appears on the join button, and Join runs through AsyncCall without
            // being awaited, so the click handler returns at once.
            joinButton.Spinner().Activate();
            controlComponent.Join().AsyncCall();
        }

        private void ShowLeaveDialog()
        {
            // A new dialog is created on every click rather than reused.
            var leavePlanDialog = UIRect.Create<Design3Dialog>();

            leavePlanDialog.SetTitle(I18n.Get("TrainingPlanJoinDialogTitle"));
            leavePlanDialog.SetMessage(I18n.Get("TrainingPlanJoinDialogText"));
            leavePlanDialog.AddCancelButton(I18n.Get("TrainingPlanJoinDialogCancel"));
            // Confirming shows the leave button's spinner, starts Leave without awaiting it, and
            // closes the dialog immediately.
            leavePlanDialog.AddButton(I18n.Get("TrainingPlanJoinDialogLeave"), DialogActionStyle.Destructive, () =>
            {
                leaveButton.Spinner().Activate();
                controlComponent.Leave().AsyncCall();
                leavePlanDialog.HideDialog();
            });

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
            // Confirming a repeat calls the same Join as the join button, so a completed plan is
            // repeated by joining it again. The cancel text uses the join dialog's key.
            repeatPlanDialog.AddButton(I18n.Get("TrainingPlanRepeatDialogRepeat"), DialogActionStyle.Destructive, () =>
            {
                repeatButton.Spinner().Activate();
                controlComponent.Join().AsyncCall();
                repeatPlanDialog.HideDialog();
            });

            repeatPlanDialog.SetCancellable();
            repeatPlanDialog.SetPreferredSize();
            repeatPlanDialog.ShowDialog();
        }
    }
}
