/*
 * The free-workout ride screen, which adds a right-aligned column of power controls, wires it to
 * its controller, and builds gamepad or keyboard navigation through its buttons. The controller is
 * created as a component on the same GameObject and is reached by casting. The slider is created
 * in Start, before the base start, from the training's target power and the rider's FTP.
 */
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Training;
using Unity.VisualScripting;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.FreeWorkout
{
    public class FreeWorkoutTrainingScreen : BaseNewTrainingScreen<Backend.Training.FreeRide.FreeRideRider>, INavigableScreen
    {
        public FreeWorkoutControlsView ControlsView { get; private set; }
        private UINavigation navigation;

        private FreeWorkoutTrainingScreenController Controller =>
            controller as FreeWorkoutTrainingScreenController;

        protected override BaseTrainingScreenController CreateController() => gameObject.AddComponent<FreeWorkoutTrainingScreenController>();

        protected override void Initialize() {
            base.Initialize();
            
            navigation = gameObject.AddComponent<UINavigation>();
            
            ControlsView = Create<FreeWorkoutControlsView>(transform);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The controls may take only the space between the bottom of the menu button and the
            // top of the time values, less 16 units. The slider is shortened to fit.
            float maxControlsHeight = timeValuesView.Top - menuButton.Bottom - 16.0f;
            
            ControlsView.TrimSize(maxControlsHeight);
            
            ControlsView.Layout(
                selfX: 1.0f,
                selfY: 0.5f,
                parentX: 1.0f,
                parentY: 0.5f,
                left: 0.0f,
                right: 0.0f,
                top: 24.0f,
                bottom: 0.0f
            );
        }

        protected override void Start() {
            // The slider range is 30 to 1500 W. If no training or FTP is available, it starts at 0
            // with an FTP of 100, which makes the visible track end at 180.
            ControlsView.CreateSlider(30, 1500, (int?)Controller.Training?.TargetPower ?? 0, Controller.PowerChanged, (float)(Controller?.Training?.MainRider?.Ftp ?? 100));
            
            // The controller is wired up before base.Start runs.
            ControlsView.PauseTrainingButton.Action = Controller.PauseTraining;
            
            base.Start();
            
            UpdateNavigation();
        }
        
        public void UpdateNavigation() {
            var exitButtonNode = navigation.Add(menuButton.ButtonComponent);
            var increaseButtonNode = navigation.Add(ControlsView.IncreasePowerButton.ButtonComponent);
            var decreaseButtonNode = navigation.Add(ControlsView.DecreasePowerButton.ButtonComponent);
            // The pause button joins the navigation only while it is interactable.
            var pauseButtonNode = ControlsView.PauseTrainingButton.Interactable ? navigation.Add(ControlsView.PauseTrainingButton.ButtonComponent) : null;
            
            // The nodes form a vertical chain: menu, increase, decrease, then pause when it is
            // present. The menu button is the default focus.
            exitButtonNode.Down(increaseButtonNode);
            increaseButtonNode.Up(exitButtonNode).Down(decreaseButtonNode);
            decreaseButtonNode.Up(increaseButtonNode).Down(pauseButtonNode);
            pauseButtonNode?.Up(decreaseButtonNode);

            navigation.Default = exitButtonNode;
            
            navigation.UpdateTopology();
        }
    }
}
