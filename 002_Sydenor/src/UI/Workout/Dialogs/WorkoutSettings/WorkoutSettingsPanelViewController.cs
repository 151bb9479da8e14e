/*
 * Backs a workout settings panel that covers the chosen route and its video download, the user's
 * FTP, and starting training. Awake resolves the managers and adds the download component. Start
 * reads the user's FTP, remembers it for reset, and loads the estimated FTP in the background.
 * SetWorkout must supply the workout id and whether its route may change. After that, a route
 * arrives from SetWorkout, a route-selection message or ResetView's default. StartWorkout
 * dispatches a StartTrainingCommand with the workout id and the last route id set.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Messages;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.ControlComponents;
using Sydenor.UI.Common.Dialog;
using Sydenor.Backend.Training.Command;
using Sydenor.UI.Training.Command;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Workout.Dialogs.WorkoutSettings
{
    public class WorkoutSettingsPanelViewController : ViewController, IHandle<SelectedRouteForWorkoutMessage>
    {
        private VideoDownloadControlComponent downloadComponent;

        private WorkoutSettingsPanelView view;

        private IRouteManager routeManager;

        private IUserProfileManager userProfileManager;

        private IWorkoutManager workoutManager;

        private int workoutId;

        public int CurrentFtp { get; private set; }

        /// <summary>
        /// FTP as read in Start. ResetView restores and saves this value.
        /// </summary>
        private int initialFtp;

        /// <summary>
        /// Stays 0 until the request started in Start completes.
        /// </summary>
        public int EstimatedFtp { get; private set; }

        /// <summary>
        /// Set before the route detail loads, so StartWorkout uses the newest requested route even
        /// while loading.
        /// </summary>
        private int currentlySetRouteId = 0;

        private bool routeCanBeChanged;

        protected override void Awake()
        {
            base.Awake();
            downloadComponent = AddComponent<VideoDownloadControlComponent>();
            view = GetComponent<WorkoutSettingsPanelView>();

            routeManager = IoC.Get<IRouteManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            workoutManager = IoC.Get<IWorkoutManager>();
        }

        protected override void Start()
        {
            base.Start();
            // Not awaited, so EstimatedFtp can still be 0 when view.UpdateFtp runs just below.
            SetEstimatedFtp().AsyncCall();
            CurrentFtp = userProfileManager.GetUser().Ftp;
            initialFtp = CurrentFtp;
            view.UpdateFtp();
        }

        public void SetWorkout(int newWorkoutId, int newRouteId, bool routeCanBeChanged)
        {
            workoutId = newWorkoutId;
            this.routeCanBeChanged = routeCanBeChanged;

            SetRoute(newRouteId).AsyncCall();
        }

        private async Task SetEstimatedFtp()
        {
            var newEstimatedFtp = await userProfileManager.GetEstimatedUserFtpAsync();
            EstimatedFtp = newEstimatedFtp;
        }

        public void OnFtpChange(int newValue)
        {
            CurrentFtp = newValue;
            // Each change updates the FTP-test target and is passed to the profile save.
            // ResetView's call with initialFtp goes through the same path.
            workoutManager.SetFtpTestsTargetFtp(newValue);
            userProfileManager.SaveIf(u =>
            {
                u.WithFtp(newValue);
                return u.Done();
            });
        }

        public void DownloadRoute()
        {
            downloadComponent.DownloadClicked();
        }

        public bool UpdateDownloadButton(Action<RouteVideoDownloadStatus, RouteVideoDownloadProgress> updateFunc, bool force = false)
        {
            // The callback runs only when the download state changed or force is set. The return
            // value tells the caller whether it ran.
            if (downloadComponent.UpdateButtonStateIfChanged(out var status, out var progress) || force)
            {
                updateFunc(status, progress);
                return true;
            }

            return false;
        }

        public void StartWorkout()
        {
            var settings = new TrainingPrepareSettingsData
            {
                WorkoutId = workoutId,
                RouteId = currentlySetRouteId
            };

            UIController.Instance.AppCommandDispatcher
                .Dispatch(new StartTrainingCommand(settings));
        }

        private async Task SetRoute(int routeId)
        {
            // The loading state and the download component switch to the new route before the
            // detail request is awaited.
            view.ShowRouteLoading(true);
            downloadComponent.SetRoute(routeId);
            currentlySetRouteId = routeId;
            var routeDetail = await routeManager.GetRouteDetailAsync(routeId);
            // The panel may be destroyed while the detail loads, so the view is left untouched in
            // that case.
            if (IsDestroyed)
            {
                return;
            }
            view.SetRoute(routeDetail, routeCanBeChanged);
        }

        private async Task SetDefaultRoute()
        {
            view.ShowRouteLoading(true);
            var workout = await workoutManager.GetWorkoutAsync(workoutId);
            // Falls back to the workout's recommended route, loaded through the same SetRoute
            // path.
            await SetRoute(workout.RecommendedRouteDetail.Id);

            // Announced only after the default route has been set.
            messenger?.PublishOnCurrentThread(new WorkoutDetailRefreshedMessage(workoutId));
        }

        public void ResetView()
        {
            // A fixed route is kept on reset, and only the FTP is restored.
            if (routeCanBeChanged)
            {
                SetDefaultRoute().AsyncCall();
            }

            OnFtpChange(initialFtp);
            view.UpdateFtp();
        }

        public void ChangeRoute()
        {
            // Passes this workout's id so that Handle can ignore selections made for other
            // workouts.
            UIController.Instance.ScreensController.Push(new SelectRouteForWorkoutScreenAddress(workoutId));
        }

        public void Handle(SelectedRouteForWorkoutMessage message)
        {
            // Selections for a different workout, or ones arriving after destruction, are dropped.
            if (IsDestroyed || workoutId != message.WorkoutId)
            {
                return;
            }

            // A selection for a workout whose route is fixed is logged and ignored rather than
            // applied.
            if (!routeCanBeChanged)
            {
                log.Warn("Received route selection message for workout that cannot change route {id}", workoutId);
                return;
            }

            SetRoute(message.RouteId).AsyncCall();
        }
    }
}
