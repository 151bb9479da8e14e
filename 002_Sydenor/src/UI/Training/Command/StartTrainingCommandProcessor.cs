/*
 * Handles a start-training command by moving the app into the training state and building the
 * training screen in the background. Process launches LoadTrainingScreenAsync without awaiting it.
 * That method checks the app state and device readiness, then forces the training state and starts
 * the SignalR session state. It shows a cancellable loading screen, builds the screen settings,
 * checks the route video, syncs server time for events and group rides, and toggles the avatar
 * bike when needed before initializing the screen. Failures, cancellation and the screen's prepare
 * result all lead to CleanUpLoadingProgress and EndTraining, which undo the loading screen, token
 * source, session state and state-machine change.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using PeldaRia.Video.SXPlayer;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event.ServerTimeSynchronization;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.LoadingScreens;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.UserStatus;
using Sydenor.Backend.UserStatus.Model;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.UI.Sys.StateMachine;
using Sydenor.UI.Training.Loading;
using Sydenor.UI.Training.Settings;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.Utils;
using Sydenor.Utils;
using UnityEngine;
using Logger=global::PeldaRia.Logging.SydenorLogger;


namespace Sydenor.UI.Training.Command
{
    public class StartTrainingCommandProcessor : AppCommandProcessorBase<StartTrainingCommand>
    {
        /// <summary>
        /// Only the dependencies kept as fields are null-checked. commandDispatcher,
        /// userSubscriptionManager, urlProvider and loadingScreenManager go straight into the view
        /// controller unchecked.
        /// </summary>
        public StartTrainingCommandProcessor(IAppCommandDispatcher commandDispatcher, IAppStateMachine stateMachine, ITrainingScreenSettingsFactory trainingScreenSettingsFactory, ITrainingAnalyticsManager trainingAnalyticsManager, DeviceSetManager deviceSetManager, ISignalRAppStateProvider signalRAppStateProvider, ILoggingManager loggingManager, IUserSubscriptionManager userSubscriptionManager, RouteVideoManager routeVideoManager, IFeatureFlagManager featureFlagManager, UserStatusManager userActionsManager, IServerDateTimeProvider serverDateTimeProvider, SydenorUrlProvider urlProvider, IUserAvatarManager userAvatarManager, LoadingScreenManager loadingScreenManager)
        {
            this.stateMachine = stateMachine ?? throw new ArgumentNullException(nameof(stateMachine));
            this.trainingScreenSettingsFactory = trainingScreenSettingsFactory ?? throw new ArgumentNullException(nameof(trainingScreenSettingsFactory));
            this.trainingAnalyticsManager = trainingAnalyticsManager ?? throw new ArgumentNullException(nameof(trainingAnalyticsManager));
            this.deviceSetManager = deviceSetManager ?? throw new ArgumentNullException(nameof(deviceSetManager));
            this.signalRAppStateProvider = signalRAppStateProvider ?? throw new ArgumentNullException(nameof(signalRAppStateProvider));
            // The view controller is built here and owned by this processor, and all screens,
            // dialogs and loading progress go through it.
            viewController = new StartTrainingCommandViewController(commandDispatcher, deviceSetManager, userSubscriptionManager, urlProvider, loadingScreenManager);
            this.loggingManager = loggingManager ?? throw new ArgumentNullException(nameof(loggingManager));
            this.routeVideoManager = routeVideoManager ?? throw new ArgumentNullException(nameof(routeVideoManager));
            this.featureFlagManager = featureFlagManager ?? throw new ArgumentNullException(nameof(featureFlagManager));
            this.userActionsManager = userActionsManager ?? throw new ArgumentNullException(nameof(userActionsManager));
            this.serverDateTimeProvider = serverDateTimeProvider ?? throw new ArgumentNullException(nameof(serverDateTimeProvider));
            this.userAvatarManager = userAvatarManager ?? throw new ArgumentNullException(nameof(userAvatarManager));
        }

        /// <summary>
        /// The task is handed to AsyncCall rather than awaited, so Process returns before any
        /// loading has happened.
        /// </summary>
        public override void Process(StartTrainingCommand command)
        {
            LoadTrainingScreenAsync(command.TrainingSettings, command.OnEndTrainingAction)
                .AsyncCall();
        }

        private async Task LoadTrainingScreenAsync(TrainingPrepareSettingsData settings, Action onFinishAction)
        {
            // This guard shows a toast and returns before touching any state, so a training
            // already running is left as it is.
            if (stateMachine.GetCurrentState() == AppState.InTraining)
            {
                new Toast(I18n.Get("StartTrainingAlreadyInProgressErrorMessage"), ToastStyle.Error)
                    .Show();
                return;
            }

            // Watch mode skips the device check. Otherwise the devices screen is shown, and its
            // callback reruns this whole method from the top, so the in-training guard and device
            // readiness are evaluated again.
            if (!settings.WatchMode && !deviceSetManager.DeviceSet.ReadyForTraining)
            {
                viewController.ShowDevicesScreen(settings, () =>
                {
                    LoadTrainingScreenAsync(settings, onFinishAction)
                        .AsyncCall();
                });
                return;
            }

            // From here on, every exit path must call EndTraining to undo ForceTraining. Each
            // catch below does, and so does each failure case in OnPrepareFinished.
            stateMachine.ForceTraining();
            // This is kept in a field because EndTraining may run much later, from the training
            // screen's close event, and must still invoke the caller's action.
            currentEndTrainingAction = onFinishAction;

            // The timestamp is taken before any await, so the value passed to the training screen
            // counts from the moment the start was requested.
            var startTimestamp = Clock.Now;

            // The analytics call is fire-and-forget and reports the current device readiness,
            // which may be false in watch mode.
            trainingAnalyticsManager.SendActivityStartRequestedAsync(settings, deviceSetManager.DeviceSet.ReadyForTraining)
                .AsyncCall();

            loggingManager.SetActivityMetadata(settings);
            // The session state starts with the settings as given. For events and group rides it
            // is started again below, after RouteId has been filled in.
            signalRAppStateProvider.StartTrainingSessionState(settings);

            // Each start gets a fresh source. CancelStart cancels it, and
            // ReleaseStartCancellationTokenSource disposes it and clears both fields during
            // cleanup.
            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;

            var loadingScreenContentType = TrainingLoadingScreenContentTypeUtils.GetContentType(settings);
            // CancelStart is the loading screen's cancel callback. Cancelling surfaces as
            // OperationCanceledException in the awaited calls below that receive the token.
            viewController.ShowLoadingScreen(loadingScreenContentType, CancelStart);
            // Progress is set once, to a fixed value. Nothing else in this class updates it.
            viewController.SetLoadingProgress(0.8f);

            await ResourcesUtils.UnloadUnusedAssetsAsync();
            
            try
            {
                // The factory receives the start token, so a cancel from the loading screen can
                // abort settings creation.
                var trainingScreenSettings = await trainingScreenSettingsFactory.CreateSettingsAsync(settings, startCancellationToken);

                if (trainingScreenSettings.Route != null)
                {
                    // The video is checked before the screen is initialized, so a file with the
                    // wrong size or corrupted packets is deleted before playback tries to use it.
                    await CheckVideoAsync(trainingScreenSettings.Route.Id, startCancellationToken);
                }

                if (trainingScreenSettings.EventData != null || trainingScreenSettings.GroupRide != null)
                {
                    // The route id is copied back into the prepare settings so the session state
                    // restarted below carries it. SyncTimeIfNeeded may throw
                    // ServerTimeSynchronizationException, which is handled by the first catch.
                    settings.RouteId = trainingScreenSettings.Route.Id;
                    await serverDateTimeProvider.SyncTimeIfNeeded();

                    signalRAppStateProvider.StartTrainingSessionState(settings);
                }

                // The result is passed to the screen as bikeToggled. A toggle failure is reported
                // with one of the two EventBikeToggle reasons given in CheckToggleBikeNeedAsync.
                var shouldToggleBike = await CheckToggleBikeNeedAsync(settings, trainingScreenSettings);
                
                var (userStatusType, dataId) = UserStatusUtils.GetTrainingActionData(trainingScreenSettings);
                // This is fire-and-forget and is paired with ExitActivityAsync in EndTraining.
                userActionsManager.EnterActivityAsync(userStatusType, dataId).AsyncCall();

                // The screen reports its outcome through OnPrepareFinished, and the loading screen
                // stays up until that callback hides it.
                var trainingScreen = viewController.InitTrainingScreen(
                    watchMode: settings.WatchMode,
                    settings: trainingScreenSettings,
                    ct: startCancellationToken,
                    prepareFinished: OnPrepareFinished,
                    startTimestamp: startTimestamp,
                    bikeToggled: shouldToggleBike
                );
                
                // Energy saving is blocked only once the screen is initialized. EndTraining allows
                // it again.
                WindowsSysCall.PreventEnergySaving();
                // Subscribing EndTraining here means closing the screen restores the app state and
                // runs the stored end action.
                trainingScreen.OnTrainingScreenClosed += EndTraining;
            }
            catch (ServerTimeSynchronizationException exception)
            {
                // Cleanup runs without animation and ends the session state before EndTraining,
                // and only then is the user told.
                CleanUpLoadingProgress(animated: false, endSessionState: true);
                EndTraining();
                Log.Warn(exception, "Error during training enter - timeSync [Err: {Message}]", exception.Message);

                // The same localized text goes both to the SignalR flash message and to the toast.
                var timeSyncErrorMessage = I18n.Get("TrainingStartFailureTimeSynchronizationFailed");

                signalRAppStateProvider.SendFlashMessage(timeSyncErrorMessage);
                viewController.ShowTimeSynchronizationIssuesToastMessage(timeSyncErrorMessage);
            }
            catch (TrainingStartException e)
            {
                CleanUpLoadingProgress(animated: false, endSessionState: true);
                EndTraining();

                // Each subscription reason opens its own screen. Only Unknown is also logged as an
                // error with the settings. Reasons not listed, such as the bike-toggle failures,
                // fall to the default branch: a toast with the user message, or the raw exception
                // message when none exists.
                switch (e.Reason)
                {
                    case TrainingStartFailureReason.SubscriptionExpired:
                        viewController.ShowLimitedAccessDialog();
                        break;
                    case TrainingStartFailureReason.SubscriptionDeviceNotAllowed:
                        viewController.ShowDeviceNotAllowedError();
                        break;
                    case TrainingStartFailureReason.SubscriptionReverseTrialNotValidActivity:
                        viewController.ShowReverseTrialNotValidActivityScreen();
                        break;
                    case TrainingStartFailureReason.SubscriptionReverseTrialNoMetersAvailable:
                        viewController.ShowReverseTrialNoMetersAvailableScreen();
                        break;
                    case TrainingStartFailureReason.TimeSynchronizationFailed:
                        viewController.ShowTimeSynchronizationIssuesToastMessage(TrainingStartUtils.ToUserMessage(e) ?? e.Message);
                        break;
                    case TrainingStartFailureReason.Unknown:
                        UnityEngine.Debug.LogException(e);
                        Log.Error(e, "Ride start error [Settings: {@Settings}]", settings);
                        new Toast(TrainingStartUtils.ToUserMessage(e) ?? e.Message, ToastStyle.Error)
                            .Show();
                        break;
                    default:
                        new Toast(TrainingStartUtils.ToUserMessage(e) ?? e.Message, ToastStyle.Error)
                            .Show();
                        break;
                }

                // The reason's enum name is sent as the flash message for every reason, after the
                // user-facing handling.
                signalRAppStateProvider.SendFlashMessage(e.Reason.ToString());
                Log.Warn(e, "Error during training enter [Err: {Message}]", e.Message);
            }
            catch (OperationCanceledException)
            {
                // This is reached by a cancel from the loading screen or by cancellation inside
                // the awaited calls. Only the log text depends on watch mode.
                Log.Info(settings.WatchMode ? "Start spectator canceled" : "Start training canceled or time out");
                CleanUpLoadingProgress(animated: false, endSessionState: true);
                EndTraining();
            }
            catch (Exception exception)
            {
                // The inner exception is used when present, one level deep, and otherwise the
                // exception itself. Either way the user sees the same generic message.
                Exception e = exception.InnerException ?? exception;
                UnityEngine.Debug.LogException(e);
                Log.Error(e, "Ride start error [Settings: {@Settings}]", settings);
                CleanUpLoadingProgress(animated: false, endSessionState: true);
                EndTraining();
                new Toast(I18n.Get("TrainingStartFailureUnknown"), ToastStyle.Error)
                    .Show();
            }
        }

        /// <summary>
        /// On Success, the loading screen is hidden with animation and the session state is kept,
        /// moving from Loading to Active. Each other listed result ends the session state and the
        /// training, and the timeout and map failures also inform the user.
        /// </summary>
        private void OnPrepareFinished(TrainingPreparedResult result, TrainingScreenSettings settings)
        {
            switch (result)
            {
                case TrainingPreparedResult.Success:
                {
                    CleanUpLoadingProgress(animated: true, endSessionState: false);
                    break;
                }
                case TrainingPreparedResult.Cancel:
                {
                    CleanUpLoadingProgress(animated: false, endSessionState: true);
                    EndTraining();
                    break;
                }
                case TrainingPreparedResult.MapError:
                {
                    Log.Warn("Ride start failure - Map error [Settings: {@Settings}]", settings);
                    CleanUpLoadingProgress(animated: false, endSessionState: true);
                    EndTraining();
                    viewController.ShowMapErrorDialog(settings);
                    break;
                }
                case TrainingPreparedResult.VideoTimeout:
                {
                    Log.Warn("Ride start failure - Video timeout [Settings: {@Settings}]", settings);
                    CleanUpLoadingProgress(animated: false, endSessionState: true);
                    EndTraining();
                    new Toast(I18n.Get("TrainingStartFailureVideoTimeout"), ToastStyle.Error)
                        .Show();
                    break;
                }
                case TrainingPreparedResult.ARTimeout:
                {
                    Log.Warn("Ride start failure - AR timeout [Settings: {@Settings}]", settings);
                    CleanUpLoadingProgress(animated: false, endSessionState: true);
                    EndTraining();
                    new Toast(I18n.Get("TrainingStartFailureARTimeout"), ToastStyle.Error)
                        .Show();
                    break;
                }
                case TrainingPreparedResult.MapTimeout:
                {
                    Log.Warn("Ride start failure - Map timeout [Settings: {@Settings}]", settings);
                    CleanUpLoadingProgress(animated: false, endSessionState: true);
                    EndTraining();
                    new Toast(I18n.Get("TrainingStartFailureMapTimeout"), ToastStyle.Error)
                        .Show();
                    break;
                }
            }
        }

        /// <summary>
        /// The null-conditional makes this a no-op when the source has already been released, for
        /// example if cancel is pressed after cleanup.
        /// </summary>
        private void CancelStart()
        {
            startCancellationTokenSource?.Cancel();
            Log.Info("Start training was canceled");
        }

        /// <summary>
        /// The order is: hide the screen, release the token source, then update the session state.
        /// With endSessionState false, the phase changes only when the current app state is
        /// training-session data still in the Loading phase.
        /// </summary>
        private void CleanUpLoadingProgress(bool animated, bool endSessionState)
        {
            viewController.HideLoadingScreen(animated);

            ReleaseStartCancellationTokenSource();

            if (endSessionState)
            {
                signalRAppStateProvider.EndTrainingSessionState();
            }
            else if (signalRAppStateProvider.AppState is AppTrainingSessionData { Phase: AppTrainingSessionPhaseType.Loading })
            {
                signalRAppStateProvider.SetTrainingSessionPhase(AppTrainingSessionPhaseType.Active);
            }
        }

        /// <summary>
        /// EndTraining undoes everything started for the training: the state machine, the caller's
        /// action (skipped when null), the activity status and energy saving. It runs both on
        /// failed starts and when the training screen closes.
        /// </summary>
        private void EndTraining()
        {
            stateMachine.EaseTraining();
            currentEndTrainingAction?.Invoke();
            userActionsManager.ExitActivityAsync().AsyncCall();
            WindowsSysCall.AllowEnergySaving();
        }
        
        /// <summary>
        /// A toggle is needed only when all three hold: not watch mode, the event is a race with
        /// drafting enabled, and the avatar has no road bike. In watch mode the check stops at the
        /// first condition and nothing is awaited.
        /// </summary>
        private async Task<bool> CheckToggleBikeNeedAsync(
            TrainingPrepareSettingsData prepareSettings,
            TrainingScreenSettings trainingScreenSettings)
        {
            var shouldToggleBike = !prepareSettings.WatchMode && 
                                   trainingScreenSettings.EventData is EventRaceDetail { Drafting: true } &&
                                   !userAvatarManager.HasRoadBike();
            if (shouldToggleBike)
            {
                // The two reasons are values of the enum switched on in LoadTrainingScreenAsync,
                // where they reach the default toast branch.
                await TrainingStartUtils.HandleMandatoryTaskAsync(
                    () => userAvatarManager.ToggleBike(),
                    TrainingStartFailureReason.EventBikeToggleNetworkError,
                    TrainingStartFailureReason.EventBikeToggleServiceError);
            }
            return shouldToggleBike;
        }
        
        /// <summary>
        /// The token is reset to None so later reads never hand out a token from a disposed source.
        /// </summary>
        private void ReleaseStartCancellationTokenSource()
        {
            Log.Info("Releasing token");

            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// The video is checked in two stages. First, a byte-size comparison deletes the file on
        /// any mismatch; for example, an expected size of 1000 against a file of 900 deletes it.
        /// Then a packet check by decoding, which runs only when FFmpeg is supported, the feature
        /// flag is on and the video is not already marked as checked.
        /// </summary>
        private async Task CheckVideoAsync(int routeId, CancellationToken token)
        {
            if (!routeVideoManager.ContainsVideoFile(routeId))
            {
                return;
            }

            RouteVideoInfo videoInfo = routeVideoManager.GetVideoInfo(routeId);

            if (videoInfo is null)
            {
                return;
            }

            string videoFilePath = routeVideoManager.GetVideoFilePath(routeId);
            FileInfo fileInfo = new FileInfo(videoFilePath);

            if (videoInfo.Size != fileInfo.Length)
            {
                var status = routeVideoManager.GetVideoDownloadStatus(routeId);
                Log.Warn("Pretraining video consistency check: Mismatch between expected file info size and real file info size [route: {RouteId}, quality: {Quality}, expected size: {VideoSize}, real size: {FileSize}, video download status: {DownloadStatus}]", videoInfo.RouteId, videoInfo.Quality, videoInfo.Size, fileInfo.Length, status);
                DeleteCorruptedVideo(routeId);
                return;
            }

            if (!SystemSupportHelper.IsFFmpegSupported ||
                !featureFlagManager.GetBool(FeatureFlag.CorruptedVideoCheck) || 
                videoInfo.Checked)
            {
                return;
            }

            Log.Info($"Checking video file for route {routeId}...");
            SXPlayerVideoChecker sxPlayerVideoChecker = new SXPlayerVideoChecker(videoFilePath);
            
            // Task.Run moves the open and the check onto a thread pool thread. The token reaches
            // only the checker, not Task.Run itself.
            var checkResult = await Task.Run(() =>
            {
                try
                {
                    TimeSpan start = Clock.Now;
                    sxPlayerVideoChecker.OpenVideo(token);
                    // The seconds since start are scaled by 1000 to log milliseconds.
                    double openMs = 1000d * Clock.SecondsSince(start);
                    Log.Info($"Video open duration: {openMs:0.0} ms");
                    
                    start = Clock.Now;
                    // Every 500th frame is checked.
                    bool isValid = sxPlayerVideoChecker.Check(seekStep: 500, ct: token);
                    double checkMs = 1000d * Clock.SecondsSince(start);
                    Log.Info($"Video check duration: {checkMs:0.0} ms");
                    
                    if (!isValid)
                    {
                        Log.Warn($"Pretraining video consistency check: Video for route {routeId} contains corrupted packet.");
                        return VideoCheckResult.Corrupted;                     
                    }
                    return VideoCheckResult.Valid;
                }
                catch (OperationCanceledException)
                {
                    Log.Info("Video file check cancelled.");
                    return VideoCheckResult.Cancelled;
                }
                catch (Exception ex)
                {
                    Log.Warn($"Pretraining video consistency check: Video for route {routeId} - {ex.Message}");
                    // Any other exception from open or check counts as corruption, so the file is
                    // deleted.
                    return VideoCheckResult.Corrupted;                     
                }
            });
            // The lambda catches every exception, so the await does not throw, and the checker is
            // disposed after each of the three outcomes.
            sxPlayerVideoChecker.Dispose();

            // Cancelled matches no case: the file is kept and not marked as checked, so the next
            // start checks it again.
            switch (checkResult)
            {
                case VideoCheckResult.Valid:
                    routeVideoManager.SetVideoChecked(routeId, value: true);
                    break;
                case VideoCheckResult.Corrupted:
                    DeleteCorruptedVideo(routeId);
                    break;
            }
        }
        
        /// <summary>
        /// The warning toast is shown only when DeleteVideo reports true.
        /// </summary>
        private void DeleteCorruptedVideo(int routeId)
        {
            Log.Info($"Deleting corrupted video for route {routeId}...");
            if (routeVideoManager.DeleteVideo(routeId))
            {
                new Toast(I18n.Training.Get("downloadedVideoPlaybackFailed", true), ToastStyle.Warning)
                    .Show();
            }
        }

        private readonly ITrainingScreenSettingsFactory trainingScreenSettingsFactory;
        private readonly ITrainingAnalyticsManager trainingAnalyticsManager;
        private readonly DeviceSetManager deviceSetManager;
        private readonly ISignalRAppStateProvider signalRAppStateProvider;
        private readonly IAppStateMachine stateMachine;
        private readonly StartTrainingCommandViewController viewController;
        private readonly ILoggingManager loggingManager;
        private readonly RouteVideoManager routeVideoManager;
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly UserStatusManager userActionsManager;
        private readonly IServerDateTimeProvider serverDateTimeProvider;
        private readonly IUserAvatarManager userAvatarManager;

        /// <summary>
        /// The caller's end action for the current start. It is replaced on each start and invoked
        /// by EndTraining.
        /// </summary>
        private Action currentEndTrainingAction;

        /// <summary>
        /// This is a copy of the source's token, passed to the awaited start steps, and it reverts
        /// to None when the source is released.
        /// </summary>
        private CancellationToken startCancellationToken;
        private CancellationTokenSource startCancellationTokenSource;

        private static readonly ILogger Log = Logger.GetLogger();

        /// <summary>
        /// These are the outcomes of the packet check: Valid marks the video as checked, Corrupted
        /// deletes it, and Cancelled leaves it untouched.
        /// </summary>
        private enum VideoCheckResult
        {
            Valid,
            Corrupted,
            Cancelled
        }
    }
}
