/*
 * Binds the workout detail buttons to a view model and routes their actions through
 * WorkoutControlComponent. Set reads the inactive-training-plan flag from the screen address and
 * passes the model and flag to the controller. It then redraws the favourite, route and FTP
 * widgets from the controller's state. The controller holds the current workout and flags. Its
 * start path may ask for confirmation, then offers the workout's first challenge, and finally
 * dispatches StartTrainingCommand. Set must run before start, favourite or settings actions have a
 * workout to act on.
 */
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;
using System.Linq;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class WorkoutButtons : DetailContainerScript
    {
        private readonly Button startButton;
        private readonly ChangeRouteWidget changeRouteWidget;
        private readonly Button favoriteButton;
        private readonly VisualElement ftpWidget;
        private readonly Label ftpWidgetLabel;
        private readonly Button ftpWidgetButton;
        private readonly StartingValueWidget targetFtpWidget;

        private WorkoutButtonsViewModel data;
        private readonly WorkoutControlComponent controller;

        public WorkoutButtons(VisualElement root, DetailPageButtonsContainer<WorkoutButtonsViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public WorkoutButtons(VisualElement root) : base(root)
        {
            controller = new WorkoutControlComponent();
            RegisterContainerLoaded<DetailPageButtonsContainer<WorkoutButtonsViewModel>>(Set);

            startButton = root.AssertQ<Button>("Start");
            changeRouteWidget = new ChangeRouteWidget(root.AssertQ<VisualElement>("ChangeRouteWidget"));
            favoriteButton = root.AssertQ<Button>("Favorite");
            ftpWidget = root.AssertQ<VisualElement>("FtpWidget");
            ftpWidgetLabel = ftpWidget.AssertQ<Label>("ValueLabel");
            ftpWidgetButton = ftpWidget.AssertQ<Button>();
            targetFtpWidget = new StartingValueWidget(root.AssertQ<VisualElement>("TargetFtpWidget"));
            
            startButton.AsyncClicked(controller.StartButtonClicked, "startworkoutbutton");
            // The interpolated id is evaluated once, here, while IsFavourite still holds its
            // default false. The button therefore registers as "favoritebutton_on".
            favoriteButton.AsyncClicked(controller.ToggleFavoritesButton, $"favoritebutton_{(controller.IsFavourite ? "off" : "on")}");
            ftpWidgetButton.Clicked(controller.ShowWorkoutOptionsPanel);
            targetFtpWidget.ValueChanged = controller.UpdateTargetFtp;
        }

        public void Set(DetailPageButtonsContainer<WorkoutButtonsViewModel> container)
        {
            data = container.Data;
            // A missing parameter leaves the string null. TryParse then fails and the flag is
            // false. "True" or "true" give true; any other text gives false.
            Address.TryGetParameter("workout-from-inactive-training-plan", out string fromInactiveTrainingPlanString);
            bool fromInactiveTrainingPlan = bool.TryParse(fromInactiveTrainingPlanString, out bool x) && x;
            controller.Set(data, fromInactiveTrainingPlan);

            // The route widget is hidden first, so a reused view only shows it again when
            // SetRouteName finds that the route can change.
            changeRouteWidget.SetDisplay(false);
            SetRouteName(data);

            // Both classes are toggled on every Set, so exactly one favourite style applies even
            // when the view is rebound.
            favoriteButton.EnableInClassList("favorite-button--on", controller.IsFavourite);
            favoriteButton.EnableInClassList("favorite-button--off", !controller.IsFavourite);
            favoriteButton.SetTooltip("simple/" + (controller.IsFavourite ? "RemoveFromFavouritesButton" : "AddToFavouritesButton" ));
            
            // Only one FTP widget appears, chosen by control type: the value label for UserFtp,
            // the adjustable target for TestFtp. Any other type shows neither.
            ftpWidget.SetDisplay(data?.FtpControl == WorkoutDetailViewModel.FtpControlType.UserFtp);
            ftpWidgetLabel.text = Backend.Utils.Units.FormatPower(data?.UserFtp ?? 0, UnitFormat.Style1);
            targetFtpWidget.SetDisplay(data?.FtpControl == WorkoutDetailViewModel.FtpControlType.TestFtp);
            // The start value comes from the workout manager's current target, and the range is
            // bounded by the MmdFtp limits. Values are formatted the same way as the user FTP
            // label.
            targetFtpWidget.Init(controller.InitialTargetFtp, Sydenor.Backend.User.UserConstants.MmdFtp.Min, Sydenor.Backend.User.UserConstants.MmdFtp.Max, 5f, 25f, (f) => Backend.Utils.Units.FormatPower(f, UnitFormat.Style1));
        }

        private void SetRouteName(WorkoutButtonsViewModel newData)
        {
            // When the route is fixed, the widget stays hidden from the reset in Set.
            if (!newData.RouteCanBeChanged)
            {
                return;
            }

            changeRouteWidget.Set(newData.Id.ToString(), newData.RouteId, newData.RouteName);
            changeRouteWidget.SetDisplay(true);

        }
    }

    public class WorkoutControlComponent
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public bool IsFavourite { get; private set; }

        /// <summary>
        /// Read from the workout manager on every access, not cached in this component.
        /// </summary>
        public float InitialTargetFtp => workoutManager.GetTargetFtp();

        private readonly IChallengeManager challengeManager;
        private readonly IWorkoutManager workoutManager;
        private WorkoutButtonsViewModel workout;
        private bool fromInactiveTrainingPlan;

        public WorkoutControlComponent()
        {
            challengeManager = Caliburn.Micro.IoC.Get<IChallengeManager>();
            workoutManager = Caliburn.Micro.IoC.Get<IWorkoutManager>();
        }

        public void Set(WorkoutButtonsViewModel data, bool isFromInactiveTrainingPlan)
        {
            workout = data;
            // Copied from the model here. ToggleFavoritesButton does not change it, so it only
            // takes a new value on the next Set.
            IsFavourite = data.IsFavourite;
            fromInactiveTrainingPlan = isFromInactiveTrainingPlan;
        }

        /// <summary>
        /// Chooses remove or add from the IsFavourite value captured at the last Set.
        /// </summary>
        public async System.Threading.Tasks.Task ToggleFavoritesButton()
        {
            if (IsFavourite)
                await workoutManager.RemoveWorkoutFromFavouriteCollection(workout.Id);
            else
                await workoutManager.AddWorkoutToFavouriteCollection(workout.Id);
        }

        private void StartWorkout()
        {
            // Returns without dispatching when Set has not supplied a workout.
            if (workout == null)
            {
                return;
            }
            
            var trainingPrepareSettingsData = TrainingPrepareSettingsData.CreateWorkout(workout.Id, workout.RouteId);
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(trainingPrepareSettingsData));
        }

        public void UpdateTargetFtp(float value)
        {
            // The slider's float is rounded to the nearest integer, and halves go to the even
            // neighbour. For example, 252.5 becomes 252 and 253.5 becomes 254.
            workoutManager.SetFtpTestsTargetFtp(Mathf.RoundToInt(value));
        }
        
        public void ShowWorkoutOptionsPanel()
        {
            if (workout == null) {
                return;
            }

            // Opens the settings screen for this workout, passing its route and whether that route
            // may be changed.
            ScreenSystem.Screens.Push(new Backend.ContentProvider.WorkoutSettingsScreenAddress(workout.Id, workout.RouteId, workout.RouteCanBeChanged));
        }

        private async System.Threading.Tasks.Task<bool> ShowTrainingPlanNotJoinedDialog()
        {
            var dlg = new SimpleUitkDialog(Backend.Translation.I18n.Get("StartWorkoutButton"),
                Backend.Translation.I18n.Get("TrainingPlanNotJoinedDialogMessage"),
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Alternative,
                    Backend.Translation.I18n.Get("TrainingPlanNotJoinedDialogCancelButton")),
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default,
                    Backend.Translation.I18n.Get("StartWorkoutButton"), default, true, true));

            ScreenSystem.Screens.ShowUitkDialog(dlg);
            var result = await dlg.Lifetime.Task;
            // Only a boxed true result counts as confirmation. Cancel or any other result returns
            // false and the workout does not start.
            return result is true;
        }

        public async System.Threading.Tasks.Task StartButtonClicked()
        {
            // The confirmation only appears for workouts opened from a training plan the user has
            // not joined.
            if (fromInactiveTrainingPlan)
            {
                bool continueWithJoin = await ShowTrainingPlanNotJoinedDialog();
                if (!continueWithJoin)
                {
                    return;
                }
            }
            
            // A failed lookup only skips the challenge offer; the workout still starts.
            var challenge = default(Backend.Challenge.Models.ChallengeItem);
            try
            {
                // Only the first challenge is offered. An empty list yields null and skips the
                // dialog.
                challenge = (await challengeManager.GetWorkoutChallengesAsync(workout.Id)).FirstOrDefault();
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Challenge lookup failed, the workout starts without the offer");
            }

            if (challenge != null)
            {
                var dlg = new OngoingChallengeDialog(challenge, false);
                ScreenSystem.Screens.ShowUitkDialog(dlg);
                var result = await dlg.Lifetime.Task;
                // Registration happens only for JoinChallenge. Any other result still starts the
                // workout. A registration failure is not caught here, so it ends this method
                // before StartWorkout runs.
                if (result is OngoingChallengeDialog.Result && (OngoingChallengeDialog.Result)result == OngoingChallengeDialog.Result.JoinChallenge)
                    await challengeManager.RegisterToChallengeAsync(challenge.Id);
            }

            StartWorkout();
        }
    }
}
