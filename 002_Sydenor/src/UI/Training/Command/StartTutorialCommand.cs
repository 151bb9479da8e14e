/*
 * Starts a training run flagged as a tutorial, on the tutorial route by default. When training
 * ends, it returns to the dashboard home tab and then runs the caller's optional callback.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Training.Command
{
    public class StartTutorialCommand : StartTrainingCommand
    {
        public StartTutorialCommand(Action onEndTrainingAction = null, int routeId = DefaultRoute.TutorialRouteId)
            : base(new TrainingPrepareSettingsData { RouteId = routeId, Tutorial = true }, onEndTrainingAction)
        {
        }

        protected override void OnEndOfTraining(Action onEndTrainingAction)
        {
            // The dashboard is requested before the callback runs, so the callback can act on the
            // home tab.
            Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.HomeTab));
            onEndTrainingAction?.Invoke();
        }
    }
}
