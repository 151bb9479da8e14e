/*
 * Decides after login which screens, dialogs and toasts to show and shows them one at a time.
 * StartAsync reads the user profile, settings, feature flags and manager state and queues actions
 * in a fixed order. Update is given the current AppState and runs one queued action only when that
 * state is Idle. Because any non-dashboard screen reads as Busy, each screen waits until the user
 * is back on an idle dashboard. Actions that load data force Busy while they wait, so the next
 * action does not start meanwhile. IsFinished becomes true once an Idle Update finds the queue
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.GlobalChallenge;
using Sydenor.Backend.Ratebox;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Tos;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrainingCalendar;
using Sydenor.Backend.Tutorial;
using Sydenor.Backend.Tutorial.Model;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.ReverseTrial;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.Marketing;
using Sydenor.UI.Common.Dialog.Marketing.Command;
using Sydenor.UI.Common.Dialog.TermsOfUse;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device;
using Sydenor.UI.GlobalChallenge.Dialogs;
using Sydenor.UI.Login.Segmentation;
using Sydenor.UI.Login.SignUp.UnfinishedAccount;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Sys.StateMachine;
using Sydenor.UI.Training.Command;
using Sydenor.UI.Tutorial;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UIToolkit.Tutorial;
using Sydenor.UI.UIToolkit.TrainingCalendar;
using Sydenor.UI.Update.New;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Sys.User {
    public class UserUIStartupCoordinator {
        /// <summary>
        /// Queue order is the show order set in StartAsync, and Update takes at most one action per
        /// call.
        /// </summary>
        private readonly Queue<Action> startupUiActions = new(); // Actions to be performed in UI-thread

        private readonly ScreenStack screenStack;
        private readonly IAppCommandDispatcher commandDispatcher;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly IUserProfileManager userProfileManager;
        private readonly IAppStateMachine stateMachine;
        private readonly AppVersionManager updater;
        private readonly TutorialManager tutorialManager;
        private readonly DeviceSetManager deviceSetManager;
        private readonly TosManager tosManager;
        private readonly ReverseTrialManager reverseTrialManager;
        private readonly GlobalChallengeController globalChallengeController;
        private readonly TrainingCalendarManager calendarManager;
        private readonly RateboxManager rateboxManager;
        private readonly IRideTutorialManager rideTutorialManager;
        private readonly IFeatureFlagManager featureFlagManager;

        /// <summary>
        /// Set only at the end of StartAsync, so Update ignores calls while the awaits in
        /// StartAsync are pending and the queue is still filling.
        /// </summary>
        private bool isStarted;
        /// <summary>
        /// Stays null unless the welcome screen is queued; only TryShowWelcomeToSydenorScreen
        /// awaits it.
        /// </summary>
        private Task<RideTutorialData> rideTutorialDataTask;

        public bool IsFinished { get; private set; }

        public UserUIStartupCoordinator(
            IAppCommandDispatcher commandDispatcher,
            ScreenStack screenStack,
            IUserSettingsManager userSettingsManager,
            IAppStateMachine stateMachine,
            AppVersionManager updater,
            TutorialManager tutorialManager,
            DeviceSetManager deviceSetManager,
            TosManager tosManager,
            ReverseTrialManager reverseTrialManager,
            IUserProfileManager userProfileManager,
            GlobalChallengeController globalChallengeController,
            TrainingCalendarManager calendarManager,
            RateboxManager rateboxManager,
            IRideTutorialManager rideTutorialManager,
            IFeatureFlagManager featureFlagManager) {
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            this.screenStack = screenStack ?? throw new ArgumentNullException(nameof(screenStack));
            this.userSettingsManager = userSettingsManager ?? throw new ArgumentNullException(nameof(userSettingsManager));
            this.userProfileManager = userProfileManager ?? throw new ArgumentNullException(nameof(userProfileManager));
            this.stateMachine = stateMachine ?? throw new ArgumentNullException(nameof(stateMachine));
            this.updater = updater ?? throw new ArgumentNullException(nameof(updater));
            this.tutorialManager = tutorialManager ?? throw new ArgumentNullException(nameof(tutorialManager));
            this.deviceSetManager = deviceSetManager ?? throw new ArgumentNullException(nameof(deviceSetManager));
            this.tosManager = tosManager ?? throw new ArgumentNullException(nameof(tosManager));
            this.reverseTrialManager = reverseTrialManager ?? throw new ArgumentNullException(nameof(reverseTrialManager));
            this.globalChallengeController = globalChallengeController ?? throw new ArgumentNullException(nameof(globalChallengeController));
            this.calendarManager = calendarManager ?? throw new ArgumentNullException(nameof(calendarManager));
            this.rateboxManager = rateboxManager ?? throw new ArgumentNullException(nameof(rateboxManager));
            this.rideTutorialManager = rideTutorialManager ?? throw new ArgumentNullException(nameof(rideTutorialManager));
            this.featureFlagManager = featureFlagManager ?? throw new ArgumentNullException(nameof(featureFlagManager));
        }

        /// <summary>
        /// Collects all the necessary user-interactions at startup
        /// </summary>
        public async Task StartAsync() {
            IUserProfile userData = await userProfileManager.GetUserAsync();
            var userLocalSettings = userSettingsManager.GetLocalSettings();
            var userSettings = userSettingsManager.GetRemoteSettings();

            // True only when HadDeviceConnected is false.
            bool shouldShowTrainerConnection = deviceSetManager?.HadDeviceConnected == false;
            // True when any of the four completion markers is set; the welcome screen is queued
            // only with the CustomTutorial flag on and none of them set.
            bool isNewUser = userSettings.RideTutorialCompleted
                || userSettings.NewUserDashboardTutorialCompleted
                || userSettings.IsFlagTrue("ride-tutorial-completed")
                || userSettings.IsFlagTrue("new-user-dashboard-tutorial-completed");
            bool shouldShowWelcomeToSydenorScreen = featureFlagManager.GetBool(FeatureFlag.CustomTutorial) && !isNewUser;
            if (shouldShowWelcomeToSydenorScreen) {
                // Started here so the data loads while earlier screens are shown;
                // TryShowWelcomeToSydenorScreen awaits it later, and it is only set when that
                // screen is queued.
                rideTutorialDataTask = rideTutorialManager.GetTutorialDataAsync();
            }
            bool shouldShowTutorial = tutorialManager.HasUnfinishedNewUserTutorial;
            bool showReverseTrialScreen = reverseTrialManager.IsInFreeMetersState && !featureFlagManager.GetBool(FeatureFlag.HideReverseTrialScreen);
            bool showDailyPassToast = reverseTrialManager.IsInDailyPassState;
            // Awaited before anything is queued; its result decides whether the challenge stage
            // dialog is queued.
            bool hasNewTrainingStageToShow = await globalChallengeController.TryAddNewStagePopupAsync();

            // Each line queues its action only when its condition holds, and the order of these
            // lines is the order the user sees them.
            TryEnqueue(ShowUnfinishedAccountScreen, !userData.AccountSet);
            TryEnqueue(ShowTosScreen, tosManager.ShouldShowTos());
            TryEnqueue(ShowTrainerConnection, shouldShowTrainerConnection);
            TryEnqueue(TryShowWelcomeToSydenorScreen, shouldShowWelcomeToSydenorScreen);
            TryEnqueue(ShowDashboardTutorial, shouldShowTutorial);
            TryEnqueue(ShowReverseTrialScreen, showReverseTrialScreen);
            TryEnqueue(TryShowWhatsNewScreen, userLocalSettings.ShowAppUpdatedScreen);
            TryEnqueue(ShowDailyPassToast, showDailyPassToast);
            TryEnqueue(ShowGlobalChallengeStageStarted, hasNewTrainingStageToShow);
            // Always queued, and last; the action checks for itself whether there are entries to
            // show.
            TryEnqueue(TryShowPlannedCalendarEntriesScreen);

            // Runs outside the queue and is not awaited.
            rateboxManager.CheckForAvailabilityAsync().AsyncCall();
            isStarted = true;
        }

        /// <summary>
        /// Each call runs at most one queued action, and only in the Idle state; the action usually
        /// opens a screen or forces Busy, which holds back the next one.
        /// </summary>
        public void Update(AppState currentState) {
            if (!isStarted) {
                return;
            }

            if (IsFinished) {
                // startup UI already completed
                return;
            }

            if (currentState != AppState.Idle) {
                // other screens may be open.
                // try again in next update
                return;
            }

            if (TryFinish()) {
                // startup-UI-queue is empty
                return;
            }

            // TryFinish returned false, so the queue holds at least one action and Dequeue cannot
            // fail here.
            var action = startupUiActions.Dequeue();
            action.Invoke();
        }

        /// <summary>
        /// IsFinished is set one Idle call after the last action ran, when the queue is found
        /// empty.
        /// </summary>
        private bool TryFinish() {
            if (0 < startupUiActions.Count) {
                // not finished yet
                return false;
            }

            IsFinished = true;
            return true;
        }

        /// <summary>
        /// shouldShow defaults to true for actions queued without a condition.
        /// </summary>
        private void TryEnqueue(Action uiAction, bool shouldShow = true) {
            if (!shouldShow) {
                return;
            }
            startupUiActions.Enqueue(uiAction);
        }

        private void ShowTosScreen() {
            var screen = UIScreen.CreateScreen<TermsOfUseScreen, TermsOfUseScreen, TermsOfUseScreen, TermsOfUseScreen>();
            screenStack.Push(screen);
        }

        private void ShowDashboardTutorial() {
            // Off the home screen the tutorial is skipped without forcing Busy, so the queue moves
            // on.
            if (TutorialScreenUtils.GetCurrentScreenType() != TutorialScreenType.Home) {
                Log.Warn("Tried to start a tutorial during startup, but not on home screen!");
                return;
            }

            // Stays Busy across the multi-step tutorial and is released in FinishTutorial, when
            // TutorialFinished fires or the user logs out.
            stateMachine.ForceBusy();
            // Removing before adding keeps one subscription each if this runs more than once.
            tutorialManager.TutorialFinished -= FinishTutorial;
            tutorialManager.TutorialFinished += FinishTutorial;
            screenStack.AddressUpdated -= TryShowNextDashboardTutorial;
            // Every address change of the screen stack tries to start the next tutorial step.
            screenStack.AddressUpdated += TryShowNextDashboardTutorial;
            tutorialManager.TryStartNextStepNewUserDashboardTutorial();
        }

        private void TryShowNextDashboardTutorial() {
            tutorialManager.TryStartNextStepNewUserDashboardTutorial();
        }

        /// <summary>
        /// Also called when the user logs out, so a tutorial left unfinished releases the app state
        /// and the screen stack.
        /// </summary>
        public void FinishTutorial() {
            // Removing handlers that are not attached has no effect, so on logout without a
            // running tutorial this only clears the Busy flag, including one forced elsewhere.
            screenStack.AddressUpdated -= TryShowNextDashboardTutorial;
            tutorialManager.TutorialFinished -= FinishTutorial;
            stateMachine.EaseBusy();
        }

        private void ShowUnfinishedAccountScreen() {
            var screen = UIScreen.CreateScreen<UnfinishedAccountScreenBase, UnfinishedAccountScreenBase, UnfinishedAccountScreenBase, UnfinishedAccountScreenBase>();
            screenStack.Push(screen);
        }

        private void ShowTrainerConnection() {
            var userSettings = userSettingsManager.GetRemoteSettings();

            // Users with both tutorials completed see their paired devices if any source device
            // exists, or the autoscan screen otherwise; everyone else gets the autoscan check
            // screen.
            if (userSettings.NewUserDashboardTutorialCompleted && userSettings.RideTutorialCompleted) {
                var screen = deviceSetManager.DeviceSet.SourceDevices.Any() ? PairedDevicesScreenFactory.CreateScreen() : UIRect.Create<AutoscanScreen>();
                screenStack.Push(screen);
            }
            else {
                var autoscanCheckScreen = UIScreen.CreateScreen<AutoscanCheckScreenBase, AutoscanCheckScreenDesktop, AutoscanCheckScreenMobile, AutoscanCheckScreenDesktop>();
                screenStack.Push(autoscanCheckScreen);
            }

        }

        private async void TryShowWelcomeToSydenorScreen() {
            // Busy is held while the tutorial data loads, so Update does not start the next action
            // meanwhile.
            stateMachine.ForceBusy();
            var tutorialData = await rideTutorialDataTask;
            stateMachine.EaseBusy();

            int entityId = 0;
            // The dynamic tutorial runs instead when the rider type is Unknown, the entity is a
            // Workout, or EntityId is not an integer. Example: EntityId "abc" fails TryParse, so
            // StartTutorialCommand is dispatched.
            bool error = tutorialData.RiderType == RideTutorialRiderType.Unknown ||
                     tutorialData.EntityType == RideTutorialEntityType.Workout ||
                     !int.TryParse(tutorialData.EntityId, out entityId);

            // Dynamic tutorial - just run it
            if (error) {
                UIController.Instance.AppCommandDispatcher.Dispatch(new StartTutorialCommand());
                return;
            }

            // Screen tutorial
            var address = new WelcomeToSydenorScreenAddress();
            ((UIToolkit.Tutorial.WelcomeToSydenorScreen) Screens.NavigateTo(address)).SetTutorialData(tutorialData.RiderType, entityId);
        }

        private void ShowReverseTrialScreen() {
            var reverseTrialScreen = ReverseTrialScreenBase.Create();
            // The controller is told this screen is shown at startup before it is pushed.
            reverseTrialScreen.Controller.SetAsStartUpScreen();
            screenStack.Push(reverseTrialScreen);
        }

        private async void TryShowWhatsNewScreen() {
            // Same Busy pattern as the welcome screen; a null or empty feature list shows nothing.
            stateMachine.ForceBusy();
            var entries = await updater.GetUpdateFeatureList();
            stateMachine.EaseBusy();

            if (entries.IsNullOrEmpty()) {
                return;
            }

            var screen = UIScreen.CreateScreen<AppUpdatedScreenBase, AppUpdatedScreenDesktop, AppUpdatedScreenBase, AppUpdatedScreenDesktop>();
            screen.Controller.Set(entries);
            screenStack.Push(screen);
        }

        private void ShowDailyPassToast() {
            // The remaining time is capped for display. Example: 200000 seconds is about 55.6
            // hours, more than 48, so the toast shows 3 days; 36 hours is shown as it is.
            var timeSpan = TimeSpan.FromSeconds(reverseTrialManager.DailyPassRemainingSeconds);
            if (48 < timeSpan.TotalHours) {
                timeSpan = TimeSpan.FromDays(3);
            }
            string formattedTimespan = TimeTextHelper.Abbreviate(timeSpan);
            var labelText = I18n.Get("ReverseTrialDailyPassToast", formattedTimespan);
            var toast = new Toast(labelText);
            // Shown at once: a toast does not leave the Idle state and the next queued screen may
            // open right after it.
            toast.Show();
        }

        private void ShowGlobalChallengeStageStarted() {
            var unitSystem = userProfileManager.GetUser().UnitSystem;
            var dialog = UIRect.Create<GlobalChallengeStageEndedDialog>();
            // The dialog is filled with the previous stage's index and badge and the challenge
            // logo.
            dialog.Set(globalChallengeController.PreviousStageIndex, globalChallengeController.LogoUrl,
                       globalChallengeController.PreviousStageBadge);

            string tierDistance = globalChallengeController.MetersPerTierToQualify.FormatDistance(unitSystem);
            BasicMarketingDialogViewModel viewModel =
                BasicMarketingDialogViewModel.CreateGlobalChallengeStageStartedDialog(globalChallengeController.BackgroundImageUrl, tierDistance);
            // The callback's argument is ignored, and the callback always hides the same dialog.
            commandDispatcher.Dispatch(new ShowMarketingDialogCommand(dialog, viewModel, _ => {
                commandDispatcher.Dispatch(new HideMarketingDialogCommand(dialog));
            }));
        }

        private async void TryShowPlannedCalendarEntriesScreen() {
            // Busy is held while the planned entries load; when there are none, no screen is
            // shown.
            stateMachine.ForceBusy();
            var viewModel = await calendarManager.GetPlannedEntries();
            stateMachine.EaseBusy();

            if (viewModel.PlannedEntries.IsNullOrEmpty()) {
                return;
            }

            var screen = UitkScreensManager.Instance.InstantiateScreen<PlannedCalendarEntriesScreen>();
            screen.Init(viewModel);
            // This screen is pushed through Screens, not through screenStack like the others.
            Screens.Push(screen);
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
