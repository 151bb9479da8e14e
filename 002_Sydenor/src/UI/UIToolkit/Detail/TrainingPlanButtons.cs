/*
 * Shows the action buttons of a training plan detail page according to the plan's state and routes
 * their clicks to a TrainingPlanControlComponent. The constructor creates that component,
 * registers Set for the buttons container type and finds the four buttons by name. It then wires
 * their clicks once. Join and RideNext call the component directly, while Leave and Repeat first
 * open a confirmation dialog. Set passes each loaded view model to the component and then shows
 * only the buttons that match the state.
 */
using TrainingPlanState = ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanState;
using Sydenor.UI.Common.ScreenSystem;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Translation;
using static Sydenor.UI.Common.ScreenSystem.Screens;
using Sydenor.UI.TrainingPlan.Content.Components;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.Backend.TrainingPlan.Model;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class TrainingPlanButtons : DetailContainerScript
    {
        readonly Button joinButton;
        readonly Button rideNextButton;
        readonly Button leaveButton;
        readonly Button repeatButton;

        readonly TrainingPlanControlComponent controlComponent;

        public TrainingPlanButtons(VisualElement root, DetailPageButtonsContainer<TrainingPlanButtonsViewModel> container)
            : this(root)
        {
            InitContainer(container);
        }

        public TrainingPlanButtons(VisualElement root)
            : base(root)
        {
            controlComponent = new TrainingPlanControlComponent();

            RegisterContainerLoaded<DetailPageButtonsContainer<TrainingPlanButtonsViewModel>>(Set);
            
            joinButton = root.AssertQ<Button>("Join");
            rideNextButton = root.AssertQ<Button>("RideNext");
            leaveButton = root.AssertQ<Button>("Leave");
            repeatButton = root.AssertQ<Button>("Repeat");

            // Join is registered with AsyncClicked and the other three with Clicked. These
            // handlers are attached only here and stay in place across every later Set.
            joinButton.AsyncClicked(controlComponent.Join);
            rideNextButton.Clicked(controlComponent.GoToNextUnit);
            leaveButton.Clicked(ShowLeaveDialog);
            repeatButton.Clicked(ShowRepeatDialog);
        }

        public void Set(DetailPageButtonsContainer<TrainingPlanButtonsViewModel> container)
        {
            TrainingPlanButtonsViewModel data = container.Data;
            controlComponent.SetTrainingPlan(data);
            
            // Each state has its own buttons. NotRegistered shows Join, Active shows RideNext and
            // Leave, and Completed shows Repeat. Any other state hides all four.
            joinButton.SetDisplay(data.State == TrainingPlanState.NotRegistered);
            rideNextButton.SetDisplay(data.State == TrainingPlanState.Active);
            leaveButton.SetDisplay(data.State == TrainingPlanState.Active);
            repeatButton.SetDisplay(data.State == TrainingPlanState.Completed);
        }

        void ShowLeaveDialog()
        {
            // The cancel button is given no callback, so only the danger button calls the
            // component's Leave.
            Screens.ShowUitkDialog(new SimpleUitkDialog(
                title: I18n.Get("TrainingPlanJoinDialogTitle"),
                text: I18n.Get("TrainingPlanJoinDialogText"),
                buttons: new SimpleUitkDialog.ButtonDefinition[]
                {
                    new (SimpleUitkDialog.ButtonStyle.Alternative, I18n.Get("CancelButton")),
                    new (SimpleUitkDialog.ButtonStyle.Danger, I18n.Get("TrainingPlanJoinDialogLeave"),
                        controlComponent.Leave),
                }), true);
        }

        void ShowRepeatDialog()
        {
            // Confirming a repeat runs the same Join action of the component that the Join button
            // uses.
            Screens.ShowUitkDialog(new SimpleUitkDialog(
                title: I18n.Get("TrainingPlanRepeatDialogTitle"),
                text: I18n.Get("TrainingPlanRepeatDialogText"),
                buttons: new SimpleUitkDialog.ButtonDefinition[]
                {
                    new (SimpleUitkDialog.ButtonStyle.Alternative, I18n.Get("TrainingPlanJoinDialogCancel")),
                    new (SimpleUitkDialog.ButtonStyle.Danger, I18n.Get("TrainingPlanRepeatDialogRepeat"),
                        controlComponent.Join),
                }), true);
        }
    }
}
