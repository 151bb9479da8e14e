/*
 * Drives the action buttons on a workout detail view: starting the workout, opening its settings,
 * changing its route, toggling favorites and showing FTP values. Set supplies the workout; it
 * reloads the target FTP only when the workout changes and loads the route name asynchronously.
 * Starting may first show a training-plan warning dialog. It then checks for an unsigned
 * challenge, which may show ChallengeJoinQuestionDialog, and finally dispatches
 * StartTrainingCommand. Managers come from IoC in Awake, and only a missing challenge manager
 * throws there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;
using static Sydenor.Backend.Utils.Units;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Challenge.Dialogs;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Search.RouteSearch;
using Sydenor.UI.Workout.Content.Components;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Threading;
using Unity.Services.RemoteConfig;

namespace Sydenor.UI.Workout.Content
{
    public class WorkoutDetailActionButtonsController : ViewController
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private WorkoutDetailActionButtonsView view = default!;
        private WorkoutFavoritesControlComponent favoritesComponent = default!;

        /// <summary>
        /// Null until Set runs. StartWorkout and ShowWorkoutOptionsPanel return early while it is
        /// null.
        /// </summary>
        private WorkoutButtonsViewModel workout;
        
        private IChallengeManager challengeManager;
        private IRouteManager routeManager;
        private IWorkoutManager workoutManager;
        /// <summary>
        /// When true, StartButtonClicked shows the not-joined dialog before the challenge check.
        /// </summary>
        private bool fromInactiveTrainingPlan;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<WorkoutDetailActionButtonsView>();
            favoritesComponent = AddComponent<WorkoutFavoritesControlComponent>();
            
            challengeManager = IoC.Get<IChallengeManager>() ?? throw new Exception("IChallengeManager not provided by IoC!");
            routeManager = IoC.Get<IRouteManager>();
            workoutManager = IoC.Get<IWorkoutManager>();
        }

        public void Set(WorkoutButtonsViewModel data, bool isFromInactiveTrainingPlan)
        {
            // Compared before workout is replaced, so the target FTP reloads on the first Set or
            // on a new workout id. Repeating Set for the same workout leaves the view's target FTP
            // unchanged.
            if (workout == null || workout.Id != data.Id)
            {
                SetInitialTargetFtp();
            }
            
            favoritesComponent.SetWorkout(data);
            
            workout = data;
            fromInactiveTrainingPlan = isFromInactiveTrainingPlan;
            
            // Not awaited; the view's route updates once the route overview loads.
            SetRoute(data.RouteId, data.RouteCanBeChanged).AsyncCall();
            view.SetFtp(WattsFormatter.Format(data.UserFtp, UnitFormat.Style1));
        }

        public async Task FavoritesButtonClicked()
        {
            await favoritesComponent.Clicked();
        }

        public bool UpdateFavoritesButton(Action<bool> updateFunc, bool force = false)
        {
            // Calls updateFunc when the favorite state changed or force is set, and reports
            // whether it was called.
            if (favoritesComponent.UpdateButtonStateIfChanged(out bool isFavorite) || force)
            {
                updateFunc(isFavorite);
                return true;
            } 
                
            return false;
        }

        private void StartWorkout()
        {
            if(workout == null)
            {
                return;
            }

            var settingsData = TrainingPrepareSettingsData.CreateWorkout(workout.Id, workout.RouteId, false);
            UIController.Instance.AppCommandDispatcher.Dispatch(new Sydenor.Backend.Training.Command.StartTrainingCommand(settingsData, null));
        }

        public void UpdateTargetFtp(int value)
        {
            // Only stores the value in the workout manager; the view's target FTP is not refreshed
            // here.
            workoutManager.SetFtpTestsTargetFtp(value);
        }
        
        public void ShowWorkoutOptionsPanel()
        {
            if (workout == null)
            {
                return;
            }

            Screens.Push(new WorkoutSettingsScreenAddress(
                workout.Id, 
                workout.RouteId, 
                workout.RouteCanBeChanged)
            );
        }

        /// <summary>
        /// Cancel just closes the dialog. The start action hides the dialog and then runs the
        /// callback.
        /// </summary>
        private static void ShowTrainingPlanNotJoinedDialog(Action callback)
        {
            var dialog = UIRect.Create<Design3Dialog>();
            dialog.SetTitle(I18n.Get("StartWorkoutButton"));
            dialog.SetMessage(I18n.Get("TrainingPlanNotJoinedDialogMessage"));
            dialog.AddCancelButton(I18n.Get("TrainingPlanNotJoinedDialogCancelButton"));
            dialog.AddButton(new DialogAction(
                I18n.Get("StartWorkoutButton"),
                DialogActionStyle.Default,
                () =>
                {
                    dialog.HideDialog();
                    callback?.Invoke();
                },
                "startWorkout"));
            dialog.SetCancellable();
            dialog.ShowDialog();
        }

        public void StartButtonClicked()
        {
            if (fromInactiveTrainingPlan)
            {
                // Both paths end in CheckAndJoinChallenge with StartWorkout as the continuation.
                // The inactive-plan path adds the confirmation step first.
                ShowTrainingPlanNotJoinedDialog(() => CheckAndJoinChallenge(StartWorkout));
                return;
            }

            CheckAndJoinChallenge(StartWorkout);
        }

        /// <summary>
        /// If a lookup fails, the error is logged and the workout starts without the prompt. Only the first
        /// linked challenge is offered. Already-signed challenges start the workout directly.
        /// </summary>
        private async void CheckAndJoinChallenge(Action callback)
        {
            try
            {
                var challenges = await challengeManager.GetWorkoutChallengesAsync(workout.Id);
                var challenge = challenges.FirstOrDefault();
                // The workout details and the user's FTP and weight are needed only to build the
                // dialog's workout tile.
                var workoutDetail = await workoutManager.GetWorkoutAsync(workout.Id);
                IUserProfile user = await IoC.Get<IUserProfileManager>().GetUserAsync();

                // The join action registers without awaiting. The callback goes to the dialog as
                // its skip action, so it runs on join, skip or timeout. The return stops it
                // running a second time below.
                if (challenge != null && !challenge.IsSigned)
                {
                    var dialog = UIRect.Create<ChallengeJoinQuestionDialog>();
                    dialog.SetWorkout(challenge, new WorkoutDetailViewModel(workoutDetail, user.Ftp, user.Weight), () =>
                    {
                        challengeManager.RegisterToChallengeAsync(challenge.Id).AsyncCall();
                    }, callback);
                    dialog.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Challenge lookup for workout {WorkoutId} failed: {Message}", workout.Id, ex.Message);
            }

            // Reached when there is no challenge, the challenge is already signed, or a lookup
            // threw.
            callback();
        }

        private async Task SetRoute(int routeId, bool routeCanBeChanged)
        {
            // The route name is shown only after the overview loads. The route id and
            // changeability come from the arguments.
            var route = await routeManager.GetRouteOverviewAsync(routeId);
            view.SetRoute(routeId, route.Name, routeCanBeChanged);
        }

        private void SetInitialTargetFtp()
        {
            int targetFtp = workoutManager.GetTargetFtp();
            view.SetTargetFtp(targetFtp);
        }

        public void ChangeRoute()
        {
            var screen = UitkScreensManager.Instance.InstantiateScreen<RouteSearchScreen>();
            // Uses the workout stored by Set, so the route search is opened for selecting a route
            // for that workout's id.
            screen.SetForWorkoutSelection(workout.Id.ToString());
            Screens.Push(screen);
        }
    }
}
