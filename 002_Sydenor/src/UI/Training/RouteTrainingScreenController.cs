/*
 * Runs a route ride screen on top of the base route training controller. Initialize builds the
 * splits, segments and climbs controllers, sets up the screen, adds bot and virtual riders, and
 * then connects multiplayer. Inside base initialization, InitTraining chooses an online race,
 * group ride or plain route training. OnPrepared chooses among the teleport dialog, warm-up and an
 * immediate start. DoStartTraining runs a countdown and then StartTrainingInternal. Update drives
 * network, riders, training, warm-up and cool-down every frame. The non-null warmUp and coolDown
 * fields mark those phases, and companion-app and messenger messages reach the controller through
 * the IHandle implementations.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Threading.Tasks;
using Caliburn.Micro;
using UnityEngine;
using PeldaRia.Configurations;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Performance;
using PeldaRia.Utils.Threading;
using Sydenor.Backend;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Multiplayer.Message;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.RouteClimbs.Model;
using Sydenor.Backend.Route.RouteSegments;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Snapshots;
using Sydenor.Backend.Snapshots.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Training.Monitoring;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Route.RouteSegments;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Basic;
using Sydenor.UI.Training.Analytics;
using Sydenor.UI.Training.Climbs;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.Monitoring;
using Sydenor.UI.Training.PacePartnerRiders;
using Sydenor.UI.Training.RouteSegments;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Training.TestRiders;
using Sydenor.UI.Training.TutorialRiders;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Composers;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using Sydenor.UI.Utils;
using PersonalRecordItem = Sydenor.Backend.PersonalRecords.Model.PersonalRecordItem;
using UnitSystem = PeldaRia.Utils.Units.UnitSystem;
using RouteSegmentResult = Sydenor.Backend.Training.Route.RouteSegments.RouteSegmentResult;
using MPCommon.Loggers;
using MPCommon.Messages;
using MPCommon.Model;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Adds event warm-up and cool-down phases, multiplayer connections, pace partner, ghost and
    /// tutorial riders, teleporting and companion-app commands to the base route controller. The
    /// phase state lives in the warmUp and coolDown fields, and the pending-start state lives in
    /// needsStartTraining.
    /// </summary>
    public class RouteTrainingScreenController :
        BaseRouteTrainingScreenController,
        IRouteActivityAnalyticsData,
        IHandle<UserBannedMessage>,
        IHandle<TimeToEventStartUpdatedMessage>,
        IHandle<CompAppActionMessage>,
        IHandle<CompAppActionMessage<int>>,
        IHandle<CompAppActionMessage<CompAppPacePartnerAdjustAction>>,
        IHandle<CompAppActionMessage<CompAppChangePositionData>>,
        IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        /// <summary>
        /// Countdown length for non-competitive rides. Competitive rides count down from
        /// SecondsToStart instead (see DoStartTraining).
        /// </summary>
        private const int RouteCountDownTimeSeconds = 3;
        /// <summary>
        /// Threshold compared directly with networkController.ClientLatency in CheckNetworkLatency,
        /// so it uses the same units as ClientLatency.
        /// </summary>
        private const int MaxClientLatency = 600;
        /// <summary>
        /// The over-limit counter must exceed this value before the latency toast appears. Checks
        /// run at most once a second, so eleven straight high readings trigger one toast.
        /// </summary>
        private const int LatencyWarningDisplayInterval = 10;
        /// <summary>
        /// A teleport target closer than this to the main rider's RouteDistance is rejected with
        /// RiderTooClose, unless the teleport is forced.
        /// </summary>
        private const int SkipToRiderDistanceLimit = 50;
        /// <summary>
        /// A target rider within this distance of Route.Length is rejected with RiderAtFinish. This
        /// check runs before the too-close check.
        /// </summary>
        private const int SkipToRiderDistanceLimitFromFinish = 100;
        /// <summary>
        /// Delay in seconds before the reality-level toast when a warm-up starts. The main training
        /// start shows the toast with no delay.
        /// </summary>
        private const int RealityLevelWarningToastDelaySeconds = 2;
        /// <summary>
        /// UpdateOnlineRaceTimeSync restarts server time sync once the current sync expires in less
        /// than this span.
        /// </summary>
        private static readonly TimeSpan SyncTimeRefreshTrigger = TimeSpan.FromMinutes(10.0);

        /// <summary>
        /// DateTime ticks of the last latency check, used to throttle checks to one per second. It
        /// starts at zero, so the first check runs at once.
        /// </summary>
        private long lastLatencyCheckTimestamp;
        /// <summary>
        /// Counts consecutive over-limit latency checks. A normal reading or a shown toast resets
        /// it to zero.
        /// </summary>
        private int latencyOverMaximumCounter;
        private IRouteManager routeManager;
        private DeviceSetManager deviceSetManager;
        private ITrainingNetworkMonitoring trainingNetworkMonitoring;
        private IAvatarInfoManager avatarInfoManager;
        private IAssetInstanceManager assetInstanceManager;
        private IUserAvatarManager userAvatarManager;
        private ITrainingAnalyticsManager trainingAnalyticsManager;
        private IPanoramaUsedEventDataCollector panoramaUsedEventDataCollector;
        private IMetricManager metricManager;
        private IBuildConfig buildConfig;
        private bool resumeTrainingOnForeground;
        /// <summary>
        /// Non-null only while the warm-up phase runs. StartWarmUp sets it and TryCompleteWarmUp
        /// clears it. InWarmup and the Update loop read it.
        /// </summary>
        private WarmupTraining? warmUp;
        /// <summary>
        /// Non-null only while the cool-down phase runs. StartCoolDown sets it and
        /// TryCompleteCoolDown clears it.
        /// </summary>
        private CooldownTraining? coolDown;
        private Backend.Onboarding.IOnboardingManager onboardingManager;
        private IMpLogger mpLogger;
        private SplitsController splitsController;
        /// <summary>
        /// Time.time captured in Start. It is the reference point for GetPowerAvailableRatio.
        /// </summary>
        private float startTime;
        /// <summary>
        /// Seconds of telemetry with a non-NaN power value, added up in UpdateTelemetry.
        /// </summary>
        private float powerAvailableTime;
        /// <summary>
        /// Once true, ChangeMainRiderPosition moves the rider straight away and shows no
        /// confirmation. SkipToRiderOptions, SetMainRiderRouteDistance and ResumeFromSavedPosition
        /// set it.
        /// </summary>
        private bool didUserAlreadyUsedTeleport;
        /// <summary>
        /// Makes sure the continue-from-last-position dialog is set up at most once for this
        /// controller.
        /// </summary>
        private bool wasUserAlreadyAskedToTeleportToLastPosition;
        /// <summary>
        /// Distance waiting for teleport confirmation. OnCloseTeleportDialog consumes it and clears
        /// it, whether the answer comes from the screen or from the companion app.
        /// </summary>
        private double? pendingTeleportDistance;
        private bool isWarmupEnabled;
        private bool isCooldownEnabled;
        private RouteSegmentsController? routeSegmentsController;
        private RouteClimbsController? routeClimbsController;
        private TutorialRidersController? tutorialRidersController;
        private PacePartnerRidersController? pacePartnerRidersController;
        private IGhostRidersController? ghostRidersController;
        public PacePartnerManager? PacePartnerManager => pacePartnerManager;
        private PacePartnerManager? pacePartnerManager;
        /// <summary>
        /// Countdown pushed by the server. Together with the timestamp below, MillisecondsToStart
        /// uses it in preference to the event start time.
        /// </summary>
        private int? serverMillisecondsToStart;
        private DateTime? serverMillisecondsToStartUpdateTimestamp;
        /// <summary>
        /// When both an online race and a group ride are present, the race wins.
        /// </summary>
        private EventDetail? EventData => (EventDetail?) OnlineRace ?? GroupRide;

        private IRouteTrainingScreen? Screen => screen as IRouteTrainingScreen;

        public RouteTraining? Training => training as RouteTraining;

        private EventRaceDetail? OnlineRace => settings.EventData as EventRaceDetail;
        private EventGroupRideDetail? GroupRide => settings.GroupRide;
        private GroupRideTraining? GroupRideTraining => training as GroupRideTraining;

        public TutorialRidersController? TutorialRidersController => tutorialRidersController;

        public bool IsClassicRide => settings.IsClassicRide();
        public bool IsRace => settings.IsRace();
        public bool IsGroupRide => settings.IsGroupRide();
        public bool IsPauseAllowed => settings.CanPause();
        public bool TutorialMode => settings.ActivityTrainingType == ActivityTrainingType.Tutorial;

        private bool InWarmup => warmUp != null;
        private bool InCooldown => coolDown != null;
        public override bool IsWarmUpOrCoolDownActive => InWarmup || InCooldown;

        protected override bool AllowsTrainingAutoStart => settings.CanAutoStart();

        private bool needsUpdateRidersList;
        private bool needsStartTraining;
        /// <summary>
        /// Throws NullReferenceException if read before the training exists, because Training is
        /// dereferenced directly.
        /// </summary>
        public (double, double, double) CareerInfoDebugValues => (Training!.MainRider.EstimatedFtp,
            Training.MainRider.CareerFtp, Training.MainRider.CareerIntensityFactor);

        public bool DraftingEnabled => settings.IsDraftingEnabled(userSettingsManager);

        /// <summary>
        /// Is pace partners edit allowed.
        /// True if route has pace partners.
        /// </summary>
        public bool PacePartnerEditAllowed => (pacePartnerRidersController?.PacePartnerCount ?? 0) > 0;
        
        /// <summary>
        /// True if user has never shown config panel.
        /// </summary>
        public bool ShouldShowPacePartnerEditNewIndicator => PacePartnerEditAllowed
                                                              && !userSettingsManager.GetRemoteSettings().IsFlagTrue("pace-partners-in-ride-discovered");

        /// <summary>
        /// True only in a magnet-mode group ride where the local rider is not the leader and the
        /// training is a GroupRideTraining. NetworkController_OnRiderRemoved uses it to detect that
        /// the leader has finished.
        /// </summary>
        private bool UseMagnetMode => GroupRide?.Mode == GroupRideMode.Magnet
                                      && !GroupRide.LeaderId.Equals(Training?.MainRider?.FirebaseUid)
                                      && GroupRideTraining != null;

        /// <summary>
        /// Is NaN when there is neither a server countdown nor event data. Every comparison with
        /// NaN is false, so the warm-up and countdown thresholds that use it never fire in that
        /// case.
        /// </summary>
        public double SecondsToStart => MillisecondsToStart / 1000.0;

        private double MillisecondsToStart
        {
            get
            {
                // The server countdown is extrapolated with synced server time. For example, a
                // value of 30000 ms received 2000 ms ago gives 28000 ms.
                if (serverMillisecondsToStart != null && serverMillisecondsToStartUpdateTimestamp != null)
                {
                    double timeDeltaMilliseconds =
                        (serverTimeSync.ServerTimeUtc - serverMillisecondsToStartUpdateTimestamp.Value).TotalMilliseconds;
                    return serverMillisecondsToStart.Value - timeDeltaMilliseconds;
                }

                // Falls back to the event start time minus the current synced server time. This is
                // negative once the start has passed.
                return EventData == null ? double.NaN : (EventData.StartTimeUtc - serverTimeSync.ServerTimeUtc).TotalMilliseconds;
            }
        }

        private Guid TrainingSessionId { get; set; }

        public Func<bool>? CurrentlyDraggingPlayerPositionFunc { get; set; }

        public override RideScreenVariant RideScreenVariant => TutorialMode ? RideScreenVariant.Tutorial : RideScreenVariant.Route;

        /// <summary>
        /// Resolves the services used later. Initialize and the per-frame code dereference these
        /// fields without null checks, so they rely on this having run.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("training");

            deviceSetManager = IoC.Get<DeviceSetManager>();
            onboardingManager = IoC.Get<Backend.Onboarding.IOnboardingManager>();

            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();

            routeManager = IoC.Get<IRouteManager>();
            trainingAnalyticsManager = IoC.Get<ITrainingAnalyticsManager>();
            mpLogger = IoC.Get<IMpLogger>();
            // Created here, not resolved from IoC, because it wraps the base class's
            // analyticEventManager.
            panoramaUsedEventDataCollector = new BasicPanoramaUsedEventDataCollector(analyticEventManager);
            metricManager = IoC.Get<IMetricManager>();
            buildConfig = IoC.Get<IBuildConfig>();
        }

        private void Start()
        {
            startTime = Time.time;
            // Tutorial completion is saved when the screen starts, not when the ride ends.
            if (TutorialMode)
                onboardingManager.SaveRideTutorialCompleted();
        }

        protected override void OnPrepared()
        {
            base.OnPrepared();
            // Competitive events start from the server clock, so here the teleport and
            // continue-position dialogs are not offered.
            if (IsCompetitiveMode)
            {
                // If the server has already confirmed the finish, nothing starts, and the ban
                // check below is skipped as well.
                if (networkController?.MultiplayerClientDataManager?.IsFinishStatusConfirmed == true)
                {
                    return;
                }

                // While the start is still in the future the rider warms up, and UpdateWarmup
                // calls StartTraining at three seconds or less. If the start has passed, or the
                // value is NaN, the training starts immediately.
                if (MillisecondsToStart > 0)
                {
                    StartWarmUp();
                }
                else
                {
                    StartTraining();
                }
            }
            else
            {
                // The teleport-to-friend dialog takes precedence. Returning here skips the
                // warm-up, the continue dialog and the ban check.
                var teleportDialogShown = TryTriggerTeleportToFriendDialog();
                if (teleportDialogShown)
                {
                    return;
                }

                if (isWarmupEnabled)
                {
                    StartWarmUp();
                }
                else
                {
                    // Without a warm-up, the continue-from-last-position offer is made now. With a
                    // warm-up, TryCompleteWarmUp makes the offer when the warm-up ends.
                    TryTriggerContinueFromLastPositionDialog();
                }
            }

            CheckIfMainRiderIsBanned();
        }

        protected override void InitTrainingAsyncDataProvider()
        {
            // The callback pushes freshly loaded segment data into the segments controller. It
            // does nothing if the route has no segments controller.
            trainingAsyncDataProvider = new TrainingAsyncDataProvider(settings,
                () => { routeSegmentsController?.UpdateSegmentsEfforts(trainingAsyncDataProvider!.RouteSegments); });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            routeSegmentsController?.OnDestroy();
        }

        public override void Initialize(TrainingScreenSettings settingsToSet, CancellationToken ct, Action<TrainingPreparedResult, TrainingScreen> prepareFinished)
        {
            // The session id and the warm-up and cool-down flags are fixed before base.Initialize.
            // Training is dereferenced right after that call, so the training must already exist
            // by then.
            TrainingSessionId = settingsToSet.SessionId;

            isWarmupEnabled = settingsToSet.IsWarmupEnabled(userSettingsManager);
            isCooldownEnabled = settingsToSet.IsCooldownEnabled(userSettingsManager);

            base.Initialize(settingsToSet, ct, prepareFinished);
            
            // Splits are created before the screen init and before SetMultiplayer, because both
            // use splitsController without a null check.
            splitsController = gameObject.AddComponent<SplitsController>();
            splitsController.Initialize(RouteData!, settingsToSet, Training!, userSettingsManager, signalRAppStateProvider);
            InitRouteSegmentsController();
            InitRouteClimbsController();

            // The segments and climbs controllers may be null here when the route has none.
            Screen!.Init(settingsToSet, updateResolver, trainingCareerSessions, careerManager,
                routeSegmentsController, routeClimbsController, customizationManager, reverseTrialController, splitsController, arController, kudosManager, userSettingsManager, routeManager,
                deviceSetManager);

            InitGhostRidersController();
            InitPacePartnerRidersController();
            InitTutorialRidersController();

            InitVirtualPartners();

            InitVirtualLeader();

            // Multiplayer is connected last because the race network controller needs the finished
            // splits array and the training.
            SetMultiplayer(settingsToSet.MultiplayerServerInfo);
            
            playbackHelper = new TrainingPlaybackHelper(video, arController);
            kudosManager.SetNewSession(networkController);
        }

        private RideNextRecommendationViewModel? GetRideNext()
        {
            // May be null if the async data have not produced a recommendation. ShowRideNext then
            // closes the screen instead.
            var viewModel = trainingAsyncDataProvider!.RideNext;
            viewModel?.SetTrainingInfo(Training!);
            return viewModel;
        }

        public void RideRouteAgain()
        {
            // Re-rides the current route by id, using the same start path as RideNextRoute.
            var rideNextSettings = TrainingPrepareSettingsData.CreateRide(settings.Route.RouteOverview.Id, true);
            StartNextRide(rideNextSettings);
        }

        public void RideNextRoute(int routeId)
        {
            var rideNextSettings = TrainingPrepareSettingsData.CreateRide(routeId, true);
            StartNextRide(rideNextSettings);
        }

        public void RideNextWorkout(int workoutId, int routeId)
        {
            var rideNextSettings = TrainingPrepareSettingsData.CreateWorkout(workoutId, routeId, true);
            StartNextRide(rideNextSettings);
        }

        /// <summary>
        /// Ends the current ride and queues a new one. rideNextStarted is set before Close, so
        /// Close skips the new-FTP dialog and the activity completion learns that a next ride
        /// follows.
        /// </summary>
        private void StartNextRide(TrainingPrepareSettingsData rideNextSettings)
        {
            if (rideNextSettings == null)
                throw new ArgumentException("rideNextSettings is required for starting next ride");
            
            rideNextStarted = true;

            FinishTraining();
            Close();

            // The start command is dispatched only if settings is not null.
            if (settings is null == false)
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(rideNextSettings));
            }
        }

        protected override void InitTraining()
        {
            // The performance-test component is only added in debug builds.
            if (buildConfig.IsDebug && IsPerformanceTestActive)
            {
                performanceTestController = gameObject.AddComponent<PerformanceTestController>();
                performanceTestController.Initialize(RouteData!.Id, buildConfig, trainingFrameRateMonitoring);
            }

            // The training type follows the same precedence as EventData: race first, then group
            // ride, then a plain route training.
            if (OnlineRace != null)
                training = trainingManager.CreateOnlineRaceTraining(RouteData!, trajectory!, OnlineRace, TrainingSessionId);
            else if (GroupRide != null)
                training = trainingManager.CreateGroupRideTraining(RouteData!, trajectory!, GroupRide, TrainingSessionId);
            else
                training = trainingManager.CreateRouteTraining(RouteData!, trajectory!, settings.ActivityTrainingType, TrainingSessionId);

            TrySetRealityLevel(userSettingsRemote.RealityLevel);
            Training!.DraftingEnabled = DraftingEnabled;
            // These subscriptions are removed again in DoFinishTraining.
            Training.RiderAdded += Training_RiderAdded;
            Training.RiderRemoved += Training_RiderRemoved;

            // Riders that existed before the subscription are registered by hand, because
            // RiderAdded only reports riders added later.
            foreach (var rider in Training.AllRiders)
            {
                updateResolver.AddRider(rider);
            }
        }

        protected override void InitMovingChecker()
        {
            // A two-second window decides the moving state, and changes go to OnMovingChanged.
            movingChecker = new MovingChecker(Training!.MainRider, deviceSetManager, TimeSpan.FromSeconds(2))
            {
                ActivityChangedAction = OnMovingChanged
            };
        }

        protected override void InitVideo()
        {
            base.InitVideo();
            if (video != null)
            {
                video.Rider = Training?.MainRider;
            }
        }

        protected override void InitMap()
        {
            base.InitMap();
            if (trainingMapController != null)
            {
                trainingMapController.InitTraining(Training!, settings.Friends, settings.GroupRide?.LeaderId);
            }
        }
        
        /// <summary>
        /// Each guard leaves the controller null. It is only built once, only when bot partners are
        /// allowed, outside performance tests and when an AR controller exists.
        /// </summary>
        private void InitGhostRidersController()
        {
            if (ghostRidersController != null) return;
            if (!settings.AllowsInRideBotPartners()) return;
            if (IsPerformanceTestActive) return;
            if (arController == null) return;

            ghostRidersController = new GhostRidersController(Training!);
        }
        
        private void InitTutorialRidersController()
        {
            if (tutorialRidersController != null) return;
            if (!TutorialMode) return;

            tutorialRidersController = new TutorialRidersController(Training!);
        }
        
        /// <summary>
        /// The controller is assigned synchronously. The manager loads pace partners
        /// asynchronously, so pacePartnerManager exists before its data are loaded.
        /// </summary>
        private async void InitPacePartnerRidersController()
        {
            if (pacePartnerRidersController != null) return;
            if (!settings.AllowsInRideBotPartners()) return;
            if (arController == null) return;

            pacePartnerRidersController = new PacePartnerRidersController(Training!, settings);

            pacePartnerManager = new PacePartnerManager(Training!.RouteId, true);
            await pacePartnerManager.LoadPacePartners();
        }

        protected override void InitTestRidersController()
        {
            // Test riders need the feature flag and an AR controller, and never appear in tutorial
            // mode.
            if (!featureFlagManager!.CanUseTestRiders() || TutorialMode) return;
            if (testRidersController != null) return;
            if (arController == null) return;

            testRidersController = new RouteTestRidersController(training!, userSettingsLocal);
        }
        

        /// <summary>
        /// Requires the settings to allow segments and at least one segment. Otherwise
        /// routeSegmentsController stays null, and every user checks for that.
        /// </summary>
        private void InitRouteSegmentsController()
        {
            if (routeSegmentsController != null) return;
            if (!settings.CanHaveRouteSegments()) return;
            if (settings.Segments == null) return;
            if (settings.Segments.IsNullOrEmpty()) return;

            routeSegmentsController = new RouteSegmentsController(Training!, settings.Segments, userSettingsManager, messenger, routeManager, featureFlagManager);

            // The celebration counts as an accomplishment only when segments are visible and the
            // result beat the best or the personal record. A screenshot is attempted either way.
            routeSegmentsController.OnSegmentFinished += (RouteSegment s, RouteSegmentResult segmentResult) =>
            {
                bool hasAccomplishment = routeSegmentsController.CanShowRouteSegments &&
                                         (segmentResult.OvercomeBest || segmentResult.OvercomePr);
                arController?.TriggerRouteSegmentCelebration(hasAccomplishment);
                TriggerRouteSegmentAccomplishmentScreenshot(s.Id);
            };
            // A confirmed accomplishment composes and uploads an image from the pending
            // screenshot. Otherwise the pending screenshot for that segment is destroyed.
            routeSegmentsController.OnSegmentAccomplishments = (segment, accomplished) =>
            {
                if (accomplished)
                {
                    SafeAsyncCallExtension.AsyncCall(TriggerRouteSegmentAccomplishmentSnapshot(segment));
                }
                else
                {
                    ClearRouteSegmentAccomplishmentScreenshot(segment.Segment.Id);
                }
            };

            // The AR controller is dereferenced without a check here.
            arController!.SetRouteSegments(routeSegmentsController);
        }

        private void InitRouteClimbsController()
        {
            if (routeClimbsController != null) return;
            if (settings.Climbs == null) return;
            if (settings.Climbs.IsNullOrEmpty()) return;

            routeClimbsController = new RouteClimbsController(Training!, settings.Climbs, messenger, routeManager);
        }

        /// <summary>
        /// The exclusion set is rebuilt on every call, so segment riders never give a drafting
        /// benefit, even as riders come and go.
        /// </summary>
        protected override void UpdateDrafting()
        {
            if (!DraftingEnabled) return;

            draftingController?.ExcludedRiderIds.Clear();
            foreach (var segRider in Training!.SegmentRiders.Values)
            {
                draftingController?.ExcludedRiderIds.Add(segRider.Id);
            }

            // Drafting is evaluated with the route slope at the main rider's current distance and
            // its current speed.
            draftingController?.Update(Training.Route.GetSlope(Training.MainRider.RouteDistance), Training.MainRider.Speed, arController);
        }

        /// <summary>
        /// Builds the group ride's virtual leader. It first tries the avatar of the real user named
        /// by FirebaseUId. If none is found, it falls back to a gender preset tinted with the main
        /// rider's body colour. A forced preset from the event or group ride then overrides either
        /// result.
        /// </summary>
        private async void InitVirtualLeader()
        {
            if (settings.CanHaveVirtualLeader() && GroupRide?.VirtualLeaderSetting is { } virtualLeaderSettings)
            {
                UserAvatarSetup? avatarSetup = null;
                if (!String.IsNullOrEmpty(virtualLeaderSettings.FirebaseUId))
                {
                    avatarSetup = await GetRealRiderSetup(virtualLeaderSettings.FirebaseUId);
                }

                if (avatarSetup == null)
                {
                    var preset = assetInstanceManager.GetPresetData(VirtualRider.GetAvatarPreset(virtualLeaderSettings.Gender));
                    avatarSetup = new UserAvatarSetupBuilder().WithPreset(preset).Build();

                    var body = Training?.MainRider?.AvatarSetup?.Parts?.FirstOrDefault(x => x.Category == "body")?.Color;
                    avatarSetup.OverrideColors(body);
                }

                // For each gender, the forced preset id from EventData takes precedence over the
                // one from the group ride.
                var forcePresetId = virtualLeaderSettings.Gender == Backend.User.UserGender.Female
                    ? settings.EventData?.ForcePresetFemaleId ?? settings.GroupRide?.ForcePresetFemaleId
                    : settings.EventData?.ForcePresetMaleId ?? settings.GroupRide?.ForcePresetMaleId;

                if (forcePresetId != null)
                {
                    avatarSetup = assetInstanceManager.ApplyForcedPreset(avatarSetup, (int)forcePresetId);
                }

                virtualLeaderSettings.AvatarSetup = avatarSetup;
                virtualLeaderSettings.Route = Training!.Route;
                var virtualLeader = new VirtualRider(virtualLeaderSettings);
                Training.AddVirtualRider(virtualLeader);
            }
        }

        private void InitVirtualPartners()
        {
            if (!settings.AllowsInRideBotPartners()) return;
            if (settings.VirtualPartners == null || settings.VirtualPartners.Count == 0) return;

            // Select is lazy. The riders are created during the foreach below, once per configured
            // partner.
            var virtualPartners = settings.VirtualPartners.Select(
                vp => VirtualPartnerRidersFactory.CreateRider(vp, Training!.Route, assetInstanceManager));

            foreach (var virtualPartner in virtualPartners)
            {
                Training!.AddVirtualRider(virtualPartner);
            }
        }

        private async Task<UserAvatarSetup?> GetRealRiderSetup(string firebaseUid)
        {
            return await avatarInfoManager.GetAnyUserAvatarSetupAsync(firebaseUid);
        }

        public bool SkipToRider(string firebaseUid, bool forceTeleport = false)
        {
            return SkipToRiderOptions(firebaseUid, forceTeleport) == TeleportResult.Success;
        }

        /// <summary>
        /// Checks run in this order: unknown rider, rider near the finish, rider too close. For
        /// example, on a 10000 m route a target at 9950 gives RiderAtFinish. With the main rider at
        /// 1000 and the target at 1030, an unforced call gives RiderTooClose.
        /// </summary>
        private TeleportResult SkipToRiderOptions(string firebaseUid, bool forceTeleport = false)
        {
            var rider = Training!.AllRiders.FirstOrDefault(r => r.FirebaseUid == firebaseUid);
            if (rider == null)
            {
                return TeleportResult.UnknownFailure;
            }

            if (Math.Abs(Training.Route.Length - rider.RouteDistance) < SkipToRiderDistanceLimitFromFinish)
            {
                return TeleportResult.RiderAtFinish;
            }

            if (!forceTeleport && Math.Abs(Training.MainRider.RouteDistance - rider.RouteDistance) < SkipToRiderDistanceLimit)
            {
                return TeleportResult.RiderTooClose;
            }

            didUserAlreadyUsedTeleport = true;
            // On success the main rider takes exactly the target's route distance.
            Training.MainRider.RouteDistance = rider.RouteDistance;
            
            return TeleportResult.Success;
        }

        private void SetMultiplayer(MultiplayerServerInfo? serverInfo)
        {
            // Tutorial and creator-preview rides never connect to multiplayer.
            if (TutorialMode || training.TrainingType == ActivityTrainingType.CreatorPreview) return;

            // Without server info a warning toast is shown and networkController stays null. Later
            // code checks it for null.
            if (serverInfo == null)
            {
                var t = new Toast(I18n.Other.Get("netMultiplayerInitializeFail"), ToastStyle.Warning);
                t.Show();
                return;
            }

            var controllerSetting = GetNetworkControllerSettings(serverInfo);
            UitkScreenController.Log.Info("Multiplayer server info has been set: {Uri}", controllerSetting.MpEndPointUrl);

            if (IsRace)
            {
                networkController = new NetworkControllerRaceRide(training as RaceTraining, splitsController!.Splits.ToArray(), controllerSetting, messenger, mpLogger, metricManager);
            }
            else if (IsGroupRide)
            {
                networkController = new NetworkControllerGroupRide(training as GroupRideTraining, serverTimeSync, controllerSetting,
                    messenger, mpLogger, metricManager);
            }
            else
            {
                // In plain rides, the hide-net-riders setting adds the Client limitation flag to
                // the connection.
                if (userSettingsManager.GetLocalSettings().HideNetRiders && !(training is GroupRideTraining))
                {
                    controllerSetting.ConnectionLimitation |= ConnectionLimitationStatus.Client;
                }

                networkController = new NetworkControllerRide(Training!, controllerSetting, messenger, mpLogger, metricManager);
            }

            // These handlers are removed in EndNetworkConnection.
            networkController.MultiplayerClientDataManager.RiderConnected += NetworkController_OnRiderConnected;
            networkController.MultiplayerClientDataManager.RiderRemoved += NetworkController_OnRiderRemoved;
            networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;

            splitsController!.SetMultiplayer(networkController);

            // Monitoring is read by SendTrainingAndPerformanceAnalyticsAsync and cleared in
            // EndNetworkConnection.
            trainingNetworkMonitoring = new TrainingNetworkMonitoring(analyticEventManager, messenger, networkController.MpSessionMonitor);
        }

        protected override void NetworkController_ConnectionStateChanged(ConnectionStateChangeEventArgs state)
        {
            // A disconnect caused by a duplicate login ends and closes the ride at once. Every
            // other state change goes to the base handler.
            if ((state.ConnectionState == ConnectionStateType.Disconnected) && state.DisconnectedReason == DisconnectedReasonType.DuplicateLogin)
            {
                // Force time sync after dialog is closed, so new training session on another device can be started
                serverTimeSync.StartServerTimeSynchronization(true);
                FinishTraining();
                ForceClose();
                UIMpClientStateHelper.ShowMpClientStateMessage(state);
            }
            else
            {
                base.NetworkController_ConnectionStateChanged(state);
            }
        }

        private void NetworkController_OnRiderRemoved(NetRider rider)
        {
            // In magnet mode, a leader who leaves with Finished status marks the group ride's
            // leader as finished before the rider is removed.
            if (UseMagnetMode && GroupRideTraining!.IsLeader(rider) && rider.Status == RiderStatus.Finished)
            {
                GroupRideTraining.LeaderFinished = true;
            }

            Training!.RemoveNetRider(rider);
        }

        private void NetworkController_OnRiderConnected(NetRider rider)
        {
            Training!.AddNetRider(rider);
        }

        private void Training_RiderAdded(IRider rider)
        {
            // Only route riders are registered with the update resolver. Every addition still
            // flags the riders list.
            if (rider is IRouteRider routeRider)
            {
                updateResolver.AddRider(routeRider);
            }

            needsUpdateRidersList = true;
        }

        private void Training_RiderRemoved(int riderId)
        {
            updateResolver.RemoveRider(riderId);
            needsUpdateRidersList = true;
        }

        /// <summary>
        /// Ends any warm-up first. TryCompleteWarmUp then offers the continue dialog, so the direct
        /// call below returns early because the offer has already been made.
        /// </summary>
        protected override void DoStartTraining()
        {
            base.DoStartTraining();

            TryCompleteWarmUp();

            TryTriggerContinueFromLastPositionDialog();

            // For example, a competitive ride 2.5 s before the start counts down 2.5 s, and a
            // plain route ride counts down 3 s. NaN or a value of zero or less skips the
            // countdown.
            var countDown = IsCompetitiveMode ? (float)SecondsToStart : RouteCountDownTimeSeconds;

            if (settings.CanCountdown() && countDown > 0)
            {
                Screen!.StartCountDown(Training!, countDown, HandleCountdownUpdate);
            }
            else
            {
                StartTrainingInternal();
            }
        }

        /// <summary>
        /// A competitive ride with a network controller cannot start until multiplayer data has
        /// arrived. In that case it sets needsStartTraining, and UpdateTraining retries every frame.
        /// </summary>
        private void StartTrainingInternal()
        {
            if (IsCompetitiveMode && networkController != null && !networkController.DataReceived)
            {
                needsStartTraining = true;
                UitkScreenController.Log.Info("Training (event) cannot be started, because MP server connection is not established yet. Will try to start training later.");
                return;
            }

            // Cleared once multiplayer data are present, so UpdateTraining stops retrying.
            needsStartTraining = false;

            // If the training refuses to start, none of the monitoring, career or UI setup below
            // runs.
            if (!training!.Start())
                return;

            // Backup monitoring is started only once, even if the start path runs again.
            if (backupController != null && !backupController.IsMonitoring)
            {
                backupController.StartMonitoring(training);
            }

            AddCareerSession(training);

            // Removed in DoFinishTraining.
            Training!.MainRider.FinishLineCrossed += MainRider_FinishLineCrossed;

            playbackHelper?.Resume();
            Screen!.SetNewTraining(Training);
            StartCoroutine(TryCheckRealityLevelWarning());
        }

        /// <summary>
        /// Ignored when the settings forbid pin dragging. The first move asks for confirmation on
        /// the screen and on the companion app. After any teleport, later moves apply directly.
        /// </summary>
        public void ChangeMainRiderPosition(double distance)
        {
            if (!settings.CanPinDrag()) return;

            if (didUserAlreadyUsedTeleport)
            {
                SetMainRiderRouteDistance(distance);
            }
            else
            {
                pendingTeleportDistance = distance;

                Screen!.ShowTeleportConfirmationDialog(() => OnCloseTeleportDialog(true), () => OnCloseTeleportDialog(false));

                signalRAppStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.ConfirmTeleport, null);
            }
        }

        /// <summary>
        /// Always closes the companion-app dialog and clears the pending distance, so an answer
        /// arriving twice applies the move at most once.
        /// </summary>
        public void OnCloseTeleportDialog(bool accepted)
        {
            signalRAppStateProvider?.CloseTrainingSessionDialog(AppTrainingSessionDialogType.ConfirmTeleport);

            if (accepted && pendingTeleportDistance != null)
                SetMainRiderRouteDistance(pendingTeleportDistance.Value);

            pendingTeleportDistance = null;
        }

        public void SetMainRiderRouteDistance(double distance)
        {
            didUserAlreadyUsedTeleport = true;
            // Clamped to the range 0 to DistanceMeters minus 1. For example, on a 5000 m route a
            // request of 6000 gives 4999 and a request of -10 gives 0.
            Training!.MainRider.RouteDistance = Math.Max(0, Math.Min(RouteData!.RouteOverview.DistanceMeters - 1, distance));
            // Video updates are suspended here. UpdateVideoPlayerControl re-enables them half a
            // second after this timestamp.
            lastDistanceChanged = DateTime.UtcNow;
            if (video != null)
            {
                video.VideoPlayerControl.AllowUpdate = false;
            }

            Training.DistanceChanged = true;
        }

        private void ResumeFromSavedPosition()
        {
            // The saved last position gets the same clamp as a manual teleport.
            Training!.MainRider.RouteDistance = Math.Max(0, Math.Min((RouteData!.RouteOverview.DistanceMeters - 1), RouteData.RouteOverview.LastPosition));
            didUserAlreadyUsedTeleport = true;
        }

        /// <summary>
        /// After finishing, the ride either moves into cool-down or closes.
        /// </summary>
        private void EndAction()
        {
            FinishTraining();
            if (isCooldownEnabled)
            {
                StartCoolDown();
            }
            else
            {
                Close();
            }
        }

        public void EndRide()
        {
            EndRide(false);
        }

        /// <summary>
        /// While the ride is in progress, it asks for confirmation with resume and end callbacks
        /// unless told to skip. Otherwise it wraps up any warm-up or cool-down and either offers
        /// the next ride or closes.
        /// </summary>
        public void EndRide(bool skipConfirmDialog = false)
        {
            if (training!.InProgress)
            {
                if (skipConfirmDialog)
                {
                    EndAction();
                }
                else
                {
                    Screen!.ShowEndTrainingConfirmationDialog(ResumeTraining, EndAction);
                }
            }
            else
            {
                // onExit is true so the continue-position dialog is not offered while leaving.
                TryCompleteWarmUp(true);
                FinishTraining();
                TryCompleteCoolDown();

                // The next ride is offered only when the main rider is at the finish and the
                // setting enables it.
                if (Training?.MainRider?.IsAtFinish == true
                    && settings.IsRideNextEnabled(userSettingsManager))
                {
                    ShowRideNext();
                }
                else
                {
                    Close();
                }
            }
        }

        protected override void DoPauseTraining()
        {
            // Pausing is refused when the ride is already paused or the settings disallow it.
            if (training!.IsPaused || !IsPauseAllowed) return;

            base.DoPauseTraining();
            Screen!.PauseRide();
        }

        private void ShowRideNext()
        {
            var viewModel = GetRideNext();

            if (viewModel == null)
            {
                // A missing recommendation is reported as an analytics event before the screen
                // closes.
                analyticEventManager.CreateEventDataCollector<RideNextAnalyticsEventDataCollector>()
                    .WithAction(RideNextAnalyticsActionType.FailedToShowDialog)
                    .SendAsync()
                    .AsyncCall();
                Close();
            }
            else
            {
                Screen!.ShowRideNextScreen(viewModel);
            }
        }

        protected override void DoResumeTraining()
        {
            Screen!.BringToFront();
        }

        /// <summary>
        /// Runs before the base finish. It stops AR and video, removes the finish and rider
        /// subscriptions, clears the screen's training and reports distance to the reverse trial.
        /// </summary>
        protected override void DoFinishTraining()
        {
            if (OnlineRace != null)
            {
                // Deactivate Draft
                if (OnlineRace.Drafting)
                {
                    // ToggleBike is called when the race had drafting on.
                    userAvatarManager.ToggleBike().AsyncCall();
                }
            }

            // Stop AR
            if (arController != null)
            {
                if (arController.PassedPanorama)
                {
                    // The panorama event is sent only if the AR controller passed a panorama
                    // during the ride.
                    panoramaUsedEventDataCollector
                        .withRouteId(RouteData!.Id)
                        .withAllowPanorama(userSettingsManager.GetRemoteSettings().AllowPanorama)
                        .withMode(AnalyticPanoramaModeType.Training)
                        .SendAsync()
                        .AsyncCall();
                }

                arController.Pause();
            }

            // Stop Video
            if (video != null)
            {
                video.VideoPlayer.Pause();
            }

            Training!.MainRider.FinishLineCrossed -= MainRider_FinishLineCrossed;

            Training.RiderAdded -= Training_RiderAdded;
            Training.RiderRemoved -= Training_RiderRemoved;
            Screen!.SetNewTraining(null);

            if (!TutorialMode)
            {
                reverseTrialManager.FinishTraining(Training.MainRider.Distance);
            }

            base.DoFinishTraining();
        }

        #region Event start warmup and cooldown

        /// <summary>
        /// Starting again while a warm-up is active does nothing. The warm-up is a separate
        /// training shown on the screen while the main training waits.
        /// </summary>
        public void StartWarmUp()
        {
            if (warmUp != null) return;

            warmUp = trainingManager.CreateWarmUpTraining(RouteData!, trajectory!, TrainingSessionId);
            warmUp.StateChanged += OnTrainingStateChanged;

            warmUp.Start();
            // The implicit Unity object conversion also treats a destroyed AR controller as
            // absent.
            if (arController)
            {
                arController.InWarmUp = true;
            }

            AddCareerSession(warmUp);
            Screen!.ShowWarmUp(Training!, warmUp, IsCompetitiveMode);
            Screen.SetNewTraining(warmUp);
            StartCoroutine(TryCheckRealityLevelWarning(RealityLevelWarningToastDelaySeconds));
        }

        /// <summary>
        /// The order is finish, unsubscribe, optional activity save, analytics, clear the field,
        /// then the UI, so InWarmup is already false when the screen hides the warm-up.
        /// </summary>
        private void TryCompleteWarmUp(bool onExit = false)
        {
            if (warmUp == null) return;

            warmUp.Finish(onExit);
            warmUp.StateChanged -= OnTrainingStateChanged;
            CompleteFreeRideActivityProcess(warmUp);

            trainingAnalyticsManager.SendActivityCompletedAsync(warmUp, VideoAvailable, ConnectionLimitation, GetPowerAvailableRatio()).AsyncCall();

            warmUp = null;

            if (arController)
            {
                arController.InWarmUp = false;
            }

            Screen!.HideWarmUp();
            Screen.SetNewTraining(null);

            // onExit suppresses the continue-position offer when the warm-up ends because the ride
            // is being closed.
            if (!onExit)
            {
                TryTriggerContinueFromLastPositionDialog();
            }
        }

        /// <summary>
        /// Idempotent like StartWarmUp. The finish popup, EndAction, and race or group-ride finish
        /// confirmation all reach it, and only the first call creates a cool-down.
        /// </summary>
        public void StartCoolDown()
        {
            if (coolDown != null) return;

            coolDown = trainingManager.CreateCoolDownTraining(RouteData!, trajectory!, TrainingSessionId);
            coolDown.StateChanged += OnTrainingStateChanged;

            coolDown.Start();
            AddCareerSession(coolDown);

            Screen!.ShowCooldown(coolDown, splitsController!, IsRace);
            Screen.SetNewTraining(coolDown);
        }

        private void TryCompleteCoolDown()
        {
            // Does nothing outside cool-down. Otherwise it finishes, reports and saves the
            // cool-down before clearing it and hiding its UI.
            if (!InCooldown) return;

            coolDown!.Finish(true);

            trainingAnalyticsManager.SendActivityCompletedAsync(coolDown, VideoAvailable, ConnectionLimitation, GetPowerAvailableRatio()).AsyncCall(); 
            CompleteFreeRideActivityProcess(coolDown);

            coolDown.StateChanged -= OnTrainingStateChanged;
            coolDown = null;

            Screen!.HideCooldown();
            Screen.SetNewTraining(null);
        }

        #endregion

        /// <summary>
        /// Closes without dialogs. Cleanup runs before the network is torn down, so the analytics
        /// task captures the network monitoring before EndNetworkConnection clears it. The
        /// trainings are disposed last.
        /// </summary>
        public void ForceClose()
        {
            UitkScreenController.Log.Info("Closing training screen");
            base.Close();
            
            CleanupAfterTrainings();

            EndNetworkConnection();

            CompleteActivityProcess(training, rideNextStarted, out bool needSendingActivity);

            // The session state on the companion app is ended only when activity completion says
            // an activity needs sending.
            if (needSendingActivity)
            {
                signalRAppStateProvider?.EndTrainingSessionState();
            }

            // The pace partner controller is disposed and cleared, so a later Init call could
            // create a fresh one.
            pacePartnerRidersController?.Dispose();
            pacePartnerRidersController = null;

            warmUp?.Dispose();
            Training?.Dispose();
            coolDown?.Dispose();
        }

        /// <summary>
        /// The race finish-confirmation dialog blocks closing first. The new-FTP dialog comes next,
        /// receives ForceClose as its continuation and is skipped in tutorials and when a next ride
        /// starts.
        /// </summary>
        public override void Close()
        {
            if (ShowOnlineRaceConfirmDialog())
                return;

            if (!TutorialMode && !rideNextStarted && TryShowNewFtpDialog(ForceClose))
                return;

            ForceClose();
        }

        public override void HandleDecrease()
        {
            // Each link may be missing, in which case the shift is silently skipped.
            // HandleIncrease follows the same pattern.
            deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController?.ShiftDown();
        }

        public override void HandleIncrease()
        {
            deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController?.ShiftUp();
        }

        protected override void HandleKudos()
        {
            if (kudosManager?.CanSendKudos == true)
            {
                kudosManager.SendKudos();
            }
        }

        public void MapZoomIn()
        {
            if (trainingMapController != null)
                trainingMapController.ZoomMap(true);
        }

        public void MapZoomOut()
        {
            if (trainingMapController != null)
                trainingMapController.ZoomMap(false);
        }

        public IList<IRouteRider> GetRidersList()
        {
            // Keeps the update resolver's sort order and drops riders who have reached the finish.
            return updateResolver.SortedRiders.Where(r => !r.IsAtFinish).ToList();
        }

        public RouteTrainingPausedStatsViewModel GetPausedStats()
        {
            return new RouteTrainingPausedStatsViewModel(Training!, careerManager, weeklyGoalManager, UnitSystem);
        }

        private bool ShowOnlineRaceConfirmDialog()
        {
            // Shown only in races where the main rider is at the finish but the server has not yet
            // confirmed the finish status.
            var needsShowConfirmDialog = IsRace && Training!.MainRider.IsAtFinish &&
                                         networkController is NetworkControllerRaceRide raceNetwork &&
                                         !raceNetwork.MultiplayerClientDataManager.IsFinishStatusConfirmed;

            if (needsShowConfirmDialog)
            {
                Screen!.ShowEndOnlineRaceConfirmationDialog();
            }

            return needsShowConfirmDialog;
        }

        /// <summary>
        /// With no network controller the activity is reported as limited to All.
        /// </summary>
        public ConnectionLimitationStatus ConnectionLimitation => networkController?.MultiplayerClientDataManager.ConnectionLimitation ?? ConnectionLimitationStatus.All;

        /// <summary>
        /// Fraction of elapsed screen time with a power reading. For example, 90 s with power over
        /// 120 s gives 0.75. It returns -1 when no time has passed.
        /// </summary>
        public double GetPowerAvailableRatio()
        {
            float passed = Time.time - startTime;
            return passed > 0 ? powerAvailableTime / passed : -1;
        }

        private void CleanupAfterTrainings()
        {            
            // Fire-and-forget calls. The analytics task continues after the trainings are cleared
            // on the next lines.
            trialChallengeManager.FinishChallengeTaskActivity(Training!, TrainingSessionId).AsyncCall();

            loggingManager.FinishActivity();
            EndFrameRateMonitoring();

            SendTrainingAndPerformanceAnalyticsAsync().AsyncCall();
            trainingManager.ClearAllTrainings();
        }

        private async Task SendTrainingAndPerformanceAnalyticsAsync()
        {
            // Copied to a local before the first await, because EndNetworkConnection sets the
            // field to null right after this task is started.
            var networkMonitoring = trainingNetworkMonitoring;
            await trainingAnalyticsManager.SendActivityCompletedAsync(this);
            await SendPerformanceAnalyticEventsAsync();
            networkMonitoring?.Send(TrainingSessionId);
        }

        /// <summary>
        /// Unsubscribes the handlers added in SetMultiplayer before disposing, so no rider or
        /// connection events reach this controller afterwards.
        /// </summary>
        private void EndNetworkConnection()
        {
            if (networkController != null)
            {
                networkController.MultiplayerClientDataManager.RiderConnected -= NetworkController_OnRiderConnected;
                networkController.MultiplayerClientDataManager.RiderRemoved -= NetworkController_OnRiderRemoved;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;

                if (splitsController != null)
                {
                    splitsController.UnsetMultiplayer();
                }

                networkController.Dispose();
                networkController = null;
            }

            trainingNetworkMonitoring = null;
        }

        protected override Backend.Activity.Summary.Model.ActivitySummaryViewModel? CreateSummary(Sydenor.Backend.Activity.Model.ITrainingActivity activity)
        {
            // Creator previews get no summary.
            if (activity.ActivityType == Sydenor.Backend.Activity.Model.ActivityTrainingType.CreatorPreview) return null;

            // Personal records are skipped in exhibition mode. Each widget's data is built through
            // TrySafeExecute, which receives an error message, so each part is wrapped on its own
            // and can yield null.
            var personalRecords = appSettingsManager.Load().ExhibitionMode ? null :
                TrySafeExecute(() => personalRecordsManager.AnalyzeActivityForRecords(activity, Training!.MainRider),
                    "Error while getting personal records widget data for activity summary");
            var routeSegments = TrySafeExecute(() => new Backend.Activity.Summary.Model.ActivitySummaryRouteSegmentsViewModel(routeSegmentsController?.CompletedSegments ?? new List<RouteSegmentResult>()),
                "Error while getting sydenor route segments widget data for activity summary");
            var careerLevels = TrySafeExecute(() => careerManager.GetCareerLevels(),
                "Error while getting career level data for activity summary");

#pragma warning disable IDE0045 // it is wrong warning, because it is constant
            // Create Activity Summary; There are two possibilities (Route or Event)
            Backend.Activity.Summary.Model.ActivitySummaryViewModel activitySummaryViewModel;
            // Route and tutorial rides get a route summary. Races and group rides get an event
            // summary with finish splits. Any other type throws.
            switch (activity.ActivityType)
            {
                case ActivityTrainingType.Route:
                case ActivityTrainingType.Tutorial:
                    activitySummaryViewModel = new Backend.Activity.Summary.Model.RouteActivitySummaryViewModel(activity, trainingCareerSessions, RouteData!, routeSegments, personalRecords, careerLevels);
                    break;
                case ActivityTrainingType.Race:
                case ActivityTrainingType.GroupRide:
                    activitySummaryViewModel = new Backend.Activity.Summary.Model.EventActivitySummaryViewModel(activity, trainingCareerSessions, RouteData!, EventData!, routeSegments, personalRecords, careerLevels, splitsController?.FinishSplitResults);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(activity.ActivityType), $"The controller does not support this type of training activity [Type: {activity.ActivityType}]");
            }
#pragma warning restore IDE0045

            return activitySummaryViewModel;
        }

        public Lap? CreateLap()
        {
            // Returns null before a training exists.
            return training == null ? null : Training!.Lap();
        }

        protected override void OnMovingChanged(bool isMoving)
        {
            // Auto-resume applies only to the main training outside warm-up and cool-down, and
            // only when autoResume is set.
            if (warmUp == null && coolDown == null && training != null)
            {
                if (training.IsPaused && isMoving && autoResume)
                {
                    ResumeTraining();
                }
            }

            // Any movement clears the auto-paused flag, even during warm-up or cool-down.
            if (isMoving)
            {
                autoPaused = false;
            }
        }

        protected override void TryAutoStartTraining()
        {
            // In warmup the training is started manually by user
            if (InWarmup)
            {
                return;
            }

            base.TryAutoStartTraining();
        }

        protected override void Update()
        {
            // Network, riders and segments update before the training. If UpdateTraining reports
            // that the screen closed for inactivity, the warm-up, cool-down and video updates are
            // skipped for that frame.
            base.Update();
            UpdateOnlineRaceTimeSync();
            CheckNetworkLatency();
            UpdateFinishedStatusConfirmed();
            UpdateNetworkController();
            UpdateRidersListIfNeeded();
            routeSegmentsController?.UpdateSafe();
            routeClimbsController?.Update();
            UpdateGhostRiders();
            UpdatePacePartnerRiders();
            UpdateTutorialRiders();

            if (UpdateTraining())
            {
                return;
            }

            UpdateWarmup();
            UpdateCooldown();

            UpdateVideoPlayerControl();
        }

        private void UpdateOnlineRaceTimeSync()
        {
            // Re-syncs only when more than 60 s remain before a competitive start and the current
            // sync expires within ten minutes. Closer to the start, the sync is left alone.
            if (IsCompetitiveMode && training!.IsPrepared && SecondsToStart > 60 && serverTimeSync.ServerTimeSynchronizationExpiresIn < SyncTimeRefreshTrigger)
            {
                serverTimeSync.StartServerTimeSynchronization();
            }
        }

        protected override void UpdateShiftingControlsVisibility()
        {
            if (Screen == null) return;

            // The virtual shifting controller is refreshed before the shifting buttons' visibility
            // is decided.
            CheckAndUpdateVirtualShiftingControllerIfNeeded(deviceSetManager?.BikeDeviceSet);
            Screen.ShowShiftingControls(AreShiftingButtonsEnabled(deviceSetManager?.BikeDeviceSet));
        }

        private void CheckNetworkLatency()
        {
            if (networkController == null) return;
            // Compares DateTime ticks, so checks run at most once per second of wall time.
            if (DateTime.UtcNow.Ticks - lastLatencyCheckTimestamp < TimeSpan.FromSeconds(1).Ticks) return;

            lastLatencyCheckTimestamp = DateTime.UtcNow.Ticks;

            if (networkController.ClientLatency > MaxClientLatency)
            {
                latencyOverMaximumCounter++;
                if (latencyOverMaximumCounter > LatencyWarningDisplayInterval)
                {
                    string msg;
                    // A streamed video gets a different warning text from other sources.
                    if (video != null && video.VideoSource == Sys.Video.VideoSource.Stream)
                    {
                        msg = I18n.Training.Get("latencyWarningDownloadVideoCycling");
                    }
                    else
                    {
                        msg = I18n.Training.Get("latencyWarning");
                    }

                    new Toast(msg, ToastStyle.Warning).Show();
                    latencyOverMaximumCounter = 0;
                }
            }
            else
            {
                latencyOverMaximumCounter = 0;
            }
        }

        private void UpdateFinishedStatusConfirmed()
        {
            // Once a race finish is confirmed, the current dialog is hidden, trainings are cleared
            // and cool-down starts. An open new-FTP dialog defers this to a later frame.
            if (IsRace && networkController is NetworkControllerRaceRide raceNetwork && raceNetwork.MultiplayerClientDataManager.IsFinishStatusConfirmed && !InCooldown)
            {
                if (screen!.CurrentDialog is NewFtpDialog) return;

                Screen!.HideCurrentDialog();
                trainingManager.ClearAllTrainings();

                StartCoolDown();
            }
            else if (IsGroupRide && networkController is NetworkControllerGroupRide groupRideNetwork)
            {
                // A group ride enters cool-down on a confirmed finish, or four seconds after the
                // finish packet was sent. Repeated frames are harmless because StartCoolDown
                // returns early once cool-down exists.
                if (groupRideNetwork.MultiplayerClientDataManager.IsFinishStatusConfirmed ||
                    (groupRideNetwork.MultiplayerClientDataManager.FinishPacketTimeStamp != TimeSpan.MinValue
                     && groupRideNetwork.TimeSinceFinishPacketSend(Clock.Now).TotalSeconds > 4))
                {
                    StartCoolDown();
                }
            }
        }

        private void UpdateNetworkController()
        {
            networkController?.Update();
        }

        public void UpdateRidersListIfNeeded()
        {
            if (needsUpdateRidersList)
            {
                needsUpdateRidersList = false;
            }
        }

        private void UpdateTutorialRiders()
        {
            if (TutorialMode)
            {
                tutorialRidersController?.Update();
            }
        }
        
        private void UpdateGhostRiders()
        {
            // Ghost riders are frozen while the player position is being dragged.
            if (CurrentlyDraggingPlayerPositionFunc?.Invoke() == true) return;
            if (ghostRidersController == null) return;

            // A trial challenge task's ghost count overrides the local setting.
            ghostRidersController.GhostRidersCount =
                settings.TrialChallengeTask?.GhostCount ?? userSettingsManager.GetLocalSettings().GhostRiderCount;

            ghostRidersController.Update();
        }

        private void UpdatePacePartnerRiders()
        {
            pacePartnerRidersController?.Update();
        }

        private bool UpdateTraining()
        {
            // False means no training or a normal frame. True means the screen was closed for long
            // inactivity and the caller must stop this frame.
            if (training == null) return false;

            if (CheckLongInactivityAndClose())
                return true;

            // Retries a start that StartTrainingInternal deferred until multiplayer data arrive.
            if (training.IsPrepared && needsStartTraining)
            {
                StartTrainingInternal();
            }

            Training!.Update();
            // A leader id of -1 means there is no group leader. The flag asks the resolver to hide
            // segment riders. AR rider ids are passed only when an AR controller exists.
            updateResolver.Update(Training!.MainRider.Id,
                GroupRideTraining?.Leader?.Id ?? -1,
                routeSegmentsController?.CanShowRouteSegmentRiders == false,
                arController? arController.ArRiders.Keys : null);
            CheckAndPerformAutoPause();
            return false;
        }

        private bool CheckLongInactivityAndClose()
        {
            // A long inactivity finishes and closes the ride.
            if (!movingChecker!.IsLongInactive)
                return false;

            FinishTraining();
            Close();
            return true;
        }

        protected override void CheckAndPerformAutoPause()
        {
            // Auto-pause runs only when the settings allow it.
            if (settings?.CanAutoPause() == true)
                base.CheckAndPerformAutoPause();
        }

        protected override void OnReverseTrialExceeded()
        {
            // The reverse-trial screen is created at most once, pauses the ride and ends it
            // without dialogs when its end button is clicked.
            if (reverseTrialScreen != null)
                return;

            PauseTraining();

            reverseTrialScreen = ReverseTrialScreenBase.Create();
            reverseTrialScreen.Controller!.SetAsStartUpScreen();
            reverseTrialScreen.EndTrainingClicked += () =>
            {
                FinishTraining();
                ForceClose();
            };

            Screens.Push(reverseTrialScreen);
        }

        private void UpdateWarmup()
        {
            if (warmUp == null) return;

            warmUp.Update();
            // Idle animations lock once fewer than 45 s remain before the start.
            if (arController != null && SecondsToStart < 45)
            {
                arController.LockIdleAnimations = true;
            }

            // At three seconds or less the competitive training starts, and DoStartTraining counts
            // down the remaining time. Non-competitive warm-ups never start here and wait for the
            // user or the companion app.
            if (IsCompetitiveMode && SecondsToStart <= 3)
            {
                StartTraining();
            }
            else
            {
                signalRAppStateProvider?.UpdateTrainingRideData(warmUp);
            }
        }

        private void UpdateCooldown()
        {
            if (coolDown == null) return;

            coolDown.Update();
            signalRAppStateProvider?.UpdateTrainingRideData(coolDown);
        }

        /// <summary>
        /// DateTime.MinValue marks that no teleport is waiting for video updates to resume.
        /// </summary>
        private DateTime lastDistanceChanged = DateTime.MinValue;
        private void UpdateVideoPlayerControl()
        {
            if (lastDistanceChanged != DateTime.MinValue)
            {
                // Video updates resume half a second after the last teleport, and the marker is
                // reset.
                if (DateTime.UtcNow.Subtract(lastDistanceChanged).TotalSeconds > 0.5)
                {
                    if (video != null)
                    {
                        video.VideoPlayerControl.AllowUpdate = true;
                    }

                    lastDistanceChanged = DateTime.MinValue;
                }
            }
        }

        protected override void UpdateTelemetry()
        {
            base.UpdateTelemetry();

            // Only frames with a non-NaN power value count toward powerAvailableTime.
            if (!double.IsNaN(Training!.MainRider.GetCurrentValue(SydenorAttribute.Power)))
            {
                powerAvailableTime += Time.deltaTime;
            }
        }

        private void MainRider_FinishLineCrossed(IRouteRider rider)
        {
            FinishTraining();
            // The popup's follow-up action is the cool-down when it is enabled, otherwise EndRide.
            // A backup is forced after finishing.
            screen!.ShowFinishedPopUp(isCooldownEnabled ? new Action(StartCoolDown) : new Action(EndRide));
            backupController?.ForceBackup(Training!);
        }

        private void CompleteFreeRideActivityProcess(FreeRideTraining trainingToFinish)
        {
            // Warm-up and cool-down activities are saved only when the remote setting asks for it.
            if (!userSettingsManager.GetRemoteSettings().SaveWarmupAndCooldownActivity)
            {
                return;
            }

            CompleteActivityProcess(trainingToFinish, true, out bool needSendingActivity);
        }

        public void OpenUserBannedLink()
        {
            // Opens the knowledge-base page in a browser when one is allowed. Otherwise it shows
            // the same address as a QR dialog.
            if (AppConfig.CanUseExternalBrowser)
            {
                Sydenor.UI.Common.UIUtils.OpenUrl("https://bit.ly/KB-anticheat");
            }
            else
            {
                var dialog = UIToolkit.Common.Dialogs.QRDialog.Create(QRDialogViewModelFactory.CreateFromStringUrl("https://bit.ly/KB-anticheat", I18n.Get("VisitOurKnowledgeBase")));
                screen.ShowDialog(dialog);
            }
        }

        private bool HandleCountdownUpdate(float time)
        {
            var isOnTop = screen!.IsOnTop;

            // A countdown that reaches zero tries to start the training. This may be deferred if
            // multiplayer data are missing.
            if (time <= 0)
            {
                StartTrainingInternal();
            }

            // The return value reports whether the screen is on top and, for competitive rides,
            // whether multiplayer data have arrived or there is no network controller.
            return isOnTop && ((IsCompetitiveMode && (networkController == null || networkController.DataReceived)) || !IsCompetitiveMode);
        }

        public override void ShowRideAlert(RideAlertData data)
        {
            Screen!.ShowRideAlert(data);
        }
        
        private void TryTriggerContinueFromLastPositionDialog()
        {
            if (wasUserAlreadyAskedToTeleportToLastPosition || !settings.IsContinueFromLastPositionAvailable())
            {
                return;
            }

            var activationChecker =
                new PedalingChecker(deviceSetManager!, TimeSpan.Zero);
            // The pedalling checker is seeded with the current moving state, or true when there is
            // no moving checker yet.
            activationChecker.Reset(movingChecker?.IsActive ?? true);

            Screen!.InitContinueFromLastPositionDialog(training!, activationChecker,
                () =>
                {
                    // Either dialog outcome re-applies the paused screen when the ride is paused.
                    // Accepting also jumps to the saved position and shows a warning toast.
                    if (IsPaused) Screen.PauseRide();
                },
                () =>
                {
                    ResumeFromSavedPosition();
                    new Toast(I18n.Get("ContinueRideWarningToast"), ToastStyle.Warning)
                        { CloseButton = false }.Show();
                    if (IsPaused) Screen.PauseRide();
                });

            // Marked after the dialog is set up, so later calls from the warm-up end or
            // DoStartTraining return early.
            wasUserAlreadyAskedToTeleportToLastPosition = true;
        }
        
        private bool TryTriggerTeleportToFriendDialog()
        {
            // Only offered when the settings request an immediate teleport to a user. Returning
            // true tells OnPrepared to skip the rest of its setup.
            if (!settings.ImmediateTeleportToUser) return false;
            
            var activationChecker =
                new PedalingChecker(deviceSetManager!, TimeSpan.Zero);
            activationChecker.Reset(movingChecker?.IsActive ?? true);
            
            Screen!.ShowDialog(new TeleportToFriendDialog(training!, activationChecker,
                () =>
                {
                    if (IsPaused) Screen.PauseRide();
                },
                () =>
                {
                    // The teleport is forced, so a friend who is too close is still accepted. The
                    // result is shown through ShowTeleportToast.
                    StartCoroutine(TryTeleportToUser(settings.TeleportToUserFirebaseUid, firebaseUid => SkipToRiderOptions(firebaseUid, true), ShowTeleportToast));
                }), false);
            return true;
        }
        
        private void ShowTeleportToast(TeleportResult result)
        {
            // Success reuses the continue-ride warning. Each failure reason has its own message,
            // with a generic one for unknown failures.
            switch (result)
            {
                case TeleportResult.Success:
                    new Toast(I18n.Get("ContinueRideWarningToast"), ToastStyle.Warning)
                        { CloseButton = false }.Show();
                    break;
                case TeleportResult.RiderAtFinish:
                    new Toast(I18n.Get("FollowFriendFailedRiderAtFinishErrorMessage"), ToastStyle.Warning)
                        { CloseButton = false }.Show();
                    break;
                case TeleportResult.RiderTooClose:
                    new Toast(I18n.Get("FollowFriendFailedRiderTooCloseErrorMessage"), ToastStyle.Warning)
                        { CloseButton = false }.Show();
                    break;
                default:
                    new Toast(I18n.Get("FollowFriendFailedErrorMessage"), ToastStyle.Warning)
                        { CloseButton = false }.Show();
                    break;
            }
        }

        private IEnumerator TryCheckRealityLevelWarning(int delay = 0)
        {
            // No toast appears for long-term challenge stages or at a reality level of 1. The
            // delay is in seconds.
            if (settings.AsLongTermChallengeStage) yield break;
            if (Mathf.Approximately((float)Training!.RealityLevel, 1)) yield break;

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
       
            new Toast(I18n.Get("RealityLevelChangedWarningToast"), ToastStyle.Warning)
                { CloseButton = false }.Show();
        }

        private void CheckIfMainRiderIsBanned()
        {
            // Reads the ban state known to the multiplayer client when preparation finishes. The
            // handling matches a main-rider ban message, except that IsBanned is not set.
            if (networkController?.MultiplayerClientDataManager?.IsMainRiderBanned == true)
            {
                Training?.RemoveAllNetRiders();
                trainingAsyncDataProvider?.SetRiderBanned();
                Screen!.HandleUserBanned(Training?.MainRider?.Username ?? string.Empty, true);
            }
        }

        private void TrySetRealityLevel(float realityLevel)
        {
            // Applied only when the settings allow changing reality level. Only plain ride
            // connections resend rider info.
            if (settings?.CanChangeRealityLevel() != true) return;

            Training!.RealityLevel = realityLevel;
            if (networkController is NetworkControllerRide rideNetwork)
            {
                rideNetwork.SendRidersInfo();
            }
        }

        void IHandle<UserBannedMessage>.Handle(UserBannedMessage message)
        {
            // Ignores messages without a user id, and ignores all messages while anticheat support
            // is disabled by feature flag.
            if (string.IsNullOrEmpty(message?.FirebaseUid))
                return;

            if (featureFlagManager!.GetBool(Backend.FeatureFlags.FeatureFlag.DisableAnticheatSupport))
                return;

            // Another user's ban removes just that net rider. The main rider's ban removes all net
            // riders and marks the training banned.
            if (!message.IsMainRider)
            {
                Training?.RemoveNetRider(message.FirebaseUid);
            }
            else
            {
                Training?.RemoveAllNetRiders();
                trainingAsyncDataProvider?.SetRiderBanned();
                Training!.IsBanned = true;
            }

            Screen!.HandleUserBanned(message.UserName, message.IsMainRider);
        }

        public override void Handle(UserSettingsRemoteChangedMessage message)
        {
            // Ignores empty updates, then reapplies the reality level after the base handling.
            if (message?.Data == null) return;
            base.Handle(message);
            TrySetRealityLevel(message.Data.RealityLevel);
        }

        void IHandle<TimeToEventStartUpdatedMessage>.Handle(TimeToEventStartUpdatedMessage message)
        {
            // Server countdown updates are accepted only while the event training is not yet
            // running. Later updates are ignored.
            if (message != null && Training is EventTraining { IsRunning: false } eventTraining)
            {
                serverMillisecondsToStart = message.MillisecondsToStart;
                serverMillisecondsToStartUpdateTimestamp = message.ServerMillisecondsToStartUpdateTimestamp;
                eventTraining.LocalTimeCorrection = message.CorrectionToStartSeconds;
            }
        }

        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            switch (message.Action)
            {
                case CompAppIncomingActionType.Pause:
                    PauseTraining();
                    break;
                case CompAppIncomingActionType.Resume:
                    ResumeTraining();
                    break;
                case CompAppIncomingActionType.Stop:
                    // Stop ends the ride without confirmation. With cool-down enabled the screen
                    // is brought to the front first.
                    if (isCooldownEnabled)
                    {
                        // User should see cooldown screen
                        Screen!.BringToFront();
                    }

                    EndRide(skipConfirmDialog: true);
                    break;
                case CompAppIncomingActionType.EndWarmup:
                    // Companion-app EndWarmup is ignored for competitive events, which start on
                    // the server clock.
                    if (IsCompetitiveMode)
                        return;
                    StartTraining();
                    break;
                case CompAppIncomingActionType.EndCooldown:
                    EndRide();
                    break;
                case CompAppIncomingActionType.ToggleGui:
                    Screen!.CompAppToggleHideUI();
                    break;
                case CompAppIncomingActionType.TakeSnapshot:
                    takeSnapshotManager.TakeManualSnapshotAsync().AsyncCall();
                    break;
                case CompAppIncomingActionType.PacePartnerAdd:
                    pacePartnerManager?.AddPacePartner();
                    break;
                case CompAppIncomingActionType.PacePartnerGroupIncrease:
                    pacePartnerManager?.GroupAdjustRiderPower(true, true);
                    break;
                case CompAppIncomingActionType.PacePartnerGroupDecrease:
                    pacePartnerManager?.GroupAdjustRiderPower(false, true);
                    break;
                // These actions carry data and are handled by the typed overloads.
                case CompAppIncomingActionType.PacePartnerRemove:
                case CompAppIncomingActionType.PacePartnerAdjust:
                    break;
            }
        }

        protected override bool HandleCompAppActionMessage(CompAppActionMessage<int> message)
        {
            // The base handler gets the first chance. Only PacePartnerRemove is handled here, with
            // the message data as the partner id.
            if (base.HandleCompAppActionMessage(message))
                return true;

            if (message.Action != CompAppIncomingActionType.PacePartnerRemove)
                return false;

            pacePartnerManager?.RemovePacePartner(message.Data);
            return true;
        }

        void IHandle<CompAppActionMessage<CompAppPacePartnerAdjustAction>>.Handle(CompAppActionMessage<CompAppPacePartnerAdjustAction> message)
        {
            // Adjusts one partner's power from the id and W/kg in the message data.
            if (message.Action != CompAppIncomingActionType.PacePartnerAdjust || message.Data == null) return;
            pacePartnerManager?.UpdateRiderPower(message.Data.Id, message.Data.Wkg);
        }

        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            if (message.Action != CompAppIncomingActionType.DialogAction || message.Data == null)
            {
                return;
            }

            // Only the teleport confirmation dialog is answered here. Continue means accepted.
            var isAccepted = message.Data.Action == CompAppDialogActionType.Continue;
            if (message.Data.Type == AppTrainingSessionDialogType.ConfirmTeleport)
            {
                OnCloseTeleportDialog(isAccepted);
            }
        }

        void IHandle<CompAppActionMessage<CompAppChangePositionData>>.Handle(CompAppActionMessage<CompAppChangePositionData> message)
        {
            // Goes through the same confirmation flow as a pin drag on the screen.
            if (message.Action != CompAppIncomingActionType.ChangePosition || message.Data == null) return;
            ChangeMainRiderPosition(message.Data.Distance);
        }

        private void TriggerRouteSegmentAccomplishmentScreenshot(string segmentId)
        {
            if (string.IsNullOrEmpty(segmentId))
                return;

            // A screenshot is taken only with an AR controller, no selected panorama and no
            // warm-up or cool-down active.
            if (arController == null || arController.SelectedPanorama != null) return;

            if (IsWarmUpOrCoolDownActive) return;

            var snapshot = screenshotMaker.TakeScreenshot(arController);
            if (snapshot == null) return;

            // Stored with its segment id, so the later accomplishment callback can check it
            // belongs to the same segment.
            RouteSegmentAccomplishmentComposer.LastPendingSegmentAccomplishment = (snapshot, segmentId);
        }
        
        private async Task TriggerRouteSegmentAccomplishmentSnapshot(RouteSegmentResult segmentResult)
        {
            if (segmentResult == null) return;

            // Composes the image only if the pending screenshot belongs to this segment. Otherwise
            // it logs a warning and stops.
            if (RouteSegmentAccomplishmentComposer.LastPendingSegmentAccomplishment.Item2 != segmentResult.Segment.Id)
            {
                UitkScreenController.Log.Warn("No screenshot taken to compose RRS acomplishment snapshot");
                return;
            }

            var accomplishmentComposer = UitkScreensManager.Instance.InstantiateComposer<RouteSegmentAccomplishmentComposer>();
            var texture = await accomplishmentComposer.CreateImage(segmentResult);
            if (texture == null)
            {
                return;
            }

            // The composed image is tagged with the training session id and uploaded
            // fire-and-forget.
            var imageInfo = SnapshotImageInfo.CreateRouteSegmentAccomplishmentImage(texture, training!.TrainingSessionId);
            SafeAsyncCallExtension.AsyncCall(snapshotManager.UploadAccomplishmentImage(imageInfo));
        }

        private void ClearRouteSegmentAccomplishmentScreenshot(string segmentId)
        {
            var lastRouteSegmentAccomplishment = RouteSegmentAccomplishmentComposer.LastPendingSegmentAccomplishment;
            var texture = lastRouteSegmentAccomplishment.Item1;
            // Destroys the pending texture only when it belongs to the given segment, leaving
            // another segment's screenshot in place.
            if (lastRouteSegmentAccomplishment.Item2 == segmentId)
            {
                RouteSegmentAccomplishmentComposer.LastPendingSegmentAccomplishment = (null, null);
                Destroy(texture);
            }
        }
    }
}
