/*
 * Drives the start area of a slope control workout detail page. Set stores the view model, passes
 * the route to the change-route widget and sets up the slope stepper. The start button reads the
 * route currently chosen in that widget and the stepper's value, then dispatches a
 * StartTrainingCommand with a Slope target.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout.ControlWorkout;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Common.Formatting;
using UnityEngine;
using UnityEngine.UIElements;
using Colors = Sydenor.UI.Common.Consts.Colors;
using Units = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class SlopeControlWorkoutButtons : DetailContainerScript
    {
        private readonly Button startButton;
        private readonly ChangeRouteWidget changeRouteWidget;
        private readonly StartingValueWidget startingValueWidget;

        /// <summary>
        /// Stays null until Set runs, and StartWorkout checks it to ignore presses made before
        /// loading.
        /// </summary>
        private SlopeControlWorkoutButtonsViewModel data;

        public SlopeControlWorkoutButtons(VisualElement root, DetailPageButtonsContainer<SlopeControlWorkoutButtonsViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public SlopeControlWorkoutButtons(VisualElement root) : base(root)
        {
            RegisterContainerLoaded<DetailPageButtonsContainer<SlopeControlWorkoutButtonsViewModel>>(Set);
            this.changeRouteWidget = new ChangeRouteWidget(root.AssertQ("ChangeRouteWidget"));
            this.startButton = root.AssertQ<Button>("Start");
            this.startingValueWidget = new StartingValueWidget(root.AssertQ("SlopeValueWidget"));
            this.startButton.Clicked(StartWorkout, "startworkoutbutton");
        }

        private void Set(DetailPageButtonsContainer<SlopeControlWorkoutButtonsViewModel> container)
        {
            data = container.Data;
            this.changeRouteWidget.Set("control-workout", data.RouteId, data.RouteName);
            // The stepper starts at 0.03, is bounded to the range from -0.01 to 0.2, and moves in
            // steps of 0.001 or long steps of 0.005. Values are fractions and are multiplied by
            // 100 for display, so 0.03 is formatted as slope 3.
            this.startingValueWidget.Init(0.03f, -0.01f, 0.2f, 0.001f, 0.005f,
                static f => new ApiBaseFormatters.Slope(f * 100).GetFormattedValue());
        }

        public void StartWorkout()
        {
            // No command is sent until data has loaded and a route is selected in the widget.
            if (data is null || this.changeRouteWidget?.RouteId is null)
            {
                return;
            }

            // The route comes from the widget rather than from data, so a route changed by the
            // user is respected. The target is the stepper's fractional value.
            var trainSettings = new TrainingPrepareSettingsData
            {
                RouteId = changeRouteWidget.RouteId,
                ControlWorkoutTargetValue = this.startingValueWidget.CurrentValue,
                ControlWorkoutType = ControlWorkoutType.Slope
            };
            
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(trainSettings));
        }
    }
}
