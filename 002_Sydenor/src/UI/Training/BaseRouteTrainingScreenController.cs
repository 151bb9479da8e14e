/*
 * Runs a route-based training screen on top of the shared training controller. It fetches services
 * from the IoC container in Awake and tunes debug performance settings in Initialize. As video, AR
 * and map are set up, it records which view is active and passes lap data to the video and AR
 * parts. Each frame it adjusts the video camera's culling mask for panoramas. It also retries
 * teleports to another rider, builds multiplayer connection settings, turns disconnects into
 * throttled toasts or an update dialog, starts the per-platform app update, and uploads a level-up
 * image composed from an AR screenshot.
 */
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Training.Settings;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Utils;
using PeldaRia.Video.SXPlayer;
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using MPCommon.Model;
using Sydenor.UI.Sys.GraphicQuality;
using UnityEngine;
using UnityEngine.Profiling;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Event.Model;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.UIToolkit.Toasts;

using static Sydenor.UI.UIToolkit.Training.TrainingScreen;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Career;
using Sydenor.Backend.Snapshots;
using Sydenor.Backend.Snapshots.Model;
using Sydenor.Backend.Updater;
using Sydenor.UI.UIToolkit.Composers;
using Sydenor.UI.Update;
using PeldaRia.Configurations;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.Workout.Content;
using PeldaRia.Utils.Threading;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.UI.Workout;

namespace Sydenor.UI.Training
{
    public abstract class BaseRouteTrainingScreenController : BaseTrainingScreenController
    {
        /// <summary>
        /// The loop in TryTeleportToUser makes at most 15 attempts 0.2 s apart, so a teleport that
        /// keeps failing gives up after about 3 seconds of waiting.
        /// </summary>
        private const int MaxTeleportAttempts = 15;
        private const float TeleportAttemptInterval = 0.2f;

        /// <summary>
        /// These only read the current settings, so they reflect whatever settings the base
        /// Initialize stored.
        /// </summary>
        protected bool IsMultiLap => settings.IsMultiLap();
        public bool IsCompetitiveMode => settings.IsCompetitiveMode();
        /// <summary>
        /// Derived screens override this with their warm-up or cool-down state, and
        /// TriggerLevelUpSnapshot reads it to skip level-up images during those phases.
        /// </summary>
        public virtual bool IsWarmUpOrCoolDownActive => false;

        /// <summary>
        /// Only SetViewMode writes this. InitVideo, InitMap, ShowMap and ShowVideo all go through
        /// it.
        /// </summary>
        public TrainingViewMode ViewMode
        {
            get;
            private set;
        }

        private AppVersionManager updater;
        protected Backend.Utils.DateTimeHelper.IServerDateTimeProvider serverTimeSync;

        protected Backend.Network.NetworkControllerWatch networkController;
        protected Backend.Kudos.KudosManager kudosManager;
        /// <summary>
        /// Starts at MinValue, so the first NetworkFailed disconnect always passes the 30-second
        /// gap check and shows its message.
        /// </summary>
        private DateTime lastNetworkDisconnectedTime = DateTime.MinValue;
        /// <summary>
        /// This is a field, not a local, so each call of TryTeleportToUser resets it to 0 before
        /// retrying.
        /// </summary>
        private int teleportAttempts;

        protected override void Awake()
        {
            base.Awake();

            serverTimeSync = IoC.Get<Backend.Utils.DateTimeHelper.IServerDateTimeProvider>();
            updater = IoC.Get<AppVersionManager>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            kudosManager = IoC.Get<KudosManager>();
        }

        public override void Initialize(TrainingScreenSettings settingsToSet, CancellationToken ct, [NotNull] Action<TrainingPreparedResult, TrainingScreen> prepareFinished)
        {
            base.Initialize(settingsToSet, ct, prepareFinished);

            // Only a debug build running a performance test lifts the frame cap and switches an
            // AvrPlayerApp video player to manual quality updates. Close turns the frame cap back
            // on in every debug build.
            if (BuildConfig.GetInstance().IsDebug && IsPerformanceTestActive)
            {
                GraphicsQualityController.SharedInstance.SetUnlimitedFps(true);

                if (video != null)
                {
                    if (video.VideoPlayer is AvrPlayerApp player)
                    {
                        player.UpdateQualityMode = AvrPlayerUpdateQualityMode.Manual;
                    }
                }
            }
        }

        /// <summary>
        /// Try to teleport to user. We can retry in future if we do not have detail we need
        /// </summary>
        /// <param name="firebaseUid"></param>
        /// <param name="teleportAction">Action that performs the teleport; if it is null, nothing is done</param>
        /// <returns></returns>
        protected IEnumerator TryTeleportToUser(string firebaseUid, Func<string, TeleportResult> teleportAction, Action<TeleportResult> teleportOutputToast = null)
        {
            if (teleportAction == null)
            {
                Log.Error("Teleport action is null.");
                yield break;
            }

            // teleportOutput keeps the last result, so if all attempts fail the toast callback
            // gets the last failure reason rather than UnknownFailure.
            teleportAttempts = 0;
            var teleportOutput = TeleportResult.UnknownFailure;
            while (teleportAttempts < MaxTeleportAttempts)
            {
                // Any result other than Success counts as a failed attempt and is retried after
                // the interval, whatever the reason.
                teleportOutput = teleportAction.Invoke(firebaseUid);
                if (teleportOutput == TeleportResult.Success)
                {
                    teleportOutputToast?.Invoke(teleportOutput);
                    yield break;
                }

                teleportAttempts++;
                yield return new WaitForSeconds(TeleportAttemptInterval);
            }

            Log.Warn("Teleport to user failed! [Attempts: {Attempts}]", teleportAttempts);
            teleportOutputToast?.Invoke(teleportOutput);
        }

        public override void Close()
        {
            base.Close();

            // Runs in any debug build, whether or not the performance test had turned unlimited
            // FPS on in Initialize.
            if (BuildConfig.GetInstance().IsDebug)
            {
                GraphicsQualityController.SharedInstance.SetUnlimitedFps(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // networkController is disposed only here, after the base teardown. It stays null
            // unless a derived class creates it.
            networkController?.Dispose();
        }

        protected override void InitVideo()
        {
            base.InitVideo();

            // The view mode and lap markers apply only when the base InitVideo actually produced a
            // video. Whichever of InitVideo and InitMap runs later leaves its mode in ViewMode.
            if (video != null)
            {
                SetViewMode(TrainingViewMode.Video);

                if (IsMultiLap)
                {
                    // IsMultiLap comes from settings, and this line reads EventData.Laps and the
                    // route's lap distance. The same pair goes to the AR controller in InitAR, so
                    // both views mark the same laps.
                    video.SetMultiLap(settings.EventData.Laps, settings.Route.RouteOverview.LapDistanceMeters);
                }
            }
        }

        protected override void InitAR()
        {
            base.InitAR();

            if (arController != null)
            {
                arController.ActivityTrainingType = settings.ActivityTrainingType;
                // A race counts as online only when there is event data and no group ride. Either
                // a group ride or an event with no data turns it off.
                arController.OnlineRaceMode = settings.EventData != null && settings.GroupRide == null;
                // The leader comes from the group ride if there is one, otherwise from the event
                // data when it is an EventGroupRideDetail. Otherwise it is null.
                arController.GroupLeaderFirebaseUid = settings.GroupRide?.LeaderId ?? (settings.EventData as EventGroupRideDetail)?.LeaderId;
                
                if (settings.EventData == null)
                {
                    // Idle animations are locked only for trainings with no event attached.
                    arController.LockIdleAnimations = true;
                }

                if (IsMultiLap)
                {
                    arController.SetMultiLap(settings.EventData.Laps, settings.Route.RouteOverview.LapDistanceMeters);
                }
            }
        }

        protected override void InitMap()
        {
            base.InitMap();
            SetViewMode(TrainingViewMode.Map);
        }

        protected override void Update()
        {
            base.Update();
            // Runs every frame after the base update, so the camera mask follows the panorama
            // choice as soon as it changes.
            CheckPanoramaViewMode();
        }

        /// <summary>
        /// Init NetworkControllerSetting to prepare <see cref="NetworkController"/> 
        /// </summary>
        /// <returns></returns>
        protected NetworkControllerSetting GetNetworkControllerSettings(MultiplayerServerInfo serverInfo)
        {
            // The client id joins the platform and the app version with "//". The forced male and
            // female presets take the event's value first and fall back to the group ride's.
            var result =  new NetworkControllerSetting
            {
                Trajectory = trajectory,
                RouteMaxSpeed = brakingController,
                RouteId = RouteData.Id,
                MpClientAppId = $"{PlatformMethods.GetPlatform()}//{Application.version}",
                MpEndPointUrl = serverInfo.ConnectionString,
                ConnectionLimitation = serverInfo.ConnectionLimitation,
                TrainingSessionId = settings.SessionId.ToString(),
                ForceMalePresetId = settings.EventData?.ForcePresetMaleId ?? settings.GroupRide?.ForcePresetMaleId,
                ForceFemalePresetId = settings.EventData?.ForcePresetFemaleId ?? settings.GroupRide?.ForcePresetFemaleId,
            };
            return result;
        }

        /// <summary>
        /// A training shows either its video or its map, so each mode is taken only where the
        /// training has it.
        /// </summary>
        public void ShowMap()
        {
            if (trainingMapController != null)
                SetViewMode(TrainingViewMode.Map);
        }

        public void ShowVideo()
        {
            if (video != null)
                SetViewMode(TrainingViewMode.Video);
        }

        public void SetVideoControlMode(VideoControlMode mode) => arController?.SetVideoControlMode(mode);

        /// <summary>
        /// Set the view mode for the training view
        /// </summary>
        private void SetViewMode(TrainingViewMode value)
        {
            // Assigning the same mode again is ignored.
            if (value == ViewMode)
            {
                return;
            }

            ViewMode = value;
        }

        /// <summary>
        /// If no video panorama is selected, it checks for a video panorama path and sets the camera layer accordingly
        /// </summary>
        private void CheckPanoramaViewMode()
        {
            // With no AR controller, or no video, the camera mask is left as it is.
            if (arController == null)
            {
                return;
            }

            if (video != null)
            {
                if (arController.SelectedPanorama != null)
                {
                    // A mask of 0 makes the video camera render no layers while a panorama is
                    // selected. Without a panorama it renders only the fixed layer mask below.
                    video.UnityCamera.cullingMask = 0;
                } 
                else
                {
                    video.UnityCamera.cullingMask = 512;
                }
            }
        }

        #region Toasts

        protected virtual void NetworkController_ConnectionStateChanged(ConnectionStateChangeEventArgs state)
        {
            // log error
            if (state.ShouldLogStateChange())
            {
                Log.Warn("Network connection refused reason:{DisconnectedReason}", state.DisconnectedReason);
            }
            
            // Every state change can be logged, but only disconnects go on to show a message.
            if (state.ConnectionState != ConnectionStateType.Disconnected)
            {
                return;
            }
            
            switch (state.DisconnectedReason)
            {
                case DisconnectedReasonType.SignalRServerFailed:
                {
                    // In competitive mode a server failure shows the update-required dialog
                    // instead of a toast. If the screen is not a RouteTrainingScreen, nothing is
                    // shown.
                    if (IsCompetitiveMode)
                    {
                        (screen as RouteTrainingScreen)?.ShowUpdateRequiredDialog();
                    }
                    else
                    {
                        UIMpClientStateHelper.ShowMpClientStateMessage(state);
                    }

                    break;
                }
                case DisconnectedReasonType.NetworkFailed:
                {
                    var timeFromPrevious = DateTime.UtcNow.Subtract(lastNetworkDisconnectedTime);
                    // Network-failure toasts are throttled to one per 30 s, and the timestamp
                    // moves only when a toast is shown. For example, failures at 0 s, 20 s and 45
                    // s show toasts at 0 s and 45 s.
                    if (timeFromPrevious.TotalSeconds > 30)
                    {
                        UIMpClientStateHelper.ShowMpClientStateMessage(state);
                        lastNetworkDisconnectedTime = DateTime.UtcNow;
                    }

                    break;
                }
                default:
                {
                    if (state.ShouldShowToastNotification())
                    {
                        UIMpClientStateHelper.ShowMpClientStateMessage(state);
                    }

                    break;
                }
            }
        }
        #endregion

        public void UpdateApp()
        {
            // The training screen is closed before any platform branch runs. On platforms that
            // match none of the branches, closing is all that happens.
            Close();
            if (Platform.IsDesktop)
            {
                Screens.Push(UIRect.Create<UpdateScreen>());
                updater.UpdateApp();
            }
            else if (Platform.IsAndroid)
            {
                HandleAndroidUpdate(updater.UpdateInfo);
            }
            else if (Platform.IsIos || Platform.IsTvOs)
            {
                HandleIOsTvOsUpdate(updater.UpdateInfo);
            }
        }

        private void HandleAndroidUpdate(VersionUpdateInfo updateInfo)
        {
            // updateInfo may be null, in which case a null market URL is passed on and the fixed
            // store link serves as the fallback.
            OpenMarketWithFallback(updateInfo?.Url, "https://links.example/googleplay", "Unable to navigate to update page");
        }

        private void HandleIOsTvOsUpdate(VersionUpdateInfo updateInfo)
        {
            OpenMarketWithFallback(updateInfo?.Url, "https://links.example/appstore", "Unable to navigate to update page");
        }

        private static void OpenMarketWithFallback(string marketUrl, string fallbackUrl, string exceptionMessage)
        {
            try
            {
                // Any exception from opening the market URL falls through to the fallback link.
                // Only if that also throws does the user see an error toast and a warning get
                // logged.
                Application.OpenURL(marketUrl);
            }
            catch (Exception)
            {
                try
                {
                    Application.OpenURL(fallbackUrl);
                }
                catch (Exception)
                {
                    new Toast(exceptionMessage, ToastStyle.Error).Show();
                    Log.Warn("Unable to navigate to store nor web");
                }
            }
        }

        protected override async Task TriggerLevelUpSnapshot(CareerLevelChange levelChangedInfo)
        {
            if (levelChangedInfo == null)
            {
                return;
            }

            // A level-up image needs an AR view without a selected panorama, because the
            // screenshot is taken from the AR controller.
            if (arController == null || arController.SelectedPanorama != null)
            {
                return;
            }

            if (IsWarmUpOrCoolDownActive)
            {
                return;
            }

            var screenshot = screenshotMaker.TakeScreenshot(arController);
            if (screenshot == null)
            {
                return;
            }

            var composer = UitkScreensManager.Instance.InstantiateComposer<LevelUpComposer>();
            // The composer overlays the new level's view model, looked up by NewLevelIndex, onto
            // the screenshot. A null result stops the upload.
            var composerTex = await composer.CreateImage(screenshot, careerManager.GetLeveViewModelByIndex(levelChangedInfo.NewLevelIndex));
            
            if (composerTex == null)
                return;

            var snapshotInfo = SnapshotImageInfo.CreateLevelUpImage(composerTex, training.TrainingSessionId);
            // The upload is started without being awaited, so this method returns before the image
            // is uploaded.
            snapshotManager.UploadAccomplishmentImage(snapshotInfo).AsyncCall();
        }
    }
}
