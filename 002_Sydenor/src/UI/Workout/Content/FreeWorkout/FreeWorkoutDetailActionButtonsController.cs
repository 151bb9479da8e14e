/*
 * Holds the start power and route for a free workout and launches training with them. Set stores
 * the workout, loads the route's name in the background and seeds the start power at 60% of the
 * user's FTP. The four power buttons step that value by 5 or 25. Every power change goes through
 * SetPower, which clamps the value to 30–1500 and refreshes the view. Changing the route pushes a
 * route-selection screen, and the SelectedRouteForWorkoutMessage it produces is handled here.
 * StartWorkout dispatches a StartTrainingCommand marked as a free workout, carrying the current
 * route and power.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout.Model;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.Backend.Training.Command;
using Sydenor.UI.Training.Command;
using PeldaRia.UI.Controller;
using UnityEngine;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Workout.Content.FreeWorkout
{
    public class FreeWorkoutDetailActionButtonsController : ViewController, IHandle<SelectedRouteForWorkoutMessage>
    {
        public const int PowerChange = 5;

        public const int RapidPowerChange = 25;

        public const int MinPower = 30;

        public const int MaxPower = 1500;

        /// <summary>
        /// Only SetPower writes this field, so once Set has run the value always lies within
        /// MinPower..MaxPower. It is 0 before that.
        /// </summary>
        private int currentStartPower;

        private FreeWorkoutViewModel workout;

        private FreeWorkoutDetailActionButtonsView view;

        private IRouteManager routeManager;

        /// <summary>
        /// Assigned before the overview request is awaited, so StartWorkout uses the new route even
        /// while its name is still loading.
        /// </summary>
        private int currentRouteId;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<FreeWorkoutDetailActionButtonsView>();
            // Fails fast if the container has no route manager, because SetRoute needs it.
            routeManager = IoC.Get<IRouteManager>() ?? throw new Exception("routeManager not provided by IoC!");
        }

        public void Set(FreeWorkoutViewModel data)
        {
            workout = data;
            // Not awaited: the route name appears in the view when the overview arrives, while the
            // power is set straight away.
            SetRoute(data.RouteId).AsyncCall();
            // The cast truncates, so an FTP of 251 gives 150.6 and then 150. An FTP of 40 gives
            // 24, which SetPower raises to 30.
            SetPower((int)(workout.UserFtp * 0.6));
        }

        private async Task SetRoute(int routeId)
        {
            currentRouteId = routeId;
            var overview = await routeManager.GetRouteOverviewAsync(currentRouteId);
            view.SetRoute(currentRouteId, overview.Name).AsyncCall();
        }

        private void SetPower(int power)
        {
            // Clamping keeps the buttons from leaving the range. For example, 1490 + 25 = 1515 is
            // stored as 1500.
            currentStartPower = Mathf.Clamp(power, MinPower, MaxPower);
            view.SetPower(new Power(currentStartPower).GetFormattedValue());
        }

        public void StartWorkout()
        {
            // StartWorkout does nothing until Set has provided a workout.
            if (workout == null)
            {
                return;
            }

            var settings = new TrainingPrepareSettingsData
            {
                RouteId = currentRouteId,
                IsFreeWorkout = true,
                FreeWorkoutTargetPower = currentStartPower
            };

            UIController.Instance.AppCommandDispatcher
                .Dispatch(new StartTrainingCommand(settings));
        }

        public void ChangeRoute()
        {
            // Handle below accepts the reply without comparing any workout id.
            UIController.Instance.ScreensController
                .Push(new SelectRouteForWorkoutScreenAddress(int.MinValue));
        }

        public void IncreasePower()
        {
            SetPower(currentStartPower + PowerChange);
        }

        public void DecreasePower()
        {
            SetPower(currentStartPower - PowerChange);
        }

        public void IncreasePowerRapidly()
        {
            SetPower(currentStartPower + RapidPowerChange);
        }

        public void DecreasePowerRapidly()
        {
            SetPower(currentStartPower - RapidPowerChange);
        }

        public void Handle(SelectedRouteForWorkoutMessage message)
        {
            var selectedRouteId = message.RouteId;
            // Skips replies that arrive after the view is destroyed, and skips route ids that are
            // not positive.
            if (IsDestroyed || selectedRouteId <= 0)
            {
                return;
            }

            SetRoute(selectedRouteId).AsyncCall();
        }
    }
}
