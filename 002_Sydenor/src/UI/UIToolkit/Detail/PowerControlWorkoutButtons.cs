/*
 * Drives the start area of a power control workout detail page, which holds a route picker, a
 * starting power value and a start button. When the container data arrives, Set stores it, shows
 * its route and seeds the power widget from the user's FTP. StartWorkout then reads the chosen
 * route and power value and dispatches a start-training command of the power type. Clicks made
 * before the data has loaded, or while no route is chosen, do nothing.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout.ControlWorkout;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class PowerControlWorkoutButtons : DetailContainerScript
    {
        private readonly Button startButton;

        private readonly ChangeRouteWidget changeRouteWidget;
        private readonly StartingValueWidget startingValueWidget;
        private PowerControlWorkoutButtonsViewModel data;

        public PowerControlWorkoutButtons(VisualElement root, DetailPageButtonsContainer<PowerControlWorkoutButtonsViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public PowerControlWorkoutButtons(VisualElement root) : base(root)
        {
            RegisterContainerLoaded<DetailPageButtonsContainer<PowerControlWorkoutButtonsViewModel>>(Set);

            changeRouteWidget = new ChangeRouteWidget(root.AssertQ("ChangeRouteWidget"));
            startButton = root.AssertQ<Button>("Start");
            startingValueWidget = new StartingValueWidget(root.AssertQ("PowerValueWidget"));
            startButton.Clicked(StartWorkout, "startworkoutbutton");
        }

        private void Set(DetailPageButtonsContainer<PowerControlWorkoutButtonsViewModel> container)
        {
            data = container.Data;
            changeRouteWidget.Set("control-workout", data.RouteId, data.RouteName);
            // The starting power defaults to 60% of FTP, so an FTP of 250 gives 150; the MmdFtp
            // min and max bound the widget, and the formatter renders each value as power.
            startingValueWidget.Init(data.Ftp * 0.6f,
                UserConstants.MmdFtp.Min, UserConstants.MmdFtp.Max, 5f, 25f,
                f => new UI.Common.Formatting.ApiBaseFormatters.Power(f).GetFormattedValue());
        }

        public void StartWorkout()
        {
            // Stops a click that comes before Set has run or while no route is selected, because
            // both values feed the training settings built below.
            if (data == null || changeRouteWidget?.RouteId == null)
            {
                return;
            }

            var trainingSettings = new TrainingPrepareSettingsData
            {
                RouteId = changeRouteWidget.RouteId,
                ControlWorkoutTargetValue = startingValueWidget.CurrentValue,
                ControlWorkoutType = ControlWorkoutType.Power
            };
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(trainingSettings, null));
        }
    }
}
