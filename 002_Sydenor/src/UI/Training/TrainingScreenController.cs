/*
 * Drives the route training screen in Unity. It builds the training for a plain route, a group
 * ride or an online race, sets up virtual, ghost, ETA and leader riders, splits and a multiplayer
 * network controller, then advances all of it from Update each frame. A session goes through
 * Initialize, OnPrepared (warm-up or direct start), the countdown that ends in
 * StartTrainingInternal, the finish line handler, cool-down, and finally Close or ForceClose. The
 * fields training, _warmUp, _coolDown, _countDown and _splitsChecker carry the shared state these
 * steps read and change. Companion-app messages arrive through the IHandle methods and reuse the
 * same pause, lap, stop and teleport paths as the on-screen buttons.
 */
using Sydenor.Backend.Training.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using MPCommon.Loggers;
using MPCommon.Messages;
using Sydenor.Backend;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Common;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.PersonalRecords;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Instructions;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Monitoring;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.UnityCloudServices.ABTesting;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.FeatureFlags;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Basic;
using Sydenor.UI.Sys.Video;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.Backend.Training.Command;
using Sydenor.UI.Training.Command;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Training.Monitoring;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using Sydenor.Backend.Translation;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Training.TestRiders;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.Backend.Training.Customization;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Handles four kinds of companion-app action messages and connection changes through its
    /// IHandle interfaces; each handler maps the message onto the methods the screen's own controls
    /// use.
    /// </summary>
    public class TrainingScreenController : BaseRouteTrainingScreenController,
        IRouteActivityAnalyticsData, IHandle<CompAppActionMessage>, IHandle<CompAppConnectionMessage>,
        IHandle<CompAppActionMessage<CompAppChangePositionData>>,
        IHandle<CompAppActionMessage<KudosType>>,
        IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        #region Constants

        /// <summary>
        /// Length of the pre-start countdown in seconds. InitRaceCountdown starts _countDown from
        /// it, and in event mode it is also the threshold where the warm-up dialog gives way to the
        /// race countdown: 30 s before the start shows the warm-up dialog, 6.5 s shows the
        /// countdown.
        /// </summary>
        private const int CountDownTimeSeconds = 7;

        /// <summary>
        /// Passed to the altitude chart and the nearby riders list in place of a leader uid when
        /// there is no group ride or it has no leader, so those calls receive a non-null string.
        /// </summary>
        private const string LeaderNotSetFirebaseUid = "leader-not-set";

        // Client network latency in milliseconds above which a performance warning will be displayed
        private const int MaxClientLatency = 600;

        // The latency is checked once per second. A warning is displayed after this many consecutive checks over the maximum.
        private const int LatencyWarningDisplayInterval = 10;

        // The time synchronization is refreshed when it expires in less than this
        private static readonly TimeSpan SyncTimeRefreshTrigger = TimeSpan.FromMinutes(10);

        #endregion
        #region Private fields

        // Time of the last manual change of the main rider's position
        private DateTime _lastDistanceChanged = DateTime.MinValue;

        // Private event race controls
        private float _countDown = float.MinValue;

        // Ticks count of the last network latency check
        private long _lastLatencyCheckTimestamp;

        // Counts how many times client network latency was over the maximum allowed value
        private int _latencyOverMaximumCounter;

        // Dependencies
        private DeviceSetManager _deviceSetManager;
        private IRouteManager _routeManager;
        private ABTestingManager _abTestingManager;
        /// <summary>
        /// Created in SetMultiplayer from the network controller's session monitor;
        /// SendTrainingAndPerformanceAnalyticsAsync sends it and EndNetworkConnection drops the
        /// reference.
        /// </summary>
        private ITrainingNetworkMonitoring _trainingNetworkMonitoring;
        private IAvatarInfoManager _avatarInfoManager;
        private IAssetInstanceManager _assetInstanceManager;
        private IUserAvatarManager _userAvatarManager;
        private ITrainingAnalyticsManager _trainingAnalyticsManager;
        private RecommendationManager _recommendationManager;
        private IUserSubscriptionManager _userSubscriptionManager;
        /// <summary>
        /// Built in Awake on the analytic event manager and sent from DoFinishTraining when the AR
        /// controller reports that a panorama was passed.
        /// </summary>
        private IPanoramaUsedEventDataCollector _panoramaUsedEventDataCollector;
        
        // Internal state
        private bool DelayContinueOrRestartDialog => !string.IsNullOrEmpty(settings.TeleportToUserFirebaseUid);
        /// <summary>
        /// Looked up with GetComponent on every access, so it returns whatever TrainingScreenBase
        /// is on this game object at that moment.
        /// </summary>
        private TrainingScreenBase Screen => GetComponent<TrainingScreenBase>();
        /// <summary>
        /// Limits the performance test controller in InitTraining to debug or editor builds.
        /// </summary>
        private IBuildConfig _buildConfig;
        private bool _resumeTrainingOnForeground;

        /// <summary>
        /// Null until SetSplitResults runs, which InitSplits does only for online races and time
        /// trials; OnRiderPassSplit and UpdateSplits return early while it is null.
        /// </summary>
        private SplitsChecker _splitsChecker;
        /// <summary>
        /// Splits taken from the route in InitSplits; SetMultiplayer hands them to the race network
        /// controller, and the last index is treated as the finish split.
        /// </summary>
        private List<RouteSplitData> _splits;

        private WarmupTraining _warmUp;
        private CooldownTraining _coolDown;
        /// <summary>
        /// Fastest lap so far in a multi-lap race, compared by MovingTime in OnRiderPassSplit.
        /// </summary>
        private Lap _multiLapBestLap;

        /// <summary>
        /// Set in OnPrepared when the continue-or-restart dialog has to wait for a teleport to a
        /// friend; the teleport failure callback in Initialize then shows the dialog.
        /// </summary>
        private bool _continueOrRestartDialogDelayed;
        /// <summary>
        /// Raised by the rider added and removed handlers so UpdateRidersListIfNeeded reloads the
        /// list at most once per frame, however many riders changed.
        /// </summary>
        private bool _needsUpdateRidersList;
        /// <summary>
        /// Read from the user profile in Initialize and passed to the altitude charts, the reverse
        /// trial indicator and the live segment progress view.
        /// </summary>
        private UnitSystem _unitSystem;
        private UserAvatarSetup _currentUserAvatarSetup;
        private IOnboardingManger _onboardingManger;
        private IMpLogger _mpLogger;
        /// <summary>
        /// Set once the rider has teleported, by SkipToRider or SetMainRiderRouteDistance; from
        /// then on ChangeMainRiderPosition moves the rider without the confirmation dialog.
        /// </summary>
        private bool teleportUsed;
        
        #endregion
        #region Public properties

        // Used to retrieve current training 
        public RouteTraining Training => training as RouteTraining;
        
        /// <summary>
        /// Null unless the event data is a race detail; InitTraining, InitSplits, InitView and the
        /// lap logic branch on it.
        /// </summary>
        private EventRaceDetail OnlineRace => settings.EventData as EventRaceDetail;
        private EventGroupRideDetail GroupRide => settings.GroupRide;

        private GroupRideTraining GroupRideTraining => training as GroupRideTraining;
        private RouteGhostRidersController GhostRidersController => ghostRidersController as RouteGhostRidersController;
        private IGhostRidersController ghostRidersController;
        private LiveSegmentsController liveSegmentsController;
        private LiveSegmentConnectionType StravaConnectionType { get; set; }
        private bool EventMode => settings.IsEventMode();

        /// <summary>
        /// Prefers the race detail and falls back to the group ride, so it is null outside events;
        /// SecondsToStart and the event summary read it.
        /// </summary>
        private EventDetail EventData => OnlineRace != null ? OnlineRace : GroupRide;

        private bool JustRide => settings.IsJustRide();

        public bool TrainingRunning => Training.IsRunning;
        public bool IsRaceMode => settings.IsRaceMode();

        private bool IsRaceOrTimeTrialMode => settings.IsRaceOrTimeTrialMode();

        private bool IsPauseAllowed => settings.IsPauseAllowed();
        private bool IsAutoPauseAllowed => settings.IsAutoPauseAllowed();
        public bool OnlineRaceMode => settings.ActivityTrainingType == ActivityTrainingType.Race;
        public bool GroupRideMode => settings.ActivityTrainingType == ActivityTrainingType.GroupRide;
        private bool TimeTrailMode => settings.ActivityTrainingType == ActivityTrainingType.RouteTimeTrial;
        public bool TutorialMode => settings.TutorialMode;
        private bool WarmUpEnabled => settings.IsWarmUpEnabled();
        private bool CoolDownEnabled => settings.IsCooldownEnabled();
        public bool InWarmup => _warmUp != null;
        public bool InCooldown => _coolDown != null;
        /// <summary>
        /// Uses the event name when the settings give one, otherwise the route's own name.
        /// </summary>
        public string TrainingDisplayName => settings.EventName() ?? Training.RouteData.RouteOverview.Name;

        /// <summary>
        /// Outside the tutorial, ride next needs to be allowed by the settings and enabled in the
        /// remote user settings. In the tutorial the subscription must also be present and not
        /// expired: a missing manager or subscription counts as expired through the ?? true, so the
        /// whole value is false.
        /// </summary>
        private bool IsRideNextEnabled => TutorialMode ? (_userSubscriptionManager?.UserSubscription?.IsExpired ?? true) == false && settings.IsRideNextAllowed() && userSettingsRemote.RideNextEnabled : settings.IsRideNextAllowed() && userSettingsRemote.RideNextEnabled;
        private bool IsPinDragAllowed => settings.IsPinDragAllowed();
        
        private bool IsRealityLevelChangeAllowed => settings.IsRealityLevelChangeAllowed();
        private bool IsCountdownEnabled => settings.IsCountdownEnabled();

        protected bool ShouldHideChangeViewModeButton => TutorialMode;
        /// <summary>
        /// Only just-ride sessions report that the training may start automatically.
        /// </summary>
        protected override bool AllowsTrainingAutoStart => JustRide;
        public override RideScreenVariant RideScreenVariant => TutorialMode ? RideScreenVariant.Tutorial : RideScreenVariant.Route;

        /// <summary>
        /// Main rider's estimated FTP, career FTP and career intensity factor, returned as one
        /// tuple for debug display.
        /// </summary>
        public (double estimatedFtp, double CurrnetCareerFTP, double careerIntensityFactor) CareerInfoDebugValues => (
            Training.MainRider.EstimatedFtp,
            Training.MainRider.CareerFtp,
            Training.MainRider.CareerIntensityFactor
        );

        public bool DraftingEnabled => settings.IsDraftingEnabled();

        /// <summary>
        /// True only in a magnet group ride where the main rider is not the leader and the training
        /// is a GroupRideTraining; it turns on the magnet view, the leader disconnect toasts and
        /// the leader handling in NetworkController_OnRiderRemoved.
        /// </summary>
        private bool UseMagnetMode => GroupRide?.Mode == global::Sydenor.Backend.Event.Model.GroupRideMode.Magnet && !GroupRide.LeaderId.Equals(Training?.MainRider?.FirebaseUid) && GroupRideTraining != null;

        /// <summary>
        /// Finish results sorted by time with the current user included, set by
        /// SetTemporaryLeaderboardResults and passed into the event activity summary.
        /// </summary>
        public IReadOnlyList<UserSplitResultData> TemporaryLeaderboard { get; private set; }

        public TrainingAltitudeChartController AltitudeChartController { get; set; }
        public DetailAltitudeChartController DetailAltitudeChartController { get; set; }
        public CurrentValuesViewController CurrentValuesViewController { get; set; }
        public NearbyRidersController NearbyRidersController { get; set; }
        public StatisticsController StatisticsController { get; set; }
        public SplitResultsViewController SplitsController { get; set; }

        public float UIScale => userSettingsManager.GetLocalSettings().UIScale;
        /// <summary>
        /// Seconds from synchronized server time to the event start; negative once the start has
        /// passed, e.g. a start 30 s away gives 30 and one 5 s ago gives -5.
        /// </summary>
        private double SecondsToStart => (EventData.StartTimeUtc - serverTimeSync.ServerTimeUtc).TotalSeconds;

        protected bool AllowsExperienceUpdate => true;

        /// <summary>
        /// Set from the settings at the very start of Initialize and passed to every training,
        /// warm-up and cool-down created here and to the end-of-session reports.
        /// </summary>
        public Guid TrainingSessionId { get; private set; }
        #endregion
        #region Unity lifecycle

        /// <summary>
        /// Called by the splits checker when the main rider passes a split. It updates the splits
        /// view and the training's split record, reports the time to the race server, and for a
        /// lap-finish split in a multi-lap race shows the lap card and moves the lap indicator on.
        /// </summary>
        private void OnRiderPassSplit(int splitIndex)
        {
            // Without a splits checker no splits were set up for this mode, so there is nothing to
            // record.
            if (_splitsChecker == null)
                return;

            var split = _splitsChecker.GetSplit(splitIndex);
            var splitResults = _splitsChecker.GetSplitResults(splitIndex);
            // Event trainings use the event clock and others the training time, as chosen in
            // GetTrainingTime.
            var splitTime = GetTrainingTime();

            Log.Info("Rider passed split, index: {SplitIndex}, time: {SplitTime}, results: {SplitResults}", splitIndex, splitTime, splitResults != null);

            if (SplitsController != null)
                SplitsController.UpdateSplit(split, splitResults, Training.MainRider, splitTime, true, OnlineRaceMode);

            // Stores the split time at the split's route distance; an online race then also sends
            // the split index and time to the server, which is skipped for index -1.
            Training.SetSplitResult(split.DistanceMeters, splitTime);

            // Update rider's info and send split data to server
            if (networkController is NetworkControllerRaceRide onlineRaceController && splitIndex != -1)
                onlineRaceController.MultiplayerClientDataManager.SetSplitResult((short) splitIndex, TimeSpan.FromSeconds(splitTime));

            // Display split lap
            if (IsMultiLap && split.IsLapFinish)
            {
                var lapCount = OnlineRace.Laps;
                // LapFinishIndex is zero based: with 3 laps, index 0 ends lap 1 and index 2 (2 + 1
                // == 3) ends the final lap.
                var isFinalLap = split.LapFinishIndex + 1 == lapCount;

                var lap = CreateLap();

                if (lap != null)
                {
                    // A new lap replaces the best lap only when its moving time is shorter, e.g.
                    // best 310 s and new 295 s.
                    if (_multiLapBestLap != null && _multiLapBestLap.MovingTime > lap.MovingTime)
                    {
                        _multiLapBestLap = lap;
                    }

                    Screen.ShowLap(lap, _multiLapBestLap, split.LapFinishIndex + 1, lapCount);
                }

                // After the final lap the indicator is hidden; otherwise it moves to the next lap,
                // so finishing lap 1 of 3 (index 0) shows 2 of 3.
                if (isFinalLap)
                {
                    Screen.TrainingTimeView.ShowLapIndicator(false);
                }
                else
                {
                    Screen.TrainingTimeView.SetLapIndicator(split.LapFinishIndex + 2, lapCount);
                }

                // The first completed lap seeds the best lap. This happens after ShowLap, so on
                // that first lap the card receives a null best lap.
                if (_multiLapBestLap == null)
                {
                    _multiLapBestLap = lap;
                }
            }
        }

        /// <summary>
        /// Resolves this controller's dependencies from the IoC container after the base Awake,
        /// including signalRAppStateProvider, and builds the panorama analytics collector on
        /// analyticEventManager.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            SetCrashHandlerScreenName("training");
            _deviceSetManager = IoC.Get<DeviceSetManager>();
            _routeManager = IoC.Get<IRouteManager>();
            _onboardingManger = IoC.Get<IOnboardingManger>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            _avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            _assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            _abTestingManager = IoC.Get<ABTestingManager>();
            _userAvatarManager = IoC.Get<IUserAvatarManager>();
            _trainingAnalyticsManager = IoC.Get<ITrainingAnalyticsManager>();
            _recommendationManager = IoC.Get<RecommendationManager>();
            _userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
            _mpLogger = IoC.Get<IMpLogger>();
            _panoramaUsedEventDataCollector = new BasicPanoramaUsedEventDataCollector(analyticEventManager);
            _buildConfig = IoC.Get<IBuildConfig>();
        }

        /// <summary>
        /// Records the start time that GetPowerAvailableRatio measures from and loads route data
        /// into both altitude charts; the main chart gets the race-or-time-trial flag, the detail
        /// chart the 360 flag.
        /// </summary>
        protected void Start()
        {
            _startTime = Time.time;

            // Omnimode follows the AR controller's 360 version and is applied to the video player
            // and the detail chart alike; without an AR controller it is false.
            var omnimode = arController != null && arController.AR360Version;

            if (video != null)
            {
                video.VideoPlayer.Omnimode = omnimode;
            }

            DetailAltitudeChartController.SetData(RouteData, _unitSystem, omnimode);
            AltitudeChartController.SetData(RouteData, _unitSystem, false, IsRaceOrTimeTrialMode);

            // Add live segments to the main altitude chart
            if (liveSegmentsController != null && liveSegmentsController.Segments != null)
            {
                AltitudeChartController.SetStravaLiveSegments(liveSegmentsController.Segments);
            }
        }

        /// <summary>
        /// Decides what happens once the training is prepared. A just-ride route already in
        /// progress asks whether to continue or restart, or defers that while teleporting to a
        /// friend. An event starts at once if its start has passed, otherwise goes into warm-up,
        /// and returns before the dialog refresh below; other sessions start a warm-up when it is
        /// enabled.
        /// </summary>
        protected override void OnPrepared()
        {
            base.OnPrepared();

            if (JustRide && !TutorialMode && Training.RouteData.RouteOverview.GetRouteCompletion() == RouteCompletion.InProgress)
            {
                if (DelayContinueOrRestartDialog)
                    _continueOrRestartDialogDelayed = true;
                else
                    Screen.ShowContinueOrRestartDialog();
            }

            if (EventMode)
            {
                // Compares the event start with synchronized server time: a start 2 minutes away
                // leads to warm-up, a start 3 s in the past starts the training directly.
                var secondsToStart = EventData.StartTimeUtc - serverTimeSync.ServerTimeUtc;

                if (secondsToStart.TotalMilliseconds <= 0)
                {
                    StartTraining();
                }
                else
                {
                    StartWarmUp();
                }

                return;
            }
            else if (WarmUpEnabled)
            {
                StartWarmUp();
            }
            
            // Refreshes the continue-or-restart dialog with the moving checker's current state.
            Screen.CheckAndUpdateContinueOrRestartDialog(movingChecker.IsActive);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Shifts down through the bike's shifting controller when every link from the device set
        /// manager down exists; otherwise nothing happens. HandleIncrease mirrors this for shifting
        /// up.
        /// </summary>
        public override void HandleDecrease()
        {
            _deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController?.ShiftDown();
        }

        public override void HandleIncrease()
        {
            _deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController?.ShiftUp();
        }

        /// <summary>
        /// The screen's shifting view follows the gear messages itself; only the virtual shifting
        /// controller is brought up to date.
        /// </summary>
        protected override void UpdateShiftingControlsVisibility()
        {
            CheckAndUpdateVirtualShiftingControllerIfNeeded(_deviceSetManager?.BikeDeviceSet);
        }

        /// <summary>
        /// Pushes the paired devices screen onto the screen stack above the training.
        /// </summary>
        public void ShowDeviceScreen()
        {
            Screens.Push(PairedDevicesScreenFactory.CreateScreen());
        }
        
        /// <summary>
        /// Sets up the session: the session id first, then the base setup, then ghost riders, live
        /// segments, splits, view, riders, multiplayer and instructions. InitSplits must run before
        /// SetMultiplayer because the race network controller is built from _splits.
        /// </summary>
        public override void Initialize(TrainingScreenSettings settings, CancellationToken ct, Action<TrainingPreparedResult, TrainingScreen> prepareFinished)
        {
            // Set immediately as TrainingScreenBase needs the ID early in initialization.
            TrainingSessionId = settings.SessionId;
            
            base.Initialize(settings, ct, prepareFinished);
            InitGhostRidersController();
            InitLiveSegmentsController();

            _unitSystem = userProfileManager.GetUser().UnitSystem;
            
            InitSplits();
            InitView();
            InitVirtualPartners();
            InitETARider();
            InitVirtualLeader();
            SetMultiplayer(settings.MultiplayerServerInfo);
            InitTutorial();
            InitTrialChallengeInstructions();

            // When following a friend, InitTeleportToUser retries SkipToRider; on failure a
            // warning toast appears and any continue-or-restart dialog deferred in OnPrepared is
            // shown then.
            if (!string.IsNullOrEmpty(settings.TeleportToUserFirebaseUid))
            {
                InitTeleportToUser(settings.TeleportToUserFirebaseUid, SkipToRider, () =>
                {
                    ToastFactory.Create(ToastStyle.Warning, I18n.Get("FollowFriendFailedErrorMessage")).Show();

                    if (_continueOrRestartDialogDelayed)
                        Screen.ShowContinueOrRestartDialog();
                });
            }

            // Wraps the video and the AR controller so StartTrainingInternal can resume playback
            // through one object.
            playbackHelper = new TrainingPlaybackHelper(video, arController);

            Screen.ToggleReverseTrialIndicator(reverseTrialManager.IsInFreeMetersState);

            // Kudos start a new session on the network controller set by SetMultiplayer, which
            // stays unset in tutorial mode or without server info.
            kudosManager.SetNewSession(networkController);
        }
        /// <summary>
        /// Picks the next route. The tutorial reads a route id from the A/B testing store under
        /// AB_RECOMMENDED_ROUTE with a fixed default; otherwise the first route tile from the
        /// ride-next recommendation is used. Any exception, including First on a result without a
        /// route tile, yields no id.
        /// </summary>
        public async Task<RouteOverview> GetRideNextRoute()
        {
            int? nextRouteId;

            if (TutorialMode)
            {
                nextRouteId = _abTestingManager.Store.GetInt("AB_RECOMMENDED_ROUTE", 80467);
            }
            else 
            {
                try 
                {
                    var nextRoute = (await _recommendationManager.GetRideNextRecommendationAsync(settings.Route.Id)).RecommendedItems.OfType<RouteTileViewModel>().First();

                    nextRouteId = nextRoute.RouteId;
                }
                catch
                {
                    nextRouteId = null;
                }
            }

            // Loads the route detail only when an id was found; otherwise returns null.
            return nextRouteId is { } routeId  ? await GetRideRoute(routeId) : null;
        }

        /// <summary>
        /// Returns null when the route detail comes back null.
        /// </summary>
        public async Task<RouteOverview> GetRideRoute(int routeId)
        {
            return (await _routeManager.GetRouteDetailAsync(routeId))?.RouteOverview;
        }
        /// <summary>
        /// Ends this session and starts a new one on the given route. rideNextStarted is set before
        /// FinishTraining and Close so the activity completion in ForceClose sees it. The start
        /// command follows Close and carries race mode off plus the route's recommendation id and
        /// estimated time.
        /// </summary>
        public void RideNext(RouteOverview nextRoute)
        {
            // A null route is rejected before any state is changed.
            if (nextRoute == null)
                throw new ArgumentException($"{nameof(nextRoute)} is required for RideNext method.");

            rideNextStarted = true;

            FinishTraining();
            Close();

            var trainingData = new TrainingPrepareSettingsData
            {
                RouteId = nextRoute.Id,
                RaceMode = false,
                RecommendationId = nextRoute.RecommendationId,
                EstimatedTime = nextRoute.EstimatedTime
            };

            if (settings != null)
                UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(trainingData));

            // In the tutorial, continuing with the recommended route is reported as an A/B
            // analytics event under the same store value; the call is not awaited.
            if (TutorialMode)
            {
                var testId = _abTestingManager.Store.GetInt("AB_RECOMMENDED_ROUTE", 80467).ToString();
                analyticEventManager.SendAbTestingAnalyticsAsync("ride_next", testId, "ride_next_continue_with_recommended_route").AsyncCall(null, null, "RideNext");
            }
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Tries the teleport as the base does, a few times while the rider's data arrives, and runs
        /// failed when it never succeeds.
        /// </summary>
        private void InitTeleportToUser(string firebaseUid, Func<string, bool> teleport, Action failed) =>
            StartCoroutine(TryTeleportToUser(firebaseUid, uid => teleport(uid) ? TeleportResult.Success : TeleportResult.UnknownFailure,
                result => { if (result != TeleportResult.Success) failed(); }));

        /// <summary>
        /// Builds splits from the route. An online race starts with no results, which later arrive
        /// from the server through OnlineRaceNetworkController_OnSplitDataChanged; a time trial
        /// loads stored results from the settings. Other modes leave _splitsChecker null, which
        /// turns split handling off.
        /// </summary>
        private void InitSplits()
        {
            _splits = RouteUtils.InitSplitsFromRoute(RouteData);

            if (OnlineRace != null)
            {
                SetSplitResults(null);
            }
            else if (TimeTrailMode)
            {
                SetSplitResults(settings.SplitResults?.Select(r => r.ToSplitResultData()));
            }
        }

        /// <summary>
        /// Tutorial only: sets up the instructions view with the tutorial script and hooks the
        /// visibility callback that adds tutorial ghost riders.
        /// </summary>
        private void InitTutorial()
        {
            if (!TutorialMode)
                return;

            Screen.InitInstructionsView();
            Screen.InstructionsView.Controller.InitializeTutorial(Training);
            Screen.InstructionsView.Controller.InstructionVisibilityChange = OnTutorialMessageVisibilityChange;
        }

        /// <summary>
        /// Shows trial challenge instructions as time instructions when the task has any; a missing
        /// task or an empty list leaves the view untouched.
        /// </summary>
        private void InitTrialChallengeInstructions()
        {
            var trialChallengeInstructions = settings?.TrialChallengeTask?.Instructions;
            if (trialChallengeInstructions.IsNullOrEmpty())
                return;

            Screen.InitInstructionsView();
            Screen.InstructionsView.Controller.Initialize(Training, trialChallengeInstructions.Select(i => i.TimeInstruction).ToList());
        }

        /// <summary>
        /// Creates the training that fits the settings: race detail first, then group ride, else a
        /// plain route training of the activity type. It subscribes to rider added and removed,
        /// which DoFinishTraining undoes, and registers the riders present now with the update
        /// resolver; later riders come through Training_RiderAdded.
        /// </summary>
        protected override void InitTraining()
        {
            // The performance test controller is added only in debug or editor builds while a
            // performance test is active.
            if ((_buildConfig.IsDebug || _buildConfig.IsEditor) && IsPerformanceTestActive)
            {
                performanceTestController = gameObject.AddComponent<PerformanceTestController>();
                performanceTestController.Initialize(RouteData.Id, _buildConfig, trainingFrameRateMonitoring);
            }
            
            if (OnlineRace != null)
            {
                training = trainingManager.CreateOnlineRaceTraining(RouteData, trajectory, OnlineRace, TrainingSessionId);
            }
            else if (GroupRide != null)
            {
                training = trainingManager.CreateGroupRideTraining(RouteData, trajectory, GroupRide, TrainingSessionId);
            }
            else
            {
                training = trainingManager.CreateRouteTraining(RouteData, trajectory, settings.ActivityTrainingType, TrainingSessionId);
            }

            Training.RiderAdded += Training_RiderAdded;
            Training.RiderRemoved += Training_RiderRemoved;
            
            foreach (var riders in Training.AllRiders)
            {
                updateResolver.AddRider(riders);
            }
        }

        /// <summary>
        /// Re-reads the local user settings so later reads of userSettingsLocal see the current
        /// values.
        /// </summary>
        public void RefreshUserSettings()
        {
            userSettingsLocal = userSettingsManager.GetLocalSettings();
        }

        /// <summary>
        /// The moving checker watches the main rider with a two-second time span and calls
        /// OnMovingChanged when the activity state changes.
        /// </summary>
        protected override void InitMovingChecker()
        {
            movingChecker = new MovingChecker(Training.MainRider, _deviceSetManager, TimeSpan.FromSeconds(2))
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
        
        /// <summary>
        /// Map zoom follows whether the training is running, and the map also receives the friends
        /// list and the group ride leader uid.
        /// </summary>
        protected override void InitMap()
        {
            base.InitMap();

            trainingMapController.ZoomMap(Training.IsRunning);
            trainingMapController.InitTraining(Training, settings.Friends, settings.GroupRide?.LeaderId);
        }

        /// <summary>
        /// Creates the ghost riders controller once, only when the settings allow ghost riders and
        /// an AR controller exists. It passes !TutorialMode as the tutorial riders flag; in the
        /// tutorial, AddTutorialRiders is called later from OnTutorialMessageVisibilityChange.
        /// </summary>
        private void InitGhostRidersController()
        {
            if (ghostRidersController != null)
                return;

            if (!settings.AreGhostRidersAllowed())
                return;
            
            if (arController == null)
                return;

            var addTutorialRiders = !TutorialMode;

            ghostRidersController = new RouteGhostRidersController(Training, addTutorialRiders);
        }

        /// <summary>
        /// Test riders need the feature flag, are created once, and are not created in the
        /// tutorial.
        /// </summary>
        protected override void InitTestRidersController()
        {
            if (!featureFlagManager.CanUseTestRiders())
            {
                return;
            }

            if (testRidersController != null)
                return;

            if (TutorialMode)
                return;

            testRidersController = new RouteTestRidersController(training, userSettingsLocal);
        }

        /// <summary>
        /// The connection type is stored as soon as live segment settings exist, even with no
        /// segments, so CreateSummary can still pass it on; the controller itself is built only for
        /// a non-empty segment list.
        /// </summary>
        private void InitLiveSegmentsController()
        {
            if (liveSegmentsController != null)
                return;

            if (settings.LiveSegments == null)
            {
                return;
            }

            StravaConnectionType = settings.LiveSegments.ConnectionType;

            if (settings.LiveSegments.Segments.IsNullOrEmpty())
                return;

            liveSegmentsController = new LiveSegmentsController(Training, settings.LiveSegments, userSettingsManager, messenger);
            // A finished segment triggers the AR celebration with a flag that is true only when
            // live segments are enabled and the result beat the best or the personal record.
            liveSegmentsController.SegmentFinished = (segment, segmentResult) => {

                var celebrate = liveSegmentsController.LiveSegmentsEnabled && (segmentResult.OvercomeBest || segmentResult.OvercomePr);
                arController.TriggerRouteSegmentCelebration(celebrate);
            };
        }

        /// <summary>
        /// Configures the view for the mode. Online races destroy the find-rider view. For
        /// multi-lap races the current lap comes from distance: a 30000 m route with 3 laps gives
        /// 10000 m laps, so a rider at 12500 m is on lap (int)1.25 + 1 = 2.
        /// </summary>
        private void InitView()
        {
            if (OnlineRace != null)
                Destroy(Screen.FindRiderView.gameObject);

            AltitudeChartController.RouteLength = RouteData.RouteOverview.DistanceMeters;
            AltitudeChartController.AllowPinDrag = IsPinDragAllowed;
            AltitudeChartController.SetUpdateResolver(updateResolver);

            NearbyRidersController.OnlineRaceMode = OnlineRaceMode;
            NearbyRidersController.SetUpdateResolver(updateResolver);

            Screen.UpdatePauseButton(IsRaceMode, TutorialMode);
            Screen.UpdateLapButton(IsMultiLap);

            Screen.UpdateMainButton(TutorialMode);

            if (IsMultiLap)
            {
                var lapDistance = RouteData.RouteOverview.DistanceMeters / OnlineRace.Laps;
                var currentLap = (int) (Training.MainRider.RouteDistance / lapDistance) + 1;
                Screen.InitCurrentLapView(currentLap, OnlineRace.Laps);
            }

            // The kudos view is enabled in group rides for riders who are not the leader.
            Screen.InitKudosView(GroupRideMode && GroupRide?.LeaderId != Training.MainRider.FirebaseUid);
        }

        /// <summary>
        /// Adds the group ride's virtual leader when allowed. The avatar comes from a real user
        /// when a uid is set, otherwise from a gender preset whose skin color is taken from the
        /// main rider's body part. A forced preset from the event data, else the group ride, then
        /// replaces it. As async void, the rider may be added after Initialize has returned.
        /// </summary>
        private async void InitVirtualLeader()
        {
            if (settings.IsVirtualLeaderAllowed() == false || GroupRide?.VirtualLeaderSetting is not { } virtualLeaderSettings)
                return;

            UserAvatarSetup virtualLeaderAvatarSetup = null;

            if (!string.IsNullOrEmpty(virtualLeaderSettings.FirebaseUId))
                virtualLeaderAvatarSetup = await GetRealRiderSetup(virtualLeaderSettings.FirebaseUId);

            // Also falls back to the preset when the real user's avatar lookup returns null.
            if (virtualLeaderAvatarSetup == null)
            {
                var presetData = _assetInstanceManager.GetPresetData(VirtualRider.GetAvatarPreset(virtualLeaderSettings.Gender));
                virtualLeaderAvatarSetup = new UserAvatarSetupBuilder().WithPreset(presetData).Build();

                var primaryColor = Training?.MainRider?.AvatarSetup?.Parts?.FirstOrDefault(x => x.Category == "body")?.Color;

                virtualLeaderAvatarSetup.OverrideColors(skinColor: primaryColor);
            }

            var forcedPresetId = virtualLeaderSettings.Gender == UserGender.Female ? (settings.EventData?.ForcePresetFemaleId ?? settings.GroupRide?.ForcePresetFemaleId) : (settings.EventData?.ForcePresetMaleId ?? settings.GroupRide?.ForcePresetMaleId);

            if (forcedPresetId != null)
            {
                virtualLeaderAvatarSetup = _assetInstanceManager.ApplyForcedPreset(virtualLeaderAvatarSetup, forcedPresetId.Value);
            }

            virtualLeaderSettings.AvatarSetup = virtualLeaderAvatarSetup;
            virtualLeaderSettings.Route = Training.Route;
            var virtualRider = new VirtualRider(virtualLeaderSettings);

            Training.AddVirtualRider(virtualRider);
        }

        /// <summary>
        /// The ETA rider is skipped in events and when the settings carry none; its settings are
        /// derived from the main rider.
        /// </summary>
        private void InitETARider()
        {
            if (EventMode) return;
            if (settings.EtaRider == null) return;

            var etaRiderSettings = EtaRiderSettings.CreateEtaSettings(Training.MainRider, settings.EtaRider, _assetInstanceManager);
            var etaRider = new EtaRider(etaRiderSettings);

            Training.SetEtaRider(etaRider);
        }

        /// <summary>
        /// Adds one virtual rider per partner that has a time series, outside events. Skipped
        /// partners use no color because index only grows for added riders, and colors cycle
        /// through Colors.RiderColors by modulo. Each partner awaits its avatar in turn, so riders
        /// can appear one by one after Initialize has returned.
        /// </summary>
        private async void InitVirtualPartners()
        {
            if (!EventMode && settings.VirtualPartners?.Count > 0)
            {
                loggingManager.SetUserMetadata("partners", settings.VirtualPartners?.Count.ToString());

                var index = 0;

                foreach (var partner in settings.VirtualPartners)
                {
                    if (partner.TimeSeries == null)
                        continue;

                    var virtualPartnerSettings = VirtualRiderSettings.FromVirtualPartnerData(partner);

                    // Personal best partners are labelled PR instead of a user name.
                    if (virtualPartnerSettings.RiderType == VirtualRiderType.MyPersonalBest)
                    {
                        virtualPartnerSettings.UserName = "PR";
                    }

                    virtualPartnerSettings.Route = Training.Route;
                    virtualPartnerSettings.TimeSeries = partner.TimeSeries;
                    
                    var avatar = await GetRealRiderSetup(partner.FirebaseUid);

                    virtualPartnerSettings.AvatarSetup = avatar;

                    var virtualRider = new VirtualRider(virtualPartnerSettings);
                    virtualRider.SetUserColor(Colors.RiderColors[index % Colors.RiderColors.Length]);

                    Training.AddVirtualRider(virtualRider);

                    index++;
                }
            }
        }

        private async Task<UserAvatarSetup> GetRealRiderSetup(string firebaseUid)
        {
            return await _avatarInfoManager.GetAnyUserAvatarSetupAsync(firebaseUid);
        }

        /// <summary>
        /// Reloads the riders list; the filter text is read from the find-rider view's input field
        /// inside GetRidersList.
        /// </summary>
        public void SearchRiders(string s)
        {
            Screen.ReloadRidersList(GetRidersList());
        }

        /// <summary>
        /// Rank is one plus the riders further along the route, optionally only riders of one
        /// gender. Riders at 1000, 2000 and 3000 m give the one at 2000 m rank 2. An unknown rider
        /// id gives 0, and SingleOrDefault throws if two riders share an id.
        /// </summary>
        public int GetRiderRank(int riderId, string firebaseUid, GenderFilter genderFilter)
        {
            var rider = Training.AllRiders.SingleOrDefault(r => r.Id == riderId);

            if (rider == null)
                return 0;

            var relevantRiders = genderFilter == GenderFilter.None
                ? Training.AllRiders
                : Training.AllRiders.Where(r =>
                    genderFilter == GenderFilter.Men ? r.Gender == UserGender.Male : r.Gender == UserGender.Female);

            // In an online race, riders already at the finish leave the distance count and the
            // known finish results are added instead: 2 finish results plus 1 unfinished rider
            // ahead gives rank 4.
            if (OnlineRaceMode)
                return 1 + relevantRiders.Count(r => !r.IsAtFinish && r.RouteDistance > rider.RouteDistance) + (_splitsChecker?.FinishSplitResults?.Count ?? 0);

            return 1 + relevantRiders.Count(r => r.RouteDistance > rider.RouteDistance);
        }

        /// <summary>
        /// Moves the main rider to another rider's route distance by uid and marks a teleport as
        /// used; returns false when no such rider is present, which InitTeleportToUser treats as a
        /// failed attempt.
        /// </summary>
        public bool SkipToRider(string firebaseUid)
        {
            var rider = Training.AllRiders.FirstOrDefault(r => r.FirebaseUid == firebaseUid);

            if (rider == null)
                return false;
            
            teleportUsed = true;
            
            Training.MainRider.RouteDistance = rider.RouteDistance;
            
            return true;
        }

        /// <summary>
        /// Sorts splits by distance, results by distance and each result's user entries by time,
        /// then replaces the splits checker. The checker starts from the main rider's current route
        /// distance and calls OnRiderPassSplit when a split is passed.
        /// </summary>
        private void SetSplitResults(IEnumerable<RouteSplitResultData> splitResults)
        {
            var splits = _splits?.OrderBy(s => s.DistanceMeters).ToList();
            var results = splitResults?.OrderBy(r => r.Distance).ToList();

            if (results != null)
            {
                foreach (var result in results)
                {
                    result.UserResults = result.UserResults?.OrderBy(r => r.Time).ToList();
                }
            }

            _splitsChecker = new SplitsChecker(splits, results, Training.MainRider.RouteDistance)
            {
                SplitPassed = OnRiderPassSplit
            };
        }

        private void UpdateGhostRiders()
        {
            // Prevents ghost riders from being teleported back while dragging them.
            if (AltitudeChartController.MainRiderDragging)
                return;

            ghostRidersController?.Update();
        }

        /// <summary>
        /// Creates the network controller for the mode. Tutorial mode stays offline, and missing
        /// server info shows a warning toast and leaves no controller. Races and group rides get
        /// their own controllers; plain rides can drop net riders when the user hides them. Every
        /// controller gets connect, remove and connection-state handlers, which
        /// EndNetworkConnection removes.
        /// </summary>
        private void SetMultiplayer(MultiplayerServerInfo serverInfo)
        {
            if (TutorialMode)
                return;
            
            if (serverInfo == null)
            {
                ToastFactory.Create(ToastStyle.Warning, I18n.Other.Get("netMultiplayerInitializeFail", true)).Show();
                return;
            }

            var networkSettings = GetNetworkControllerSettings(serverInfo);

            Log.Info("Multiplayer server info has been set: {Uri}", networkSettings.MpEndPointUrl);

            if (OnlineRaceMode)
            {
                // Split data from the server reaches
                // OnlineRaceNetworkController_OnSplitDataChanged through this subscription.
                var onlineRaceNetworkController = new NetworkControllerRaceRide(training as RaceTraining, _splits.ToArray(), networkSettings, messenger, _mpLogger);
                onlineRaceNetworkController.MultiplayerClientDataManager.SplitDataChanged += OnlineRaceNetworkController_OnSplitDataChanged;
                networkController = onlineRaceNetworkController;
            }
            else if (GroupRideMode)
            {
                networkController = new NetworkControllerGroupRide(training as GroupRideTraining, serverTimeSync, networkSettings, messenger, _mpLogger);
            }
            else
            {
                var userSettings = userSettingsManager.GetLocalSettings();

                // Only paint hide netriders if not in a group ride (netriders are needed for group rides)
                if (userSettings.HideNetRiders && training is not Sydenor.Backend.Training.GroupRideTraining)
                    networkSettings.ConnectionLimitation |= ConnectionLimitationStatus.NoNetRiders;

                networkController = new NetworkControllerRide(Training, networkSettings, messenger, _mpLogger);
            }
            
            networkController.MultiplayerClientDataManager.RiderConnected += NetworkController_OnRiderConnected;
            networkController.MultiplayerClientDataManager.RiderRemoved += NetworkController_OnRiderRemoved;
            networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;

            _trainingNetworkMonitoring = new TrainingNetworkMonitoring(analyticEventManager, messenger, networkController.MpSessionMonitor);
        }

        /// <summary>
        /// Converts contract split results to split result data and forwards them to the overload
        /// below.
        /// </summary>
        private void OnlineRaceNetworkController_OnSplitDataChanged(int splitIndex, List<UserSplitResultContractData> splitResults) =>
            OnlineRaceNetworkController_OnSplitDataChanged(splitIndex, splitResults.Select(r => r.ToSplitResultData()).ToList());

        /// <summary>
        /// Stores the server's results for a split in the checker. When they are for the last split
        /// and the main rider is at the finish, the temporary leaderboard is built: a user already
        /// in the results gets a position from the time-sorted list, e.g. third fastest gives 3;
        /// otherwise a result is made from the race event time and its rank among the given
        /// results.
        /// </summary>
        private void OnlineRaceNetworkController_OnSplitDataChanged(int splitIndex, List<UserSplitResultData> splitResults)
        {
            _splitsChecker?.SetSplitResults(splitIndex, splitResults);

            var isTrainingFinished = splitIndex == _splits.Count - 1;

            if (Training.MainRider.IsAtFinish && isTrainingFinished)
            {
                var currentUserResult = splitResults.Find(r => r.FirebaseUid == userProfileManager.GetUser().FirebaseUid);

                if (currentUserResult != null)
                {
                    var position = splitResults.OrderBy(r => r.Time).ToList().IndexOf(currentUserResult)+1;
                    currentUserResult.Position = position;
                    SetTemporaryLeaderboardResults(splitResults, currentUserResult);
                }
                else
                {
                    var trainingTime = ((RaceTraining) training).EventTime;
                    var position = SplitsHelper.GetSplitRank(trainingTime, splitResults, true);

                    currentUserResult = CreateUserResult(Training.MainRider, trainingTime, position);

                    SetTemporaryLeaderboardResults(splitResults, currentUserResult);
                }
            }
        }

        /// <summary>
        /// In magnet mode, losing the leader either marks the leader finished or shows the
        /// disconnect toast, depending on the leader's status. The net rider is then removed from
        /// the training in every case.
        /// </summary>
        private void NetworkController_OnRiderRemoved(NetRider rider)
        {
            if (UseMagnetMode && GroupRideTraining.IsLeader(rider))
            {
                if (rider.Status == RiderStatus.Finished)
                {
                    GroupRideTraining.LeaderFinished = true;
                }
                else
                {
                    Screen.ShowGroupRideLeaderDisconnectedToast();
                }
            }

            Training.RemoveNetRider(rider);
        }

        /// <summary>
        /// A returning magnet leader hides the disconnect toast. The net rider count is written to
        /// crash logging metadata after each connection.
        /// </summary>
        private void NetworkController_OnRiderConnected(NetRider rider)
        {
            if (UseMagnetMode && GroupRideTraining.IsLeader(rider))
            {
                Screen.HideGroupRideLeaderDisconnectedToast();
            }

            Training.AddNetRider(rider);

            loggingManager.SetUserMetadata("net_riders", Training.AllRiders.OfType<NetRider>().Count().ToString());
        }

        /// <summary>
        /// Only route riders go to the update resolver, but any added rider triggers a riders list
        /// reload on the next frame.
        /// </summary>
        private void Training_RiderAdded(IRider rider)
        {
            if (rider is IRouteRider routeRider)
                updateResolver.AddRider(routeRider);

            _needsUpdateRidersList = true;
        }

        private void Training_RiderRemoved(int riderId)
        {
            updateResolver.RemoveRider(riderId);
            _needsUpdateRidersList = true;
        }

        /// <summary>
        /// After the base start, either the countdown begins, with UpdateCountDown later calling
        /// StartTrainingInternal, or the training starts at once.
        /// </summary>
        protected override void DoStartTraining()
        {
            base.DoStartTraining();

            if (IsCountdownEnabled)
            {
                InitRaceCountdown();
            }
            else
            {
                StartTrainingInternal();
            }
        }

        /// <summary>
        /// Starts the countdown only once: float.MinValue marks "no countdown yet", so a second
        /// call does not reset a running one back to 7 seconds.
        /// </summary>
        private void InitRaceCountdown()
        {
            if (_countDown == float.MinValue)
            {
                _countDown = CountDownTimeSeconds;
            }
        }
        
        #region Training Logic

        /// <summary>
        /// Starts the training and wires what depends on it running: backup monitoring, career
        /// session, finish line handler, playback, map zoom, group ride completion and magnet
        /// settings, the altitude chart's drag callback and the current values view. If
        /// training.Start() fails, none of this is wired.
        /// </summary>
        private void StartTrainingInternal()
        {
            // A connected event is not started until the first multiplayer data has arrived, so
            // riders do not start from positions the server has not yet confirmed.
            if (EventMode && networkController != null && !networkController.DataReceived)
                return;
            
            if (!training.Start())
                return;

            if (backupController != null && !backupController.IsMonitoring)
                backupController.StartMonitoring(training);

            AddCareerSession(training);

            loggingManager.SetUserMetadata("training", "YES");

            Training.MainRider.FinishLineCrossed += MainRider_FinishLineCrossed;
            
            playbackHelper?.Resume();
            
            if (trainingMapController != null)
            {
                trainingMapController.ZoomMap(true);
            }

            if (GroupRideTraining != null)
            {
                GroupRideTraining.TrainingCompleted += OnTrainingCompleted;
                
                // The leader-missing toast shows right away only when no leader is present and the
                // group ride's TotalTime is above 5.
                if (UseMagnetMode && GroupRideTraining.Leader == null && GroupRideTraining.TotalTime > 5)
                {
                    Screen.ShowGroupRideLeaderDisconnectedToast();
                }

                // A positive magnet time gap from the training becomes the detail magnet view's
                // maximum gap.
                if (Screen.MagnetView is DetailMagnetView magnetView && GroupRideTraining.MaxMagnetTimeGap > 0)
                {
                    magnetView.MaxGapSeconds = (float) GroupRideTraining.MaxMagnetTimeGap;
                }
            }

            AltitudeChartController.MainRiderPositionChangedAction = ChangeMainRiderPosition;

            CurrentValuesViewController.SydenorRider = Training.MainRider;
            
            if (Screen is TrainingScreenDesktop screenDesktop)
            {
                screenDesktop.UpdateNavigation();
            }

            // When an event race is joined more than 10 seconds after its start, the server is
            // asked for the results of the last split, e.g. index 4 when there are 5 splits.
            if (training is EventTraining eventTraining && networkController != null && networkController.IsRace && eventTraining.EventTime > 10)
            {
                networkController.MultiplayerClientDataManager.RequestSplitResults((short) (_splits.Count- 1));
            }
        }
        #endregion

        /// <summary>
        /// The first manual move asks for confirmation; once any teleport has been used, later
        /// moves apply directly.
        /// </summary>
        private void ChangeMainRiderPosition(double distance)
        {
            if (teleportUsed)
            {
                SetMainRiderRouteDistance(distance);
            }
            else
            {
                Screen.ShowTeleportConfirmationDialog(distance);
            }
        }

        /// <summary>
        /// Clamps the distance to 0 through route length minus 1 m, so on a 10000 m route 12000
        /// becomes 9999 and -50 becomes 0. Video updates stop and the change time is stored, so
        /// UpdateVideoPlayerControl can allow them again half a second later; DistanceChanged flags
        /// the jump on the training.
        /// </summary>
        public void SetMainRiderRouteDistance(double distance)
        {
            teleportUsed = true;
            Training.MainRider.RouteDistance = Math.Max(0, Math.Min(RouteData.RouteOverview.DistanceMeters - 1, distance));
            if (Screen is TrainingScreenDesktop screenDesktop)
            {
                screenDesktop.UpdateNavigation();
            }
            _lastDistanceChanged = DateTime.UtcNow;

            if (video != null)
            {
                video.VideoPlayerControl.AllowUpdate = false;
            }
            Training.DistanceChanged = true;
        }

        /// <summary>
        /// Applies the route's saved last position with the same clamp as a manual teleport, but
        /// without marking a teleport or pausing video updates.
        /// </summary>
        public void ResumeFromSavedPosition()
        {
            Training.MainRider.RouteDistance = Math.Max(0, Math
                .Min(RouteData.RouteOverview.DistanceMeters - 1, RouteData.RouteOverview.LastPosition));
        }

        /// <summary>
        /// Group ride completion takes the same finish-then-cool-down path as crossing the finish
        /// line.
        /// </summary>
        private void OnTrainingCompleted(object sender, EventArgs e)
        {
            FinishGroupRide();
        }

        /// <summary>
        /// While a training runs, this only asks for confirmation. Otherwise it finishes warm-up,
        /// training and cool-down in that order and closes; FinishWarmUp and FinishCoolDown return
        /// at once when their part is not active.
        /// </summary>
        public void EndRide()
        {
            if (training.IsRunning)
            {
                Screen.ShowEndTrainingConfirmationDialog(IsRaceMode);
            }
            else
            {
                FinishWarmUp();
                FinishTraining();
                FinishCoolDown();
                Close();
            }
        }

        public void SkipTutorial()
        {
            if (!TutorialMode)
            {
                return;
            }

            Screen.ShowSkipTutorialConfirmationDialog();
        }

        /// <summary>
        /// Toggles pause only where the settings allow it; a training that is neither paused nor
        /// running is left alone.
        /// </summary>
        public void PauseOrResume()
        {
            if (!IsPauseAllowed)
                return;
            
            if (training.IsPaused)
            {
                ResumeTraining();
            }
            else if (training.IsRunning)
            {
                PauseTraining();
            }
        }

        /// <summary>
        /// Races and time trials cannot pause. With the main rider at the finish, the pause turns
        /// into an end point: the ride-next dialog if enabled, else finish and close; anywhere else
        /// the paused dialog is shown.
        /// </summary>
        protected override void DoPauseTraining()
        {
            if (training.IsPaused || IsRaceOrTimeTrialMode)
                return;
            
            base.DoPauseTraining();

            if (trainingMapController != null)
            {
                trainingMapController.ZoomMap(false);
            }

            if (Training.MainRider.IsAtFinish)
            {
                if (IsRideNextEnabled)
                {
                    Screen.ShowRideNextDialog();
                }
                else
                {
                    FinishTraining();
                    Close();
                }
            }
            else
            {
                Screen.ShowTrainingPausedDialog();
            }
        }

        /// <summary>
        /// The map zooms back in and the paused dialog is hidden.
        /// </summary>
        protected override void DoResumeTraining()
        {
            if (trainingMapController != null)
            {
                trainingMapController.ZoomMap(true);
            }

            Screen.HideTrainingPausedDialog();
        }

        /// <summary>
        /// Undoes what StartTrainingInternal and InitTraining set up before the base finish: a bike
        /// toggle in drafting races, panorama analytics, pausing AR and video, removing event
        /// handlers and clearing the current values view. The tutorial is stored as completed;
        /// other rides report the ridden distance to the reverse trial manager.
        /// </summary>
        protected override void DoFinishTraining()
        {
            if (OnlineRace is { Drafting: true })
            {
                _userAvatarManager.ToggleBike().AsyncCall(null, null, "DoFinishTraining");
            }

            if (arController != null && arController.PassedPanorama)
            {
                _panoramaUsedEventDataCollector
                    .withRouteId(RouteData.Id)
                    .withAllowPanorama(userSettingsManager.GetRemoteSettings().AllowPanorama)
                    .withMode(AnalyticPanoramaModeType.Training) 
                    .SendAsync().AsyncCall();
            }
            if (arController != null)
            {
                arController.Pause();
            }

            if (video != null)
            {
                video.VideoPlayer.Pause();
            }

            Training.MainRider.FinishLineCrossed -= MainRider_FinishLineCrossed;
            Training.RiderAdded -= Training_RiderAdded;
            Training.RiderRemoved -= Training_RiderRemoved;
            CurrentValuesViewController.SydenorRider = null;

            if (GroupRideTraining != null)
            {
                GroupRideTraining.TrainingCompleted -= OnTrainingCompleted;
            }

            if (TutorialMode)
            {
                _onboardingManger.SaveRideTutorialCompleted();
            }
            else
            {
                reverseTrialManager.FinishTraining(Training.MainRider.Distance);
            }
            
            base.DoFinishTraining();
        }

        /// <summary>
        /// Starts a warm-up once; a second call while one exists does nothing. The warm-up has its
        /// own training, career session and dialog, and the current values view switches to its
        /// main rider.
        /// </summary>
        public void StartWarmUp()
        {
            if (_warmUp != null)
                return;

            _warmUp = trainingManager.CreateWarmUpTraining(RouteData, trajectory, TrainingSessionId);
            _warmUp.StateChanged += OnTrainingStateChanged;
            _warmUp.Start();

            if (arController)
            {
                arController.InWarmUp = true;
            }

            AddCareerSession(_warmUp);

            Screen.ShowWarmUpDialog(EventMode);
            CurrentValuesViewController.SydenorRider = _warmUp.MainRider;
        }

        /// <summary>
        /// Ends the warm-up. The activity is saved only if the remote settings ask for it,
        /// completion analytics are sent without awaiting, and clearing the field turns InWarmup
        /// false so a later warm-up could start again.
        /// </summary>
        public void FinishWarmUp()
        {
            if (_warmUp == null)
                return;

            _warmUp.Finish();
            _warmUp.StateChanged -= OnTrainingStateChanged;
            CompleteFreeRideActivityProcess(_warmUp);
            _trainingAnalyticsManager.SendActivityCompletedAsync(_warmUp, VideoAvailable, ConnectionLimitation, GetPowerAvailableRatio()).AsyncCall();
            _warmUp = null;

            if (arController)
            {
                arController.InWarmUp = false;
            }

            Screen.HideWarmUpDialog();
            CurrentValuesViewController.SydenorRider = null;
        }

        /// <summary>
        /// Starts a cool-down once, with its own training, career session and dialog; repeated
        /// calls while one exists are ignored, which UpdateFinishedStatusConfirmed relies on.
        /// </summary>
        public void StartCoolDown()
        {
            if (_coolDown != null)
                return;

            _coolDown = trainingManager.CreateCoolDownTraining(RouteData, trajectory, TrainingSessionId);
            _coolDown.StateChanged += OnTrainingStateChanged;
            _coolDown.Start();
            AddCareerSession(_coolDown);

            Screen.ShowCooldownDialog();
            CurrentValuesViewController.SydenorRider = _coolDown.MainRider;

        }

        /// <summary>
        /// Ends the cool-down in the same way as FinishWarmUp: analytics, optional saving, handler
        /// removal, then the dialog and current values view are cleared.
        /// </summary>
        public void FinishCoolDown()
        {
            if (_coolDown == null)
                return;

            _coolDown.Finish();
            _trainingAnalyticsManager.SendActivityCompletedAsync(_coolDown, VideoAvailable, ConnectionLimitation, GetPowerAvailableRatio()).AsyncCall();
            CompleteFreeRideActivityProcess(_coolDown);
            _coolDown.StateChanged -= OnTrainingStateChanged;
            _coolDown = null;

            Screen.HideCoolDownDialog();
            CurrentValuesViewController.SydenorRider = null;
        }

        /// <summary>
        /// Closes without the online race check. Trainings are finished and their reports started
        /// before EndNetworkConnection disposes the network controller; then the activity is
        /// completed and, when saved, the app state session ends. The trainings are disposed last,
        /// after every step that reads them.
        /// </summary>
        public void ForceClose()
        {
            Log.Info("Closing training screen");

            base.Close();
            ResetCrashReporterHandler();
            FinishTrainings();
            EndNetworkConnection();
            CompleteActivityProcess(training, rideNextStarted, out var trainingWasSaved);

            if (trainingWasSaved)
            {
                signalRAppStateProvider?.EndTrainingSessionState();
            }

            _warmUp?.Dispose();
            Training?.Dispose();
            _coolDown?.Dispose();
        }

        /// <summary>
        /// In tutorial mode the end-with-recommended-route analytics go out first. An online race
        /// whose finish the server has not confirmed shows a confirmation dialog and stays open;
        /// otherwise ForceClose runs.
        /// </summary>
        public override void Close()
        {
            if (TutorialMode)
            {
                var testId = _abTestingManager.Store.GetInt("AB_RECOMMENDED_ROUTE", 80467).ToString();
                analyticEventManager.SendAbTestingAnalyticsAsync("ride_next", testId, "ride_next_end_with_recommended_route").AsyncCall(null, null, "Close");
            }

            if (ShowOnlineRaceConfirmDialog())
            {
                return;
            }

            Screen.HideGroupRideLeaderDisconnectedToast();

            ForceClose();
        }

        /// <summary>
        /// Reports the teleport confirmation dialog opening, and below closing, to the app state so
        /// the companion app can answer it through the dialog action handler.
        /// </summary>
        public void  OnOpenConfirmTeleportDialog()
        {
            signalRAppStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.ConfirmTeleport);
        }

        public void OnCloseConfirmTeleportDialog()
        {
            signalRAppStateProvider?.CloseTrainingSessionDialog(AppTrainingSessionDialogType.ConfirmTeleport);
        }

        /// <summary>
        /// True only in an online race with the main rider at the finish and the race controller's
        /// finish still unconfirmed; UpdateFinishedStatusConfirmed hides this dialog and starts
        /// cool-down once it is confirmed.
        /// </summary>
        private bool ShowOnlineRaceConfirmDialog()
        {
            bool isOnlineRace = OnlineRaceMode && Training.MainRider.IsAtFinish && networkController is NetworkControllerRaceRide networkControllerRaceRide && !networkControllerRaceRide.MultiplayerClientDataManager.IsFinishStatusConfirmed;

            if (isOnlineRace) Screen.ShowEndOnlineRaceConfirmationDialog();

            return isOnlineRace;
        }

        /// <summary>
        /// Clears the crash report metadata set during the ride: the training flag goes to NO and
        /// the partner and net rider counts are removed.
        /// </summary>
        private void ResetCrashReporterHandler()
        {
            loggingManager.SetUserMetadata("training", "NO");
            loggingManager.SetUserMetadata("partners", null);
            loggingManager.SetUserMetadata("net_riders", null);
        }

        /// <summary>
        /// Unknown when there is no network controller, as in tutorial mode.
        /// </summary>
        public ConnectionLimitationStatus ConnectionLimitation => networkController?.MultiplayerClientDataManager.ConnectionLimitation ?? ConnectionLimitationStatus.Unknown;

        /// <summary>
        /// Share of time since Start during which power data was present: 300 s with power over 600
        /// s gives 0.5. A duration that is not positive returns -1.
        /// </summary>
        public double GetPowerAvailableRatio()
        {
            var trainingDuration = Time.time - _startTime;

            return trainingDuration > 0 ? _powerAvailableTime / trainingDuration : -1;
        }

        private float _startTime;
        private float _powerAvailableTime;

        /// <summary>
        /// Sends the end-of-session reports: the trial challenge task, the count of valid completed
        /// live segments with the Strava status, and activity and performance analytics, then
        /// clears all trainings from the manager. The async calls are not awaited.
        /// </summary>
        private void FinishTrainings()
        {
            trialChallengeManager.FinishChallengeTaskActivity(Training, TrainingSessionId).AsyncCall();

            var numlivesegments = liveSegmentsController?.CompletedSegments?.Where(s => s.IsValid)?.Count() ?? 0;
            analyticEventManager.CreateEventDataCollector<LiveSegmentAnalyticsDataCollector>()
                .WithTrainingType(Training.AnalyticTrainingType)
                .WithCompletedCount(numlivesegments)
                .WithStravaStatus(liveSegmentsController?.ConnectionType ?? LiveSegmentConnectionType.None)
                .SendAsync().AsyncCall();

            loggingManager.FinishActivity();
            EndFrameRateMonitoring();
            SendTrainingAndPerformanceAnalyticsAsync().AsyncCall();
            trainingManager.ClearAllTrainings();
        }

        /// <summary>
        /// The monitoring object is copied to a local before the first await, because ForceClose
        /// calls EndNetworkConnection right after FinishTrainings and that sets the field to null.
        /// </summary>
        private async Task SendTrainingAndPerformanceAnalyticsAsync()
        {
            var networkMonitoring = _trainingNetworkMonitoring;
            await _trainingAnalyticsManager.SendActivityCompletedAsync(this);
            await SendPerformanceAnalyticEventsAsync();
            networkMonitoring?.Send(TrainingSessionId);
        }

        /// <summary>
        /// Removes every handler SetMultiplayer added, including the race split handler, then
        /// disposes and clears the controller and drops the monitoring reference.
        /// </summary>
        private void EndNetworkConnection()
        {
            if (networkController != null)
            {
                networkController.MultiplayerClientDataManager.RiderConnected -= NetworkController_OnRiderConnected;
                networkController.MultiplayerClientDataManager.RiderRemoved -= NetworkController_OnRiderRemoved;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;

                if (networkController is NetworkControllerRaceRide onlineRaceController)
                {
                    onlineRaceController.MultiplayerClientDataManager.SplitDataChanged -= OnlineRaceNetworkController_OnSplitDataChanged;
                }

                networkController.Dispose();
                networkController = null;
            }

            if (_trainingNetworkMonitoring == null)
                return;

            _trainingNetworkMonitoring = null;
        }

        protected bool AnimateViewModeChange() => training is not null && training.IsRunning;

        /// <summary>
        /// Builds the activity summary. Records, live segments and career levels are each fetched
        /// through TrySafeExecute so a failing widget does not stop the summary. Route and time
        /// trial get a route summary, group ride and race an event summary with the temporary
        /// leaderboard; any other type throws.
        /// </summary>
        protected override ActivitySummaryViewModel CreateSummary(ITrainingActivity activity)
        {
            var records = TrySafeExecute(() => personalRecordsManager.AnalyzeActivityForRecords(activity, Training.MainRider),
                "Error while getting personal records widget data for activity summary");

            var liveSegmentsViewViewModel = TrySafeExecute(() => new ActivitySummaryLiveSegmentsViewModel(liveSegmentsController?.CompletedSegments ?? new List<LiveSegmentResult>(), StravaConnectionType),
                "Error while getting live segments widget data for activity summary");

            var careerLevels = TrySafeExecute(() => careerManager.GetCareerLevels(),
                "Error while getting career level data for activity summary");

            return activity.ActivityType switch
            {
                ActivityTrainingType.Route or ActivityTrainingType.RouteTimeTrial
                    => new RouteActivitySummaryViewModel(activity, trainingCareerSessions, RouteData, null, records, careerLevels),
                ActivityTrainingType.GroupRide or ActivityTrainingType.Race =>
                    new EventActivitySummaryViewModel(activity, trainingCareerSessions, RouteData, EventData, null, records, careerLevels, TemporaryLeaderboard?.Select(r => r.ToContractData()).ToList()),
                _ => throw new ArgumentOutOfRangeException("ActivityType", "The controller does not support this type of training activity.")
            };
        }

        /// <summary>
        /// Returns null before a training exists; otherwise the training produces the lap.
        /// </summary>
        public Lap CreateLap()
        {
            if (training == null)
                return null;
            
            return Training.Lap();
        }

        /// <summary>
        /// Builds and pushes the menu, except in the tutorial. Video and map entries both follow
        /// whether the route has video. Find rider is disabled at the finish and removed where not
        /// allowed; the manual lap button is removed for multi-lap races, whose laps come from
        /// splits. Buttons are disabled while the end-ride or paused dialog shows.
        /// </summary>
        public override void ShowMenu()
        {
            if (TutorialMode)
                return;

            var menuScreen = UIScreen.CreateScreen<MenuScreen, MenuScreenDesktop, MenuScreenMobile, MenuScreenDesktop>();
            var menuController = menuScreen.Controller;
            
            menuScreen.Video.Active = RouteData.HasVideo;
            menuController.VideoAction = () =>
            {
                ShowVideo();
            };

            menuScreen.Map.Active = RouteData.HasVideo;
            menuController.MapAction = () =>
            {
                ShowMap();
            };
            menuController.ARUnavalailable = arController == null;
            
            if (settings.IsFindRiderAllowed())
            {
                menuScreen.FindRider.Button.Interactable = !Training.MainRider.IsAtFinish;
                menuController.FindRiderAction = Screen.ToggleFindRider;
                menuScreen.FindRider.IsOn = Screen.FindRiderView != null && Screen.FindRiderView.Active;
            }
            else
            {
                menuScreen.RemoveFindRiderButton();
            }

            menuScreen.Statistics.IsOn = Screen.StatisticsView != null && Screen.StatisticsView.Active;
            menuController.StatisticsAction = Screen.ToggleStatistics;

            if (IsMultiLap)
            {
                menuScreen.RemoveLapButton();
            }
            else
            {
                menuController.LapAction = () =>
                {
                    var lap = CreateLap();

                    Screen.ShowLap(lap);
                };
            }

            menuController.EndRideAction = EndRide;

            menuController.Race = IsRaceOrTimeTrialMode || EventMode;

            Screens.Push(menuScreen);
            
            menuScreen.Controller.SetDisabledButtons(Screen.EndRideConfirmationDialogDisplayed ||Screen.TrainingPausedDialogDisplayed , training == null || !training.IsRunning);
        }

        /// <summary>
        /// Just rides refresh the continue-or-restart dialog. Auto resume happens only outside
        /// warm-up and cool-down, for a paused training, when movement starts and autoResume is
        /// set. Any movement clears the auto-paused flag.
        /// </summary>
        protected override void OnMovingChanged(bool isMoving)
        {
            if (JustRide)
                Screen.CheckAndUpdateContinueOrRestartDialog(isMoving);

            if (_warmUp == null && _coolDown == null && training != null && training.IsPaused && isMoving && autoResume)
            {
                ResumeTraining();
            }

            if (isMoving)
            {
                autoPaused = false;
            }
        }

        /// <summary>
        /// Per frame: time sync, latency, finish confirmation, countdown, network, then the view
        /// parts. If UpdateTraining closed the screen for long inactivity it returns true, and the
        /// warm-up, cool-down and video updates are skipped for that frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            UpdateOnlineRaceTimeSync();
            CheckNetworkLatency();
            UpdateFinishedStatusConfirmed();
            UpdateCountDown();
            UpdateNetworkController();
            UpdateLapButton();
            UpdateRidersListIfNeeded();
            UpdateMagnetView();
            UpdateGhostRiders();
            UpdateLiveSegments();

            if (UpdateTraining()) return;
            UpdateWarmup();
            UpdateCooldown();
            UpdateVideoPlayerControl();
        }

        /// <summary>
        /// More than a minute before an event start, server time sync is restarted when it would
        /// expire within 10 minutes, since SecondsToStart and the countdown are based on that
        /// server time.
        /// </summary>
        private void UpdateOnlineRaceTimeSync()
        {
            if (EventMode && training.IsPrepared)
            {
                if (SecondsToStart > 60 && serverTimeSync.ServerTimeSynchronizationExpiresIn < SyncTimeRefreshTrigger)
                {
                    serverTimeSync.StartServerTimeSynchronization();
                }
            }
        }

        /// <summary>
        /// Samples latency at most once per second. A sample over 600 ms counts up and any other
        /// sample resets the count; the toast shows when the count passes 10, on the eleventh slow
        /// sample in a row, and the count starts over. Streamed video gets a message of its own.
        /// </summary>
        private void CheckNetworkLatency()
        {
            if (networkController == null)
            {
                return;
            }

            if (DateTime.UtcNow.Ticks - _lastLatencyCheckTimestamp < TimeSpan.TicksPerSecond)
            {
                return;
            }

            _lastLatencyCheckTimestamp = DateTime.UtcNow.Ticks;

            if (networkController.ClientLatency > MaxClientLatency)
            {
                _latencyOverMaximumCounter++;

                if (_latencyOverMaximumCounter > LatencyWarningDisplayInterval)
                {
                    var latencyMessage = video != null && video.VideoSource == VideoSource.Stream
                        ? I18n.Training.Get("latencyWarningDownloadVideoCycling", true)
                        : I18n.Training.Get("latencyWarning", true);

                    ToastFactory.Create(ToastStyle.Warning, latencyMessage).Show();
                    _latencyOverMaximumCounter = 0;
                }
            }
            else
            {
                _latencyOverMaximumCounter = 0;
            }
        }

        /// <summary>
        /// Lists visible riders furthest along first, filtered by a case-insensitive substring of
        /// the find-rider search text when it is not empty.
        /// </summary>
        public List<RiderWrapper> GetRidersList()
        {   
            var ridersTemp = Training.AllRiders.Where(r => !r.HiddenInRiderListViews)
                .OrderByDescending(r => r.RouteDistance).Select(r => r.ConvertToWrapperClass()).ToList();
            
            var searchInput = Screen.FindRiderView != null ? Screen.FindRiderView.SearchInputField.Text : null;

            if (!string.IsNullOrEmpty(searchInput))
            {
                ridersTemp = ridersTemp.Where(r => r.NameLong.ToLower().Contains(searchInput.ToLower())).ToList();
            }

            return ridersTemp.ToList();
        }

        /// <summary>
        /// In an online race, a confirmed finish starts cool-down only when the confirmation dialog
        /// was actually hidden. In a group ride, cool-down starts when the finish is confirmed or
        /// more than 4 seconds passed since the finish packet was sent; TimeSpan.MinValue marks a
        /// packet not yet sent.
        /// </summary>
        private void UpdateFinishedStatusConfirmed()
        {
            if (OnlineRaceMode)
            {
                if (networkController is NetworkControllerRaceRide onlineRaceNetworkController && onlineRaceNetworkController.MultiplayerClientDataManager.IsFinishStatusConfirmed)
                {
                    if (Screen.HideEndOnlineRaceConfirmationDialog())
                        StartCoolDown();
                }
            }
            
            if (GroupRideMode)
            {
                if (networkController is NetworkControllerGroupRide groupRideNetworkController)
                {
                    if (groupRideNetworkController.MultiplayerClientDataManager.IsFinishStatusConfirmed || groupRideNetworkController.MultiplayerClientDataManager.FinishPacketTimeStamp != TimeSpan.MinValue && groupRideNetworkController.TimeSinceFinishPacketSend(Clock.Now).TotalSeconds > 4)
                        StartCoolDown();
                }
            }
        }

        private void UpdateNetworkController()
        {
            networkController?.Update();
        }

        /// <summary>
        /// The desktop lap button is usable only while a training runs.
        /// </summary>
        private void UpdateLapButton()
        {
            if (Screen is TrainingScreenDesktop desktopScreen)
            {
                desktopScreen.LapButton.Interactable = training is { IsRunning: true };
            }
        }

        public void UpdateRidersListIfNeeded()
        {
            if (_needsUpdateRidersList)
            {
                Screen.ReloadRidersList(GetRidersList());
                _needsUpdateRidersList = false;
            }
        }

        /// <summary>
        /// Maps companion-app actions onto the screen's own actions. Camera modes go to the AR
        /// controller, lap creation shows the lap card just like the menu, and snapshots run
        /// without awaiting.
        /// </summary>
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
                case CompAppIncomingActionType.CreateLap:
                    var lap = CreateLap();
                    Screen.ShowLap(lap);
                    break;
                // Stop during warm-up ends the ride; with cool-down enabled it finishes the
                // training, hides the paused dialog and starts cool-down; otherwise EndRide runs,
                // which asks for confirmation while a training runs.
                case CompAppIncomingActionType.Stop:
                    if (_warmUp != null)
                    {
                        EndRide();
                    }
                    else if (CoolDownEnabled)
                    {
                        FinishTraining();
                        Screen?.HideTrainingPausedDialog();
                        StartCoolDown();
                    }
                    else
                    {
                        EndRide();
                    }

                    break;
                case CompAppIncomingActionType.EndWarmup:
                    // EndWarmup is ignored in events, where the countdown decides when the
                    // training starts.
                    if (EventMode)
                        return;
                    
                    FinishWarmUp();
                    StartTraining();
                    break;
                // EndCooldown finishes the cool-down and then EndRide closes, or asks for
                // confirmation if a training is still running.
                case CompAppIncomingActionType.EndCooldown:
                    FinishCoolDown();
                    EndRide();
                    break;
                case CompAppIncomingActionType.SetCameraModeAutoPanorama:
                    arController.SetVideoControlMode(VideoControlMode.AutoPanorama);
                    break;
                case CompAppIncomingActionType.SetCameraModeFrontView:
                    arController.SetVideoControlMode(VideoControlMode.Front);
                    break;
                case CompAppIncomingActionType.SetCameraModeRearView:
                    arController.SetVideoControlMode(VideoControlMode.Rear);
                    break;
                case CompAppIncomingActionType.ToggleGui:
                    ToggleGui();
                    break;
                case CompAppIncomingActionType.TakeSnapshot:
                    takeSnapshotManager.TakeManualSnapshotAsync().AsyncCall();
                    break;
            }
        }

        /// <summary>
        /// A companion-app position change follows the same rules as dragging the pin: only when
        /// pin drag is allowed, and through the teleport confirmation until a teleport has been
        /// used.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppChangePositionData>>.Handle(CompAppActionMessage<CompAppChangePositionData> message)
        {
            if (message.Action != CompAppIncomingActionType.ChangePosition)
                return;

            if (AltitudeChartController != null && AltitudeChartController.AllowPinDrag)
            {   
                ChangeMainRiderPosition(message.Data.Distance);
            }
        }

        void IHandle<CompAppActionMessage<KudosType>>.Handle(CompAppActionMessage<KudosType> message)
        {
            if (message.Action != CompAppIncomingActionType.SendKudos)
                return;

            kudosManager.SendKudos(message.Data);
        }

        /// <summary>
        /// Any connection state other than Connected makes the GUI visible again, so a canvas
        /// hidden from the companion app through ToggleGui does not stay hidden.
        /// </summary>
        void IHandle<CompAppConnectionMessage>.Handle(CompAppConnectionMessage message)
        {
            if (message.Action != CompAppState.Connected)
            {
                ForceSetGuiVisible();
            }
        }

        /// <summary>
        /// Runs one training frame and returns true only when long inactivity finished and closed
        /// the session. It updates reality level, the training, the update resolver (with the group
        /// leader id or -1, and whether live segments are off), auto pause, time display, charts,
        /// nearby riders, statistics when shown, splits and the video mode buttons.
        /// </summary>
        private bool UpdateTraining()
        {
            if (training == null)
                return false;
            
            if (CheckLongInactivityAndClose())
                return true;
            
            UpdateRealityLevel();
            Training.Update();

            updateResolver.Update(Training.MainRider.Id, GroupRideTraining?.Leader?.Id ?? -1, liveSegmentsController?.LiveSegmentsEnabled == false);
            
            CheckAndPerformAutoPause();

            var trainingTime = GetTrainingTime();
            
            Screen.SetTrainingTime(trainingTime);
            
            var leaderFirebaseUid = GroupRide?.LeaderId ?? LeaderNotSetFirebaseUid;

            AltitudeChartController.UpdateChart(Training.MainRider.Id, leaderFirebaseUid);
            DetailAltitudeChartController.UpdateChart(Training.MainRider);
            NearbyRidersController.UpdateList(Training.MainRider.Id, leaderFirebaseUid);

            if (StatisticsController.StatisticsDisplayed)
                StatisticsController.UpdateStatistics(Training.MainRider);

            UpdateSplits(trainingTime);

            if (Training != null && Training.MainRider != null && arController != null && arController.AR360Version)
            {
                Screen.ShowVideoModeButtons = ViewMode == TrainingViewMode.Video;
            }
            else
            {
                Screen.ShowVideoModeButtons = false;
            }
            
            return false;
        }

        /// <summary>
        /// Tutorial ghost riders join when the instruction at index 2 is shown.
        /// </summary>
        private void OnTutorialMessageVisibilityChange(bool shown, int index)
        {
            if (shown && index == 2 && GhostRidersController != null)
            {
                GhostRidersController.AddTutorialRiders();
            }
        }

        /// <summary>
        /// Long inactivity reported by the moving checker finishes the training and closes the
        /// screen.
        /// </summary>
        private bool CheckLongInactivityAndClose()
        {
            if (!movingChecker.IsLongInactive)
                return false;

            FinishTraining();
            Close();

            return true;
        }

        /// <summary>
        /// Auto pause runs the base logic only where the settings allow it.
        /// </summary>
        protected override void CheckAndPerformAutoPause()
        {
            if (!IsAutoPauseAllowed)
                return;
            
            base.CheckAndPerformAutoPause();
        }

        /// <summary>
        /// The remote reality level is applied every frame where the settings allow it to change.
        /// </summary>
        private void UpdateRealityLevel()
        {
            if (IsRealityLevelChangeAllowed)
                Training.RealityLevel = userSettingsManager.GetRemoteSettings().RealityLevel;
        }

        /// <summary>
        /// Hides the indicator when drafting is off. Strava riders are rebuilt as excluded ids
        /// every frame so they do not count for drafting. With an AR controller, drafting updates
        /// from the slope at the rider's distance and the speed; without one it resets. The
        /// indicator appears only while drafting is active and no notification is visible.
        /// </summary>
        protected override void UpdateDrafting()
        {
            Screen.DraftingIndicatorView.Active = DraftingEnabled;

            if (!DraftingEnabled)
                return;

            var draftingController = Training.MainRider.DraftingController;

            if (draftingController == null)
                return;

            draftingController.ExcludedRiderIds.Clear();

            foreach (var rider in Training.StravaRiders.Values)
            {
                draftingController.ExcludedRiderIds.Add(rider.Id);
            }

            if (arController != null)
            {
                var slope = Training.Route.GetSlope(Training.MainRider.RouteDistance);
                var speed = Training.MainRider.Speed;
                draftingController.Update(slope, speed, arController);
            }
            else
            {
                draftingController.Reset();
            }

            if (draftingController.IsDraftingActive)
            {
                if (!Screen.IsNotificationVisible)
                {
                    Screen.DraftingIndicatorView.Show(true);

                    Screen.DraftingIndicatorView.SetDraftingValue(draftingController, userSettingsRemote.DraftingDisplayUnit);
                }
            }
            else
            {
                Screen.DraftingIndicatorView.Hide(true);
            }

            Screen.DraftingIndicatorView.SetDraftingValue(draftingController, userSettingsRemote.DraftingDisplayUnit);
        }

        /// <summary>
        /// Split handling needs a splits checker and a network controller that reports the main
        /// rider initialised; with no network controller the nullable check fails and nothing
        /// updates. Inside a split the view shows when split info is on, and always for the finish
        /// split; it is hidden only when split info is off.
        /// </summary>
        private void UpdateSplits(double trainingTime)
        {
            if (_splitsChecker == null || networkController?.MultiplayerClientDataManager.IsMainRiderInit != true)
                return;

            _splitsChecker.Update(Training.MainRider.RouteDistance);
            var splitIndex = _splitsChecker.CurrentSplitIndex;

            if (splitIndex != -1 && (userSettingsLocal.ShowSplitInfo || splitIndex == _splitsChecker.FinishSplitIndex))
            {
                Screen.ShowSplitsView();

                if (SplitsController != null)
                {
                    var split = _splitsChecker.GetSplit(splitIndex);
                    var splitResults = _splitsChecker.GetSplitResults(splitIndex);

                    SplitsController.UpdateSplit(split, splitResults, Training.MainRider, trainingTime, false, OnlineRaceMode);
                }
            }
            else
            {
                if (!userSettingsLocal.ShowSplitInfo)
                {
                    Screen.HideSplitsView();
                }
            }
        }

        /// <summary>
        /// Shared empty list passed to the magnet view on frames without a leader, so no list is
        /// built for those frames.
        /// </summary>
        private static readonly List<IRouteRider> emptyRouteRidersList = new ();

        /// <summary>
        /// Shows the magnet view in magnet mode only. The main rider gets the time gap and 100
        /// minus the reality level, e.g. reality 70 gives 30. The disconnected overlay shows when
        /// there is no leader and it has not finished, and the detail view also gets every rider
        /// except the leader and the main rider.
        /// </summary>
        private void UpdateMagnetView()
        {
            Screen.MagnetView.Active = UseMagnetMode;

            if (!UseMagnetMode)
                return;

            var mainRider = GroupRideTraining.MainRider;
            var rideReality = GroupRideTraining.RideReality;

            Screen.MagnetView.UpdateMainRider(rideReality.TimeGap, 100 - rideReality.RealityLevel);
            Screen.MagnetView.ShowLeaderDisconnectedOverlay(GroupRideTraining.Leader == null && !GroupRideTraining.LeaderFinished);

            if (Screen.MagnetView is DetailMagnetView magnetView)
            {
                var otherRiders = emptyRouteRidersList;

                if (GroupRideTraining.Leader != null)
                    otherRiders = GroupRideTraining.AllRiders.Where(r => r.FirebaseUid != GroupRideTraining.Leader.FirebaseUid && r.FirebaseUid != GroupRideTraining.MainRider.FirebaseUid).ToList();

                magnetView.UpdateOtherRiders(otherRiders, rideReality.TimeGap, mainRider.RouteDistance, GroupRideTraining?.LeaderRouteDistance() ?? 0);
            }
        }

        /// <summary>
        /// In the reverse trial's free meters state, reports time and distance and refreshes the
        /// indicator. When riding may not continue, the training pauses and a reverse trial screen
        /// is pushed once; its end button finishes and force closes, and closing it refreshes the
        /// indicator.
        /// </summary>
        private void UpdateReverseTrial()
        {
            if (TutorialMode)
            {
                return;
            }

            if (!reverseTrialManager.IsInFreeMetersState)
                return;

            reverseTrialManager.UpdateTraining(Training.Time, Training.MainRider.Distance);

            if (!reverseTrialManager.CanContinueRiding && reverseTrialScreen == null)
            {
                PauseTraining();
                reverseTrialScreen = ReverseTrialScreenBase.Create();
                reverseTrialScreen.Controller.SetAsStartUpScreen();
                Screens.Push(reverseTrialScreen);

                reverseTrialScreen.EndTrainingClicked += () =>
                {
                    FinishTraining();
                    ForceClose();
                };
                reverseTrialScreen.Closed += () =>
                {
                    Screen.ToggleReverseTrialIndicator(reverseTrialManager.IsInFreeMetersState);
                };
            }
            Screen.UpdateReverseTrialIndicator(reverseTrialManager.MetersRidden, reverseTrialManager.TotalMetersAvailable, _unitSystem);
        }

        /// <summary>
        /// Ends the warm-up as soon as a countdown has a value, since the countdown leads into the
        /// start. Otherwise updates the warm-up, shows power, heart rate, warm-up time and the
        /// rider count (net riders plus the main rider), and mirrors the ride data to the app
        /// state.
        /// </summary>
        private void UpdateWarmup()
        {
            if (_warmUp == null)
                return;

            if (_countDown != float.MinValue)
            {
                FinishWarmUp();
                return;
            }

            _warmUp.Update();

            var power = _warmUp.MainRider.GetCurrentValue(SydenorAttribute.Power);
            var heartRate = _warmUp.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);
            var distance = _warmUp.Time;

            var ridersCount = Training.AllRiders.OfType<NetRider>().Count() + 1;

            Screen.SetWarmUpData(power, heartRate, distance, ridersCount);

            signalRAppStateProvider?.UpdateTrainingRideData(_warmUp);
        }

        /// <summary>
        /// Advances the cool-down and shows its power, heart rate and time, mirroring the ride data
        /// to the app state.
        /// </summary>
        private void UpdateCooldown()
        {
            if (_coolDown == null)
                return;

            _coolDown.Update();

            var power = _coolDown.MainRider.GetCurrentValue(SydenorAttribute.Power);
            var heartRate = _coolDown.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);

            Screen.SetCoolDownData(power, heartRate, _coolDown.Time);

            signalRAppStateProvider?.UpdateTrainingRideData(_coolDown);
        }

        /// <summary>
        /// Half a second after a teleport, video updates are allowed again and the marker resets.
        /// The auto camera switch counter advances only with AR 360 video, the user setting on, an
        /// unpaused training in progress and a moving rider.
        /// </summary>
        private void UpdateVideoPlayerControl()
        {
            if (_lastDistanceChanged != DateTime.MinValue)
            {
                var trainingTimeFromTeleportUsage = DateTime.UtcNow.Subtract(_lastDistanceChanged).TotalSeconds;
                if (trainingTimeFromTeleportUsage > 0.5)
                {
                    if (video != null)
                    {
                        video.VideoPlayerControl.AllowUpdate = true;
                    }
                    _lastDistanceChanged = DateTime.MinValue;
                }
            }

            if (arController != null && arController.AR360Version && userSettingsRemote.AutoCameraModeSwitch && training is { InProgress: true, IsPaused: false } && Training.MainRider.Speed > 0)
                arController.UpdateAutoCameraModeSwitchCounter(Time.deltaTime);
        }

        /// <summary>
        /// NaN power means no reading; each frame with a reading adds its delta time to the total
        /// that GetPowerAvailableRatio divides.
        /// </summary>
        protected override void UpdateTelemetry()
        {
            base.UpdateTelemetry();

            // Keep track of how long power data was available
            if (!double.IsNaN(Training.MainRider.GetCurrentValue(SydenorAttribute.Power)))
            {
                _powerAvailableTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Hides the progress view when no segment is active or live segments are off. A hidden
        /// view is opened only while no notification is visible, but progress is updated every
        /// frame while a segment is active.
        /// </summary>
        private void UpdateLiveSegments()
        {
            if (liveSegmentsController == null)
                return;

            liveSegmentsController.Update();

            var activeSegment = liveSegmentsController.FirstActiveSegment;

            if (activeSegment == null || activeSegment.Segment == null || !liveSegmentsController.LiveSegmentsEnabled)
            {
                Screen.HideLiveSegmentProgressView();
                return;
            }

            if (Screen.LiveSegmentProgressView == null || !Screen.LiveSegmentProgressView.Active)
            {
                if (!Screen.IsNotificationVisible)
                {
                    Screen.ShowLiveSegmentProgressView(activeSegment.SegmentName);
                }
            }

            Screen.UpdateLiveSegmentProgressView(activeSegment, _unitSystem);
        }

        /// <summary>
        /// Subscribed in StartTrainingInternal. Group rides finish and go to cool-down; races and
        /// time trials finish, build the temporary leaderboard from the finish split results and go
        /// to cool-down; other rides pause and close an open find-rider view.
        /// </summary>
        private void MainRider_FinishLineCrossed(IRouteRider rider)
        {
            if (GroupRideMode)
            {
                FinishGroupRide();
            }
            else if (IsRaceOrTimeTrialMode)
            {
                FinishTraining();
                
                if (_splitsChecker != null)
                {
                    var trainingTime = GetTrainingTime();
                    // Ranks the training time against the known finish results, with the online
                    // race flag passed through.
                    var position = SplitsHelper.GetSplitRank(trainingTime, _splitsChecker.FinishSplitResults,
                        OnlineRaceMode);

                    var currentRiderResult = CreateUserResult(Training.MainRider, trainingTime, position);
                    SetTemporaryLeaderboardResults(_splitsChecker.FinishSplitResults, currentRiderResult);
                }

                StartCoolDown();
            }
            else
            {
                PauseTraining();
                
                if (Screen.FindRiderView != null && Screen.FindRiderView.Active)
                    Screen.FindRiderView.Active = false;
            }
        }

        /// <summary>
        /// Finishes the training, starts cool-down and hides the magnet view; reached from the
        /// finish line or from the group training's completion event.
        /// </summary>
        private void FinishGroupRide()
        {
            FinishTraining();
            StartCoolDown();
            Screen.MagnetView.Active = false;
        }

        /// <summary>
        /// Runs while the training is prepared. Events derive the countdown from server time: above
        /// 7 s the warm-up countdown dialog updates and the frame ends, within 7 s _countDown takes
        /// the remaining time. Other sessions count down from 7 by frame time while this screen is
        /// on top. Once _countDown reaches 0 StartTrainingInternal is called, and the value is
        /// mirrored to the app state.
        /// </summary>
        private void UpdateCountDown()
        {
            if (training.IsPrepared)
            {
                if (EventMode)
                {
                    var secondsToStart = (float) SecondsToStart;

                    // Idle animations lock from 45 seconds before an event start.
                    if (arController != null && secondsToStart < 45)
                    {
                        arController.LockIdleAnimations = true;
                    }
                    
                    if (secondsToStart > CountDownTimeSeconds)
                    {
                        Screen.UpdateWarmUpCountdownDialog(secondsToStart);
                        return;
                    }
                    else
                    {
                        // We don't want to show the race countdown before the time in Unity is counted down to the start time.
                        // The race may already be in progress but the rider data may not be received yet.
                        Screen.HideWarmUpDialog();
                        _countDown = secondsToStart;
                    }
                }
                else
                {
                    // Returns while no countdown has started (float.MinValue) or after it has
                    // reached zero.
                    if (_countDown <= 0)
                        return;

                    if (!screen.IsOnTop)
                        return;

                    _countDown -= Time.deltaTime;
                }

                // Display the countdown only after the training start time has been reached and the riders data has been received.
                if ((EventMode && (networkController == null || networkController.DataReceived)) || !EventMode) 
                    Screen.ShowCountDown(_countDown, CountDownTimeSeconds);

                if (_countDown <= 0)
                {
                    StartTrainingInternal();
                }

                if (signalRAppStateProvider != null)
                {
                    signalRAppStateProvider.SetCountdown(_countDown);
                }
            }
        }

        /// <summary>
        /// Flips the canvas on or off and reports the new state to the app state provider.
        /// </summary>
        private void ToggleGui()
        {
            Canvas canvas = Screen.GetComponent<Canvas>();
            bool isGuiVisible = (canvas.enabled = !canvas.enabled);

            signalRAppStateProvider?.SetGuiState(isGuiVisible);
        }

        private void ForceSetGuiVisible()
        {
            Canvas canvas = Screen.GetComponent<Canvas>();

            canvas.enabled = true;
            signalRAppStateProvider?.SetGuiState(true);
        }

        /// <summary>
        /// Builds a user result from the rider's uid, the time in seconds as a TimeSpan and the
        /// rank, then fills in the rider's info.
        /// </summary>
        private static UserSplitResultData CreateUserResult(IRider rider, double time, int position)
        {
            var result = new UserSplitResultData
            {
                FirebaseUid = rider.FirebaseUid,
                Time = TimeSpan.FromSeconds(time),
                Position = position
            };

            return result.UpdateRiderInfo(rider);
        }
        /// <summary>
        /// Event trainings report event time, others their own time, and no training gives 0.
        /// </summary>
        private double GetTrainingTime()
        {
            return training switch
            {
                EventTraining eventTraining => eventTraining.EventTime,
                _ => training?.Time ?? 0
            };
        }
        
        /// <summary>
        /// Copies the results, adds the user's result when no entry has the same uid, sorts by time
        /// and keeps the full list as the temporary leaderboard. Only the top 5 go to the app state
        /// and the results dialog, with the user's own result beside them. A null list yields a
        /// leaderboard holding only the user.
        /// </summary>
        private void SetTemporaryLeaderboardResults(IReadOnlyCollection<UserSplitResultData> allResults, UserSplitResultData userResult)
        {
            var results = allResults == null ? new List<UserSplitResultData>() : new List<UserSplitResultData>(allResults);
            
            if (!results.Exists(result => result.FirebaseUid == userResult.FirebaseUid))
                results.Add(userResult);
            
            results = results.OrderBy(r => r.Time).ToList();

            TemporaryLeaderboard = results;

            var topResults = results.Take(5).ToList();

            signalRAppStateProvider.SetEventResult(topResults.Select(r => r.ToContractData()).ToList(), userResult.ToContractData());
            
            Screen.ShowResultsDialog(topResults, userResult);
        }

        /// <summary>
        /// Saves a warm-up or cool-down activity only when the remote setting asks for it.
        /// </summary>
        private void CompleteFreeRideActivityProcess(FreeRideTraining trainingToFinish)
        {
            if (!userSettingsManager.GetRemoteSettings().SaveWarmupAndCooldownActivity)
                return;
            
            CompleteActivityProcess(trainingToFinish, true, out _);
        }

        public override bool IsWarmUpOrCoolDownActive => InWarmup || InCooldown;

        /// <summary>
        /// Answers the teleport confirmation dialog from the companion app: Cancel and Continue
        /// call the same screen handlers as the dialog's buttons, and other dialogs or missing data
        /// are ignored.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            if (message.Action != CompAppIncomingActionType.DialogAction || message.Data == null)
                return;

            if (message.Data.Dialog != AppTrainingSessionDialogType.ConfirmTeleport)
                return;
            
            if (message.Data.Action == CompAppDialogActionType.Cancel)
            {
                Screen.OnTeleportConfirmationDialogCancel();
            }

            if (message.Data.Action == CompAppDialogActionType.Continue)
            {
                Screen.OnTeleportConfirmationDialogContinue();
            }
        }
        #endregion
    }
}
