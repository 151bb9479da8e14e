/*
 * Shows the screens, dialogs and toasts around starting a training session. Callers drive one
 * loading screen through ShowLoadingScreen, SetLoadingProgress and HideLoadingScreen. The shared
 * loadingScreen field is set on show and cleared on hide, so a second one can't stack and progress
 * calls do nothing when none is open. InitTrainingScreen picks the concrete training screen, sets
 * progress to 0.99, then to 1 on success, and reports the outcome through a callback. The other
 * methods show limited-access, device, map, reverse-trial and clock-sync messages, choosing a
 * toast with a help button or a QR dialog by AppConfig.CanUseExternalBrowser.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NodaTime;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.LoadingScreens;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sys;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.Marketing;
using Sydenor.UI.Common.Dialog.Marketing.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Subscription.Command;
using Sydenor.UI.Training.Command;
using Sydenor.UI.Training.Map;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using static Sydenor.UI.UIToolkit.Common.Dialogs.SimpleUitkDialog;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.UIToolkit.Training.Loading;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Training.Command
{
    public class StartTrainingCommandViewController
    {
        private readonly IAppCommandDispatcher commandDispatcher;
        private readonly DeviceSetManager deviceSetManager;
        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly SydenorUrlProvider urlProvider;
        private readonly LoadingScreenManager loadingScreenManager;

        /// <summary>
        /// The loading screen now open, or null; ShowLoadingScreen sets it, HideLoadingScreen
        /// clears it.
        /// </summary>
        private TrainingLoadingScreen loadingScreen;

        public StartTrainingCommandViewController(
            IAppCommandDispatcher commandDispatcher,
            DeviceSetManager deviceSetManager,
            IUserSubscriptionManager userSubscriptionManager,
            SydenorUrlProvider urlProvider,
            LoadingScreenManager loadingScreenManager)
        {
            // Every dependency is required; a null one fails construction at once rather than at
            // first use.
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            this.deviceSetManager = deviceSetManager ?? throw new ArgumentNullException(nameof(deviceSetManager));
            this.userSubscriptionManager = userSubscriptionManager ?? throw new ArgumentNullException(nameof(userSubscriptionManager));
            this.urlProvider = urlProvider ?? throw new ArgumentNullException(nameof(urlProvider));
            this.loadingScreenManager = loadingScreenManager ?? throw new ArgumentNullException(nameof(loadingScreenManager));
        }

        public void ShowDevicesScreen(TrainingPrepareSettingsData settings, Action startTrainingAction)
        {
            // With a source device already in the set the user sees the paired-devices list; with
            // none they get autoscan, which is handed the same start action.
            if (deviceSetManager.DeviceSet.SourceDevices.Any())
            {
                Screens.Push(PairedDevicesScreenFactory.CreateScreen(startTrainingAction));
            }
            else
            {
                var screen = UIRect.Create<AutoscanScreen>();
                var controller = screen.GetController<AutoscanScreenController>();
                controller.StartTrainingAction = startTrainingAction;
                // settings.Tutorial tells autoscan whether it was opened from the tutorial or a
                // new ride.
                controller.CallerActionType = settings.Tutorial
                    ? AutoscanStartFromType.Tutorial
                    : AutoscanStartFromType.NewRide;
                Screens.Push(screen);
            }
        }

        public void ShowLoadingScreen(TrainingLoadingScreenContentType contentType, Action closeButtonAction)
        {
            // With a screen already open the call does nothing, so the first screen and its close
            // action stay and the new arguments are ignored.
            if (loadingScreen != null)
            {
                return;
            }
            
            // loadingScreenManager picks a random content id and locale for the content type each
            // time a new screen opens.
            var (id, locale) = loadingScreenManager.GetRandomIdTuple(contentType);
            loadingScreen = UitkScreensManager.Instance.InstantiateScreen<TrainingLoadingScreen>();
            loadingScreen.SetContentType(id, locale);
            loadingScreen.CloseButtonClicked = closeButtonAction;
            Screens.Push(loadingScreen);
        }

        public void HideLoadingScreen(bool animated = false)
        {
            if (loadingScreen == null)
            {
                return;
            }

            if (animated)
            {
                loadingScreen.FadeAndClose();   
            }
            else
            {
                loadingScreen.Close();   
            }
            // Cleared right after either close path, so a later ShowLoadingScreen can open a fresh
            // screen.
            loadingScreen = null;
        }

        public void SetLoadingProgress(float value)
        {
            // Progress sent before ShowLoadingScreen or after HideLoadingScreen is dropped.
            if (loadingScreen == null)
            {
                return;
            }
            
            loadingScreen.SetProgress(value);
        }

        /// <summary>
        /// Creates, pushes and returns the training screen; the preparation result comes back
        /// through prepareFinished. On Success the bar goes to 1; on any other result the
        /// controller is closed first. prepareFinished then gets the result and the original
        /// settings in both cases.
        /// </summary>
        public TrainingScreen InitTrainingScreen(
            bool watchMode, 
            TrainingScreenSettings settings, 
            CancellationToken ct,
            Action<TrainingPreparedResult, TrainingScreenSettings> prepareFinished,
            TimeSpan startTimestamp,
            bool bikeToggled)
        {
            // Held at 0.99 while the screen prepares, so only a Success result fills the bar.
            SetLoadingProgress(0.99f);

            var trainingScreen = CreateAndInitScreen(watchMode, settings, ct, 
                (result, trainingScreenController) =>
                {
                    if (result == TrainingPreparedResult.Success)
                    {
                        SetLoadingProgress(1f);
                    }
                    else
                    {
                        trainingScreenController.Close();
                    }

                    prepareFinished.Invoke(result, settings);
                }, startTimestamp);
            Screens.Push(trainingScreen);
            // bikeToggled only adds a warning toast that the time-trial bike isn't allowed in a
            // race; the screen is the same.
            if (bikeToggled)
            {
                new Toast(I18n.Training.Get("timeTrialBikeNotAllowedForRace"), Common.Styles.ToastStyle.Warning).Show();
            }
            
            return trainingScreen;
        }

        /// <summary>
        /// Picks the screen type in priority order: watch mode, control workout, any workout, route
        /// in focus mode, and otherwise the route screen. For example, a control workout that also
        /// has a Workout set gets ControlWorkoutTrainingScreen, because that check comes first.
        /// </summary>
        private static TrainingScreen CreateAndInitScreen(
            bool watchMode, 
            TrainingScreenSettings settings, 
            CancellationToken ct,
            [NotNull] Action<TrainingPreparedResult, BaseTrainingScreenController> prepareFinished,
            TimeSpan startTimestamp
        )
        {
            TrainingScreen trainingScreen = null;
            try
            {
                if (watchMode)
                {
                    trainingScreen = UitkScreensManager.Instance.InstantiateScreen<SpectatorTrainingScreen>();
                }
                else if (settings.IsControlWorkout)
                {
                    trainingScreen = UitkScreensManager.Instance.InstantiateScreen<ControlWorkoutTrainingScreen>();
                }
                else if (settings.Workout != null)
                {
                    trainingScreen = UitkScreensManager.Instance.InstantiateScreen<WorkoutTrainingScreen>();
                }
                else if (settings is { ActivityTrainingType: ActivityTrainingType.Route, FocusMode: true })
                {
                    trainingScreen = UitkScreensManager.Instance.InstantiateScreen<FocusTrainingScreen>();
                }
                else
                {
                    trainingScreen = UitkScreensManager.Instance.InstantiateScreen<RouteTrainingScreen>();
                }

                // The controller's callback hands over the screen; it is narrowed to
                // BaseController so the caller can close it on failure.
                trainingScreen.BaseController.Initialize(settings, ct,
                    (result, screen) => { prepareFinished(result, screen.BaseController); });

                // Records startTimestamp and the current clock time as the span of dashboard
                // loading, once Initialize has been called.
                trainingScreen.BaseController.SetDashboardLoadingTimestamps(startTimestamp, Clock.Now);

                return trainingScreen;
            }
            catch (Exception)
            {
                // On any failure the partly built screen is closed through its controller; if that
                // throws, the screen is closed directly. The original exception is then rethrown,
                // unless the direct Close throws too.
                try
                {
                    if (trainingScreen != null && !ReferenceEquals(trainingScreen, null))
                    {
                        trainingScreen.BaseController.Close();
                    }
                }
                catch
                {
                    if (trainingScreen != null)
                    {
                        trainingScreen.Close();
                    }
                }

                throw;
            }
        }

        public void ShowLimitedAccessDialog()
        {
            var dialog = MarketingDialogFactory.Create();
            var viewModel = BasicMarketingDialogViewModel.CreateLimitedAccessDialog(userSubscriptionManager.UserSubscription.IsPaused);
            // The dialog's button hides the dialog, then opens the subscription screen; the view
            // model depends on whether the subscription is paused.
            commandDispatcher.Dispatch(new ShowMarketingDialogCommand(dialog, viewModel, _ =>
            {
                commandDispatcher.Dispatch(new HideDialogCommand(dialog));
                commandDispatcher.Dispatch(new ShowSubscriptionCommand());
            }));
        }

        public void ShowDeviceNotAllowedError()
        {
            // With a browser, a help toast opens the signed-in devices page; without one, a QR
            // dialog for it is shown, as a UI Toolkit dialog when the top screen is one and
            // otherwise through ShowDialogCommand.
            if (AppConfig.CanUseExternalBrowser)
            {
                var toast = new Toast(I18n.Dashboard.Get("subscriptionLimitedAccessDeviceNotAllowedMessage"), Common.Styles.ToastStyle.Error);
                toast.AddButton(new ButtonDefinition(ButtonStyle.Highlight, I18n.General.Get("help"), () => OpenSignedInDevicesUrl().AsyncCall()));
                toast.Show();
            }
            else if (Screens.IsTopScreenUitk)
            {
                Screens.ShowUitkDialog(UIToolkit.Common.Dialogs.QRDialog.Create(QRDialogViewModelFactory.CreateSignedInDevices(urlProvider)));
            }
            else
            {
                var dialog = UIRect.Create<Sydenor.UI.Common.Dialog.QR.QRDialog>();
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () => { dialog.SetData(QRDialogViewModelFactory.CreateSignedInDevices(urlProvider)); }));
            }
        }

        public void ShowMapErrorDialog(TrainingScreenSettings settings)
        {
            var dialog = new SimpleUitkDialog(
                I18n.Get("MapLoadErrorTitle"), 
                I18n.Get("MapLoadErrorDescription"), 
                new ButtonDefinition(ButtonStyle.Highlight, I18n.Get("MapLoadErrorFallbackModeButton"), () => {
                    // The fallback button starts a new ride on the same route id through
                    // StartTrainingCommand; the cancel button has no action.
                    var prepareData = TrainingPrepareSettingsData.CreateRide(settings.Route.Id, false, false, true);
                    UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(prepareData));
                }),
                new ButtonDefinition(ButtonStyle.Default, I18n.Get("MapLoadErrorCancelButton"), null, true));
            
            Screens.ShowUitkDialog(dialog);
        }

        /// <summary>
        /// Tries the signed-in link for the signed-in devices page; if getting or opening it
        /// throws, it opens the public link for the same page instead.
        /// </summary>
        private async Task OpenSignedInDevicesUrl()
        {
            // Intentional - Keep safe even for exceptions
            try
            {
                var url = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.SignedInDevices);
                if (this == null)
                {
                    return;
                }

                UIUtils.OpenUrl(url);
            }
            catch
            {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortalAuthUrl.SignedInDevices.ToPublic()));
            }
        }

        public void ShowReverseTrialNotValidActivityScreen()
        {
            var screen = ReverseTrialScreenBase.Create();
            screen.Controller.SetAsActivityNotAllowedScreen();
            Screens.Push(screen);
            // End training only closes this screen; nothing else is dispatched.
            screen.EndTrainingClicked += () =>
            {
                screen.Close();
            };
        }

        public void ShowReverseTrialNoMetersAvailableScreen()
        {
            var screen = ReverseTrialScreenBase.Create();
            // Same flow as above, set up for the no-meters-left state.
            screen.Controller.SetAsNoMetersLeftScreen();
            Screens.Push(screen);
            screen.EndTrainingClicked += () =>
            {
                screen.Close();
            };
        }

        public void ShowTimeSynchronizationIssuesToastMessage(string message)
        {
            // Same browser-or-QR choice as ShowDeviceNotAllowedError, but with a fixed help link
            // and a message from the caller.
            if (AppConfig.CanUseExternalBrowser)
            {
                var remoteAction = new RemoteAppAction("https://bit.ly/KB-time-sync");
                var toast = new Toast(message, Common.Styles.ToastStyle.Error);
                toast.AddButton(new ButtonDefinition(ButtonStyle.Highlight, I18n.General.Get("help"), () => remoteAction.Process().AsyncCall()));
                toast.Show();
            }
            else
            {
                // Without a browser the link is shown as a QR code with the message as its text.
                var viewModel = QRDialogViewModelFactory.CreateFromStringUrl("https://bit.ly/KB-time-sync", message);
                if (Screens.IsTopScreenUitk)
                {
                    Screens.ShowUitkDialog(UIToolkit.Common.Dialogs.QRDialog.Create(viewModel));
                }
                else
                {
                    var dialog = UIRect.Create<Sydenor.UI.Common.Dialog.QR.QRDialog>();
                    UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () => { dialog.SetData(viewModel); }));
                }
            }
        }
    }
}
