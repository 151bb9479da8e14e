/*
 * Runs a training ride screen from setup to teardown. Initialize stores the screen settings and
 * pauses route video downloads, then lets the subclass build the training. For a video route it
 * then creates the video, AR, braking and drafting parts; for any other route it creates a map.
 * Each frame, Update polls readiness until the prepare callback can report Success, Cancel or a
 * timeout, and also drives telemetry, auto snapshots, the duration limit and the companion-app
 * ride data. Public start, pause, resume and finish guards call protected Do* hooks that
 * subclasses extend. Event-aggregator messages refresh cached settings, swap video streams and
 * push virtual gear state over the SignalR app-state provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using NodaTime;
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.RemoteControl;
using Sydenor.Backend.Device.Shifting.Message;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.PersonalRecords;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.PerformanceTest;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Snapshots;
using Sydenor.Backend.Snapshots.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.ReverseTrial;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Training;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Snapshots;
using Sydenor.UI.Sys.GraphicQuality;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Basic;
using Sydenor.UI.Sys.Video;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Training.Analytics;
using Sydenor.UI.Training.Map;
using Sydenor.UI.Training.Monitoring;
using Sydenor.UI.Training.Snapshots;
using Sydenor.UI.Training.TestRiders;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.ActivitySummary;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using PeldaRia.AR;
using PeldaRia.Analytics;
using PeldaRia.Logging;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;
using PeldaRia.Video;
using PeldaRia.Video.SXPlayer;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.Training
{
  /// <summary>
  /// Abstract Unity screen controller that handles aggregator messages for settings, video, career,
  /// gear, companion-app and device-set events. It also serves as the performance analytics data
  /// source passed to SendActivityPerformanceEventAsync.
  /// </summary>
  public abstract class BaseTrainingScreenController : UitkScreenController, IHandle<UserSettingsLocalChangedMessage>,
      IHandle<UserSettingsRemoteChangedMessage>, IHandle<VideoQualityChangedMessage>,
      IHandle<VideoHWAccelerationChangedMessage>, IHandle<CareerLevelChangedMessage>,
      IHandle<CareerAchievementCompletedMessage>, IHandle<CurrentGearChangedMessage>,
      IHandle<CompAppActionMessage<int>>, IHandle<DeviceSetDataChangedMessage>, IPerformanceAnalyticData
  {
    /// <summary>
    /// Selects the ride-screen widget customization and is passed to the AR and map controllers, so
    /// each subclass decides which layout variant they use.
    /// </summary>
    public abstract RideScreenVariant RideScreenVariant { get; }
    /// <summary>
    /// Returning null makes CompleteActivityProcess stop after starting the upload, so no summary
    /// screen is shown and the companion-app session is reported as ending.
    /// </summary>
    protected abstract ActivitySummaryViewModel CreateSummary(ITrainingActivity activity);

    /// <summary>
    /// Runs first in Initialize, before analytics, video, AR, braking, drafting and the reverse
    /// trial controller, all of which read training. Whatever it assigns to training is therefore
    /// what they see.
    /// </summary>
    protected abstract void InitTraining();
    protected abstract void InitMovingChecker();
    protected abstract void InitTestRidersController();
    protected abstract void OnMovingChanged(bool moving);
    protected abstract void UpdateShiftingControlsVisibility();
    protected abstract void UpdateDrafting();

    /// <summary>
    /// HandleDecrease and HandleIncrease are bound to the global InputController in OnAppear and
    /// unbound in OnClose.
    /// </summary>
    public abstract void HandleDecrease();

    public abstract void HandleIncrease();

    /// <summary>
    /// The career level handler calls this without awaiting it, so the returned task runs on its
    /// own.
    /// </summary>
    protected abstract Task TriggerLevelUpSnapshot(CareerLevelChange levelChangedInfo);

    /// <summary>
    /// Ride-time limit in seconds, compared with training.Time each frame. For example, a
    /// configured 4 hours becomes 14400 seconds.
    /// </summary>
    private readonly double maxTrainingDuration = TimeSpan.FromHours(AppConfig.MaxTrainingDurationInHours).TotalSeconds;
    /// <summary>
    /// Each of these three limits is in seconds and is compared with Clock.SecondsSince for its
    /// part's start timestamp. Half of the video limit, 20 seconds, also triggers the one-off
    /// fallback from a downloaded file to streaming.
    /// </summary>
    private const float PrepareVideoTimeout = 40;
    private const float PrepareARTimeout = 40;
    private const float PrepareMapTimeout = 40;

    /// <summary>
    /// Set from the dashboard end timestamp; Update logs the ride-screen init duration from it. If
    /// SetDashboardLoadingTimestamps is never called, it stays zero and the logged duration equals
    /// Clock.Now.
    /// </summary>
    private TimeSpan screenLoadingStartTimeStamp = TimeSpan.Zero;
    /// <summary>
    /// Reset by the quality and HW-acceleration handlers so that TrySetPerformanceTestMetadata
    /// reads the new player's metadata again.
    /// </summary>
    private bool performanceTestMetadataSet = false;

    /// <summary>
    /// One-shot guard so the init-duration metric is logged only on the first frame where the video
    /// is ready or absent.
    /// </summary>
    private bool videoLoadingTimeSet = false;
    /// <summary>
    /// CheckAndPerformAutoPause sets autoPaused and autoResume together, and ResumeTraining clears
    /// both.
    /// </summary>
    protected bool autoPaused = false;
    protected bool autoResume = false;
    protected bool rideNextStarted = false;
    /// <summary>
    /// Minimum gap in seconds between UpdateShiftingControlsVisibility calls from Update.
    /// </summary>
    protected float shiftingControlsUpdateIntervalInSeconds = 1.0f;

    protected TrainingScreen screen;
    protected AppSettingsManager appSettingsManager;
    protected IUserSettingsManager userSettingsManager;
    protected IRideScreenCustomizationManager customizationManager;
    protected IUserProfileManager userProfileManager;
    protected TrainingManager trainingManager;
    private IVideoPlayerUsedEventDataCollector videoPlayerUsedEventDataCollector;
    private RouteVideoManager routeVideoManager;
    protected CareerManager careerManager;
    protected WeeklyGoalManager weeklyGoalManager;
    private IVideoPlayerFactory playerFactory;
    protected TrainingScreenSettings settings;
    protected ITraining training;
    protected RouteVideo video;
    protected TrainingARController arController;
    protected UserSettingsDataLocal userSettingsLocal;
    protected UserSettingsDataRemote userSettingsRemote;

    protected Trajectory trajectory;

    protected ISignalRAppStateProvider signalRAppStateProvider;

    protected ITrialChallengeManager trialChallengeManager;
    protected RidersUpdateResolver updateResolver;
    protected IMotionChecker movingChecker;
    protected TrainingPlaybackHelper playbackHelper;
    protected IAnalyticEventManager analyticEventManager;
    private TrainingAnalyticsFpsCounter analyticsFpsCounter;
    private IPerformanceAnalyticsManager performanceAnalyticsManager;

    /// <summary>
    /// A set, so adding the same career session twice does not double its experience in the sums
    /// below.
    /// </summary>
    protected readonly HashSet<CareerTrainingSession> trainingCareerSessions = new HashSet<CareerTrainingSession>();

    protected TrainingMapController trainingMapController;

    protected ScreenshotMaker screenshotMaker;
    protected ITakeSnapshotsManager takeSnapshotManager;
    protected ISnapshotManager snapshotManager;
    protected IPersonalRecordsManager personalRecordsManager;
    protected ReverseTrialController reverseTrialController;
    protected ReverseTrialManager reverseTrialManager;
    protected ReverseTrialScreenBase reverseTrialScreen;
    protected ActivityBackupController backupController;

    protected TrainingAsyncDataProvider trainingAsyncDataProvider;

    protected BaseTestRidersController testRidersController;

    public bool IsPrepared { get; private set; }
    /// <summary>
    /// Focus mode turns off both video and map. VideoAvailable also needs the route to have video,
    /// and MapAvailable needs a non-video route.
    /// </summary>
    public bool VideoAvailable => RouteData.HasVideo && !settings.FocusMode;
    public bool MapAvailable => !RouteData.IsVideoRoute && !settings.FocusMode;

    protected BrakingController brakingController;
    protected DraftingController draftingController;
    private float lastShiftingControlsUpdateTime;
    /// <summary>
    /// Null until the first device-set check, so the first check only records the state and sends
    /// nothing to the companion app.
    /// </summary>
    private bool? previousShiftingActiveState;
    /// <summary>
    /// Reports 0 when no frame-rate monitoring service was resolved.
    /// </summary>
    public int LagsCount => trainingFrameRateMonitoring?.LagsCount ?? 0;

    protected TimeSpan TryAutoStartDelay => TimeSpan.FromSeconds(3);

    protected ARData ArData => settings?.ArData;
    protected RouteDetail RouteData => settings?.Route;

    /// <summary>
    /// False by default, so OnPrepared schedules TryAutoStartTraining only in subclasses that
    /// override this.
    /// </summary>
    protected virtual bool AllowsTrainingAutoStart => false;

    /// <summary>
    /// Sums per-session experience over the collected career sessions; the count check makes an
    /// empty set return 0.
    /// </summary>
    protected double ExperiencePedalling => trainingCareerSessions.Count > 0
                                               ? trainingCareerSessions.Sum(s => s.PedallingExperience)
                                               : 0;
    protected double ExperienceAchievements => trainingCareerSessions.Count > 0
        ? trainingCareerSessions.Sum(s => s.AchievementsExperience)
        : 0;
    protected UnitSystem UnitSystem => userProfileManager.GetUser().UnitSystem;

    private bool IsVideoPrepared => video != null && video.Prepared;
    public TrainingARController ARController => arController;
    public RidersUpdateResolver UpdateResolver => updateResolver;

    public TrainingMapController MapController => trainingMapController;

    private bool IsARPrepared => arController != null && arController.IsPrepared;

    private bool IsMapPrepared => trainingMapController != null && trainingMapController.IsPrepared;

    private IActivityManager activityManager;
    private ITrainingActivityFactory trainingActivityFactory;

    /// <summary>
    /// Only UpdatePrepared polls this token; it does not cancel any of the async loading started
    /// here.
    /// </summary>
    private CancellationToken prepareCancellationToken;
    /// <summary>
    /// Can be invoked more than once with different results. For example, Cancel or a timeout can
    /// be reported and then, if loading still completes later, Success. The map's error callback
    /// can also invoke it.
    /// </summary>
    private Action<TrainingPreparedResult, TrainingScreen> prepareFinished;

    protected ITrainingFrameRateMonitoring trainingFrameRateMonitoring;
    protected PerformanceTestController performanceTestController;

    /// <summary>
    /// Route video ids whose downloads PauseVideoDownloads stopped; Close resumes them.
    /// </summary>
    private List<int> pausedVideoDownloads;

    /// <summary>
    /// These three timestamps stay null for parts that were never started, so CheckPreparedTimeout
    /// ignores those parts. The video timestamp is reset when the downloaded-file fallback switches
    /// to streaming.
    /// </summary>
    private TimeSpan? startInitVideoTimestamp;
    private TimeSpan? startInitARTimestamp;
    private TimeSpan? startInitMapTimestamp;
    /// <summary>
    /// Makes the downloaded-video fallback in UpdatePrepared run at most once per screen.
    /// </summary>
    private bool downloadedVideoFailCheckDone;

    /// <summary>
    /// isPrepareCancelled and isPrepareTimedOut make sure Cancel and the timeout check are each
    /// handled once in UpdatePrepared.
    /// </summary>
    private bool isPrepareCancelled;
    private bool isPrepareTimedOut;

    protected IFeatureFlagManager featureFlagManager;

    public bool IsPaused => training?.IsPaused ?? false;

    /// <summary>
    /// FPS analytics and auto-quality analytics are paused whenever this is false, which by default
    /// means whenever the training is not running.
    /// </summary>
    protected virtual bool ShouldUpdateAnalyticsFpsCounter =>
        training?.IsRunning ?? false;

    /// <summary>
    /// Treated as None until local user settings have been loaded in Initialize.
    /// </summary>
    protected PerformanceTestMode PerformanceTestMode => userSettingsLocal != null
        ? userSettingsLocal.PerformanceTestMode
        : PerformanceTestMode.None;

    protected bool IsPerformanceTestActive => PerformanceTestMode != PerformanceTestMode.None;

    /// <summary>
    /// Resolves the services every later step uses from the IoC container. Initialize reads several
    /// of them, so it must run after Awake.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();

      screen = gameObject.GetComponent<TrainingScreen>();

      appSettingsManager = IoC.Get<AppSettingsManager>();

      userSettingsManager = IoC.Get<IUserSettingsManager>();
      customizationManager = IoC.Get<IRideScreenCustomizationManager>();
      trainingManager = IoC.Get<TrainingManager>();
      routeVideoManager = IoC.Get<RouteVideoManager>();
      careerManager = IoC.Get<CareerManager>();
      weeklyGoalManager = IoC.Get<WeeklyGoalManager>();
      analyticEventManager = IoC.Get<IAnalyticEventManager>();
      playerFactory = IoC.Get<IVideoPlayerFactory>();
      signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
      takeSnapshotManager = IoC.Get<ITakeSnapshotsManager>();
      snapshotManager = IoC.Get<ISnapshotManager>();
      videoPlayerUsedEventDataCollector =
          new BasicVideoPlayerUsedEventDataCollector(analyticEventManager);
      trialChallengeManager = IoC.Get<ITrialChallengeManager>();
      reverseTrialManager = IoC.Get<ReverseTrialManager>();
      activityManager = IoC.Get<IActivityManager>();
      trainingActivityFactory = IoC.Get<ITrainingActivityFactory>();
      personalRecordsManager = IoC.Get<IPersonalRecordsManager>();
      featureFlagManager = IoC.Get<IFeatureFlagManager>();
      userProfileManager = IoC.Get<IUserProfileManager>();
      trainingFrameRateMonitoring = IoC.Get<ITrainingFrameRateMonitoring>();
      performanceAnalyticsManager = IoC.Get<IPerformanceAnalyticsManager>();

      // Added here so DoStartTraining can begin activity backup monitoring when the ride starts.
      backupController = gameObject.AddComponent<ActivityBackupController>();
      gameObject.AddComponent<SimulatorNotificationController>();
    }

    /// <summary>
    /// The callback receives the preparation result later from UpdatePrepared or the map error. The
    /// token is kept only for polling there.
    /// </summary>
    public virtual void Initialize(TrainingScreenSettings screenSettings, CancellationToken ct,
        Action<TrainingPreparedResult, TrainingScreen> prepareFinishedCallback)
    {
      settings = screenSettings;
      prepareFinished = prepareFinishedCallback;
      prepareCancellationToken = ct;
      // Cached copies of the user settings; the settings-changed handlers replace them when new
      // data arrives.
      userSettingsLocal = userSettingsManager.GetLocalSettings();
      userSettingsRemote = userSettingsManager.GetRemoteSettings();
      trajectory = RouteUtils.TrajectoryForRoute(settings.Route);
      // Built before the route-specific setup because InitAR hands this resolver to the AR
      // controller and copies its start-order flag.
      updateResolver = new RidersUpdateResolver(settings);

      // Stops background video downloads for the ride; Close resumes the same ids.
      PauseVideoDownloads();

      InitTraining();
      InitAnalytics();
      InitMovingChecker();

      // Video routes get video, AR, braking and drafting, and other routes get a map. Each Init
      // method checks its own availability and can do nothing.
      if (settings.Route.IsVideoRoute)
      {
        // InitAR returns early without a video, braking needs the video's sync source, and
        // drafting needs the AR controller, so this order is needed.
        InitVideo();
        InitAR();
        InitBrakingController();
        InitDraftingController();
      }
      else
      {
        InitMap();
      }

      InitTestRidersController();

      screenshotMaker = gameObject.AddComponent<ScreenshotMaker>();
      // On map routes arController is null here, and the snapshot session receives it as null.
      takeSnapshotManager.SetNewSession(settings.SessionId, training, screenshotMaker, arController, settings.ActivityTrainingType);

      reverseTrialController = gameObject.AddComponent<ReverseTrialController>();
      // The cast yields null when the training is not a real-rider training, and that null is
      // passed to the reverse trial controller.
      reverseTrialController.Init(reverseTrialManager, settings, training as IRealRiderTraining<BaseRouteRider>);
      reverseTrialController.OnTrialExceededAction = OnReverseTrialExceeded;

      if (GraphicsQualityController.SharedInstance)
      {
        GraphicsQualityController.SharedInstance.StartTraining();
      }

      if (training != null)
      {
        // Unsubscribed in DoFinishTraining; each state change is forwarded to the companion-app
        // state and gear sync.
        training.StateChanged += OnTrainingStateChanged;
      }

      InitTrainingAsyncDataProvider();
      UpdateShiftingControlsVisibility();
    }

    /// <summary>
    /// Destroys the video, AR and map objects, resumes the paused downloads, then pops the screen
    /// stack down to this screen before closing it.
    /// </summary>
    public virtual void Close()
    {
      if (video != null)
      {
        Destroy(video.gameObject);
      }

      if (arController != null)
      {
        Destroy(arController.gameObject);
      }

      if (trainingMapController != null)
      {
        Destroy(trainingMapController.gameObject);
      }

      ResumeVideoDownloads();

      // Removes any screens pushed above this one so that closing this screen leaves a consistent
      // stack.
      Screens.PopTo(screen);
      screen.Close();
    }

    public IGraphicsQualityStatus GetGraphicsQualityStatus()
    {
      return GraphicsQualityController.SharedInstance;
    }

    public TrainingAnalyticsFpsData GetTrainingFpsData()
    {
      // The counter is created during Initialize, so this needs Initialize to have run first.
      return analyticsFpsCounter.Create();
    }

    public virtual void ShowRideAlert(RideAlertData data) { }

    public void SetDashboardLoadingTimestamps(
        TimeSpan dashboardLoadingStartTimestamp,
        TimeSpan dashboardLoadingEndTimestamp)
    {
      // The dashboard end time becomes the start point for the ride-screen init duration measured
      // in Update.
      screenLoadingStartTimeStamp = dashboardLoadingEndTimestamp;
      var dashboardInitDuration = dashboardLoadingEndTimestamp.Subtract(dashboardLoadingStartTimestamp);
      Log
          .ForInfoEvent()
          .Message(
              "training screen initialization -> dashboardInitDuration: {Duration}",
              dashboardInitDuration)
          .WithDuration(dashboardInitDuration)
          .Log();
    }

    protected virtual void Update()
    {
      //send metric once video loaded for first time only
      if (!videoLoadingTimeSet)
      {
        // This is equivalent to video being null or prepared. On map routes or without video, the
        // metric is logged on the first frame.
        if ((video != null && video.Prepared) || video == null)
        {
          TimeSpan rideScreenInitDuration = Clock.Now.Subtract(screenLoadingStartTimeStamp);
          Log.ForInfoEvent()
             .Message(
                 "training screen initialization info saved -> rideScreenInitDuration: {Duration}",
                 rideScreenInitDuration)
             .WithDuration(rideScreenInitDuration)
             .Log();
          videoLoadingTimeSet = true;
        }
      }

      // The per-frame steps run in a fixed order: the motion check, test riders, drafting,
      // telemetry, readiness polling, performance metadata, auto snapshot, then the duration
      // limit.
      movingChecker?.CheckActivity();

      UpdateTestRiders();

      UpdateDrafting();

      UpdateTelemetry();

      UpdatePrepared();

      TrySetPerformanceTestMetadata();

      takeSnapshotManager.TryTakeAutoSnapshot();

      // Can finish and close the screen in the middle of this frame; the later steps still run for
      // this frame.
      CheckMaxTrainingDurationAndClose();

      // Throttles shifting-control refreshes; with the default 1.0 s interval they run at most
      // about once a second.
      if (Time.time - lastShiftingControlsUpdateTime > shiftingControlsUpdateIntervalInSeconds)
      {
        UpdateShiftingControlsVisibility();
        lastShiftingControlsUpdateTime = Time.time;
      }

      // Sends the current training and sorted rider list to the companion-app state every frame.
      signalRAppStateProvider?.UpdateTrainingRideData(training, updateResolver.SortedRiders);
    }

    /// <summary>
    /// Builds the activity and saves the career session, then starts the upload without awaiting it
    /// and shows a summary unless told to skip. The out flag is true on every early return and
    /// becomes false only once the summary screen is pushed.
    /// </summary>
    protected void CompleteActivityProcess(ITraining trainingToComplete, bool skipSummaryScreen,
        out bool shouldEndCompAppTrainingSession)
    {
      shouldEndCompAppTrainingSession = true;

      ITrainingActivity activity;
      try
      {
        activity = trainingActivityFactory.CreateActivity(trainingToComplete);
        careerManager.SaveSession(trainingToComplete.CareerSession);
      }
      catch (Exception e)
      {
        // Validation failures return silently, while any other exception is logged. In both cases
        // no upload or summary happens.
        if (e is not ActivityValidationException)
        {
          Log.Error(e, "Unexpected error when creating activity from training [TrainingType: {TrainingId}]",
              trainingToComplete.TrainingType);
        }

        return;
      }

      // Snapshots are persisted without user selection only when no summary screen will offer a
      // choice and the activity phase is Normal.
      var willUploadSnapshotsWithoutSelection = skipSummaryScreen && activity.ActivityPhase == ActivityPhase.Normal;
      // Runs without awaiting, so the summary screen appears while the upload continues.
      RunActivityUpload(activity, willUploadSnapshotsWithoutSelection).AsyncCall();

      if (skipSummaryScreen)
      {
        return;
      }

      var summary = CreateSummary(activity);
      if (summary == null)
      {
        return;
      }

      var appTrainingSessionSummaryData = AppTrainingSessionSummaryDataFactory.CreateSummary(summary);
      signalRAppStateProvider?.SetTrainingSessionSummary(appTrainingSessionSummaryData, summary.TrainingSessionId);

      var summaryScreen = UitkScreensManager.Instance.InstantiateScreen<ActivitySummaryScreen>();
      summaryScreen.Set(summary, settings.FocusMode);
      // In exhibition mode the summary is pushed over the current stack instead of first
      // navigating to the dashboard home tab.
      if (!appSettingsManager.Load().ExhibitionMode)
      {
        Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.HomeTab));
      }

      Screens.Push(summaryScreen);
      shouldEndCompAppTrainingSession = false;
    }

    /// <summary>
    /// Uploads the activity. When asked to, it then persists the already uploaded snapshots'
    /// selected media against the returned server id. A null server id skips the snapshot step with
    /// a warning.
    /// </summary>
    private async Task RunActivityUpload(ITrainingActivity activity, bool uploadSnapshotsWithoutSelection)
    {
      var serverId = await activityManager.UploadActivityAsync(activity);

      if (!uploadSnapshotsWithoutSelection)
      {
        return;
      }

      if (serverId == null)
      {
        Log.Warn("ServerId is null, skipping snapshot upload.");
        return;
      }

      var summary = await snapshotManager.GetUploadedSnapshots(activity.TrainingSessionId);
      var info = new PersistMediaActivityInfo(
          serverId, activity.LocalId, activity.TrainingSessionId, summary.SelectedMedia.ToList());
      await snapshotManager.PersistSelectedSnapshots(info);
    }

    protected virtual void HandleKudos()
    {
    }

    protected virtual void HandleScreenshot()
    {
      Log.Debug("Screenshot action triggered on BaseTrainerScreenController");
      takeSnapshotManager.TakeManualSnapshotAsync().AsyncCall();
    }

    /// <summary>
    /// Chooses a stream quality and hands the matching URLs to the player. With AVR support and
    /// auto quality, 1440 is used if the 2K flag is on and 1080 otherwise. A fixed quality of 0 or
    /// less, or 1440 without the flag, becomes 720; for example, a saved 1440 with the flag off
    /// streams at 720.
    /// </summary>
    private void SetupVideoStreamUrl(AppSettingsData appSettingsData, out int quality)
    {
      var use2kVideoQuality = featureFlagManager.GetBool(FeatureFlag.VideoStream2K, false);
      if (video.SupportsAvr && (appSettingsData.VideoAutoQuality || use2kVideoQuality))
      {
        if (appSettingsData.VideoAutoQuality)
        {
          quality = use2kVideoQuality ? 1440 : 1080;
        }
        else
        {
          quality = appSettingsData.VideoQuality;
          // && binds tighter than ||, so this reads as quality at or below 0, or quality 1440
          // without the 2K flag.
          if (quality <= 0 || quality == 1440 && !use2kVideoQuality)
          {
            quality = 720;
          }
        }

        var videos = RouteUtils.GetVideos(settings.Route, quality);
        var urls = videos?.Select(v => v.Url).ToList();
        // When no video list exists for the quality, only a warning is logged and the player keeps
        // its current URL. The out quality is still set.
        if (urls == null)
        {
          Log.Warn("No stream videos for quality {Quality}", quality);
          return;
        }

        // With auto quality the player starts at track index 1. With a fixed quality it starts at
        // the last URL returned. If the route has no videos for the quality, no stream is set up.
        var startingQualityIndex = appSettingsData.VideoAutoQuality ? 1 : urls.Count - 1;

        video.SetVideoUrl(urls, startingQualityIndex, VideoSource.Stream,
          arController != null ? arController.Route.CameraPositions.Length : 0);
        Log.Info("Setup video player videourl: {Uri}", string.Join(", ", urls));
        // Runs without awaiting; header checks never block player setup.
        LogVideoHttpResponseHeaders(urls).AsyncCall();
      }
      else
      {
        quality = appSettingsData.VideoQuality;
        if (quality <= 0 || quality == 1440 && !use2kVideoQuality)
        {
          quality = 720;
        }

        // The null-conditional gives a null URL when no video matches the quality, and that value
        // is passed on as is.
        var url = RouteUtils.GetVideoForQuality(settings.Route, quality)?.Url;
        video.SetVideoUrl(url, VideoSource.Stream,
          arController != null ? arController.Route.CameraPositions.Length : 0);
        Log.Info("Setup video player videourl: {Uri} quality: {Quality}", url, quality);
        LogVideoHttpResponseHeaders(new[] { url }.ToList()).AsyncCall();
      }
    }

    /// <summary>
    /// Sends a HEAD request for each URL in turn on the Videos queue, then records the cache-status
    /// and storage-class headers in the SXPlayer dictionaries keyed by URL. A missing header stores
    /// null. Any exception removes every URL of this call from both dictionaries.
    /// </summary>
    private async Task LogVideoHttpResponseHeaders(
        List<string> urls,
        CancellationToken ct = default)
    {
      try
      {
        if (urls == null || urls.Count == 0)
        {
          return;
        }

        var httpRequestManager = IoC.Get<IHttpRequestManager>();
        var responses = new List<(string url, HttpResponseMessage response)>();

        foreach (var url in urls)
        {
          var operation = new HttpRequestOperation(
              new HttpRequestMessage(HttpMethod.Head, url),
              HttpCompletionOption.ResponseHeadersRead,
              ct
          );
          // Requests are awaited one at a time, so a failure stops before any result of this call
          // is written.
          var response = await httpRequestManager
              .AddOperation(operation, QueueId.Videos)
              .ConfigureAwait(false);

          responses.Add((url, response));
        }

        foreach (var (url, response) in responses)
        {
          string cacheStatus = null;
          if (response.Headers.TryGetValues("X-Cache-Status", out var headerValues))
          {
            cacheStatus = string.Join(",", headerValues);
          }

          string storageClass = null;
          if (response.Headers.TryGetValues("x-goog-storage-class", out var storageHeaderValues))
          {
            storageClass = string.Join(",", storageHeaderValues);
          }

          SXPlayer.MediaCdnCacheStatus[url] = cacheStatus;
          SXPlayer.MediaCdnStorageClass[url] = storageClass;
        }
      }
      catch (Exception e)
      {
        foreach (var url in urls)
        {
          SXPlayer.MediaCdnCacheStatus.TryRemove(url, out _);
          SXPlayer.MediaCdnStorageClass.TryRemove(url, out _);
        }

        Log.Warn("Video HTTP response headers check failed: {Message}", e.Message);
      }
    }

    /// <summary>
    /// Tells the companion app whenever shifting switches between active and inactive. It then
    /// enables on-screen virtual shifting per the user setting, but only for a resistance
    /// controller that supports virtual gearing and a device set without a remote control.
    /// </summary>
    protected void CheckAndUpdateVirtualShiftingControllerIfNeeded(BikeDeviceSet deviceSet)
    {
      var resistanceController = deviceSet?.ResistanceController;
      var remoteControlController = deviceSet?.RemoteControlController;

      var currentState = resistanceController?.ShiftingController?.ShiftingActive ?? false;
      if (previousShiftingActiveState.HasValue && previousShiftingActiveState.Value != currentState)
      {
        SendVirtualGearStateToCompApp();
      }

      previousShiftingActiveState = currentState;

      if (resistanceController?.ShiftingController is null || !resistanceController.SupportVirtualGearing)
      {
        return;
      }

      // With a remote control present, on-screen shifting permission is left unchanged.
      if (remoteControlController != null)
      {
        return;
      }

      resistanceController.ShiftingController.AllowVirtualShifting(userSettingsLocal.OnScreenVirtualShiftingEnabled);
    }

    /// <summary>
    /// Returns true when a remote control exists but is not connected, including when its device is
    /// null. Otherwise the buttons are enabled only if shifting is active and on-screen virtual
    /// shifting is allowed in local settings.
    /// </summary>
    protected virtual bool AreShiftingButtonsEnabled(BikeDeviceSet deviceSet)
    {
      var remoteControlController = deviceSet?.RemoteControlController;
      var isRemoteControlNotConnected = remoteControlController != null &&
                                        remoteControlController.Device?.ConnectionStatus !=
                                        DeviceConnectionStatus.Connected;
      if (isRemoteControlNotConnected)
      {
        return true;
      }

      var shiftingController = deviceSet?.ResistanceController?.ShiftingController;
      return shiftingController is { ShiftingActive: true } && userSettingsLocal.OnScreenVirtualShiftingEnabled;
    }

    /// <summary>
    /// Creates the route video player. It prefers a downloaded file with its info record and
    /// otherwise falls back to streaming. It then reports which player, quality and source were
    /// used to analytics.
    /// </summary>
    protected virtual void InitVideo()
    {
      if (!VideoAvailable)
      {
        return;
      }

      startInitVideoTimestamp = Clock.Now;

      var go = new GameObject("Video") { layer = 9 };
      var appSettingsData = appSettingsManager.Load();

      video = go.AddComponent<RouteVideo>();
      video.SetVideoPoints(settings.Route.VideoPoints);

      var videoDownloaded = routeVideoManager.ContainsVideoFile(settings.Route.Id);
      var videoInfo = routeVideoManager.GetVideoInfo(settings.Route.Id);
      // A downloaded file counts only together with its info record. A file without info is
      // deleted below and streamed instead.
      var localVideoAvailable = videoDownloaded && videoInfo != null;

      var quality = 0;

      if (localVideoAvailable)
      {
        var path = routeVideoManager.GetVideoFilePath(settings.Route.Id);
        // When reached from Initialize, InitAR has not run yet, so the frame count passed here is
        // 0; InitAR sets StreamFrameCount afterwards.
        video.SetVideoUrl(path, VideoSource.File,
          arController != null ? arController.Route.CameraPositions.Length : 0);
        quality = videoInfo.Quality;
        Log.Info("Setup video player videourl: {Uri} quality: {Quality}", path, videoInfo.Quality);
      }
      else
      {
        if (videoDownloaded && videoInfo == null)
        {
          Log.Warn("Video file downloaded but its video info file not exist!");
          routeVideoManager.DeleteVideo(settings.Route.Id);
        }

        SetupVideoStreamUrl(appSettingsData, out quality);
      }

      // Tells frame-rate monitoring whether playback uses a local file, so its statistics can tell
      // local and streamed runs apart.
      trainingFrameRateMonitoring.VideoIsDownloaded = localVideoAvailable;

      var localSettingsPlayerPreference = userSettingsManager.GetLocalSettings()
          .VideoPlayerPreference;
      var playerType = playerFactory.ResolvePlayerPreference(localSettingsPlayerPreference);
      videoPlayerUsedEventDataCollector
          .WithRoutId(settings.Route.Id)
          .WithVideoQuality(quality)
          .WithPlayerPreferences(localSettingsPlayerPreference)
          .WithVideoPlayerType(playerType)
          .WithDownloadedVideo(localVideoAvailable)
          .SendAsync()
          .AsyncCall();
    }

    /// <summary>
    /// Creates the map for non-video routes. A map load error is reported at once through the
    /// prepare callback as MapError.
    /// </summary>
    protected virtual void InitMap()
    {
      if (!MapAvailable)
      {
        return;
      }

      startInitMapTimestamp = Clock.Now;
      var go = new GameObject("Map");
      trainingMapController = go.AddComponent<TrainingMapController>();

      trainingMapController.Initialize(settings.Route.Geometry,
          () => prepareFinished?.Invoke(TrainingPreparedResult.MapError, screen),
          RideScreenVariant);
    }

    /// <summary>
    /// Needs both video and AR data. The braking controller uses the AR route's trajectory
    /// curvatures and the video sync source, and it is attached only to a real-rider training's
    /// main rider.
    /// </summary>
    private void InitBrakingController()
    {
      if (video == null || ArData == null)
      {
        return;
      }

      brakingController = new BrakingController(settings.ArRoute.TrajectoryCurvatures, video.VideoPlayerControl.VideoSyncSource);

      var realRiderTraining = training as IRealRiderTraining<BaseRouteRider>;
      if (realRiderTraining is null)
      {
        return;
      }

      realRiderTraining.MainRider.SetBrakingController(brakingController);
    }

    /// <summary>
    /// Drafting is built only when an AR controller exists and the training has a real main rider,
    /// whose id and physical model it uses.
    /// </summary>
    private void InitDraftingController()
    {
      if (arController == null)
      {
        return;
      }

      if (training is not IRealRiderTraining<BaseRouteRider> realRiderTraining)
      {
        return;
      }

      draftingController = new DraftingController(realRiderTraining.MainRider.Id, realRiderTraining.MainRider.PhysicalModel);

      realRiderTraining.MainRider.SetDraftingController(draftingController);
    }

    /// <summary>
    /// Builds the AR controller over the video and applies the remote camera, panorama and
    /// power-unit settings. It starts paused. Any exception destroys the AR object and is logged,
    /// so the route can continue without AR.
    /// </summary>
    protected virtual void InitAR()
    {
      if (video == null || ArData == null)
      {
        return;
      }

      try
      {
        startInitARTimestamp = Clock.Now;
        var go = new GameObject("AR") { layer = 9 };
        arController = go.AddComponent<TrainingARController>();
        arController.Initialize(video, ArData, trajectory, settings.ArRoute, settings.Friends, RideScreenVariant);
        arController.SetUpdateResolver(updateResolver);
        arController.AllowStartOrder = updateResolver.AllowStartOrder;
        arController.AllowPanorama = userSettingsManager.GetRemoteSettings().AllowPanorama;
        arController.RiderCameraDistance = userSettingsManager.GetRemoteSettings().RiderCameraDistance;
        arController.OtherRidersPowerUnit = customizationManager.GetNearbyRidersWidget(RideScreenVariant).IndicatorUnit;
        arController.Pause();

        if (video != null)
        {
          // Syncs the player's stream frame count with the AR camera positions, which InitVideo
          // could not know earlier.
          video.VideoPlayer.StreamFrameCount = arController.Route != null ? arController.Route.CameraPositions.Length : 0;
        }
      }
      catch (Exception e)
      {
        if (arController != null)
        {
          Destroy(arController.gameObject);
        }

        Log.Error(e, "Loading asset file failed: {Message}", e.Message);
      }
    }

    protected virtual void InitTrainingAsyncDataProvider()
    {
      trainingAsyncDataProvider = new TrainingAsyncDataProvider(settings);
    }

    /// <summary>
    /// Called every second once scheduled by OnPrepared. It stops its own repetition if the
    /// training is not prepared, waits while the rider is not moving, and starts the ride once
    /// motion is detected.
    /// </summary>
    protected virtual void TryAutoStartTraining()
    {
      if (training == null)
      {
        return;
      }

      if (!training.IsPrepared)
      {
        CancelInvoke($"{nameof(TryAutoStartTraining)}");
        return;
      }

      if (movingChecker is not { IsActive: true })
      {
        return;
      }

      StartTraining();
    }

    protected virtual void UpdateTelemetry()
    {
      if (video != null)
      {
        // The second argument tells the monitor when another screen covers this one.
        trainingFrameRateMonitoring.CheckFrameRate(video, !screen.IsOnTop);
      }

      if (analyticsFpsCounter != null)
      {
        analyticsFpsCounter.IsPaused = !ShouldUpdateAnalyticsFpsCounter;
      }

      GraphicsQualityController.SharedInstance.IsAutoQualityAnalyticsPaused = !ShouldUpdateAnalyticsFpsCounter;
    }

    /// <summary>
    /// Map routes, and video routes whose video is off, use only the map check. For example, a
    /// video route in focus mode has neither video nor map available, so it counts as prepared at
    /// once.
    /// </summary>
    protected virtual bool CheckPrepared()
    {
      if (!RouteData.IsVideoRoute || !VideoAvailable)
      {
        return CheckMapPrepared();
      }

      return CheckVideoPrepared() && CheckARPrepared();
    }

    /// <summary>
    /// CheckVideoPrepared, CheckARPrepared and CheckMapPrepared each return true when their part is
    /// not used, so only parts that were expected must report prepared.
    /// </summary>
    protected bool CheckVideoPrepared()
    {
      return !VideoAvailable || IsVideoPrepared;
    }

    protected bool CheckARPrepared()
    {
      return ArData == null || IsARPrepared;
    }

    protected bool CheckMapPrepared()
    {
      return !MapAvailable || IsMapPrepared;
    }

    /// <summary>
    /// True once any started part has been loading for more than its 40-second limit, whether or
    /// not that part is ready.
    /// </summary>
    protected virtual bool CheckPreparedTimeout()
    {
      if (startInitVideoTimestamp.HasValue
          && Clock.SecondsSince(startInitVideoTimestamp.Value) > PrepareVideoTimeout)
      {
        return true;
      }

      if (startInitARTimestamp.HasValue
          && Clock.SecondsSince(startInitARTimestamp.Value) > PrepareARTimeout)
      {
        return true;
      }

      if (startInitMapTimestamp.HasValue
          && Clock.SecondsSince(startInitMapTimestamp.Value) > PrepareMapTimeout)
      {
        return true;
      }

      return false;
    }

    protected virtual void OnPrepared()
    {
      if (AllowsTrainingAutoStart)
      {
        // The first attempt comes 3 seconds after preparation, and further attempts follow every
        // second.
        InvokeRepeating($"{nameof(TryAutoStartTraining)}",
            (float)TryAutoStartDelay.TotalSeconds, 1f);
      }
    }

    public void StartTraining()
    {
      // Ignored until the training itself reports prepared; subclasses extend DoStartTraining
      // rather than this guard.
      if (training is not { IsPrepared: true })
      {
        return;
      }

      DoStartTraining();
    }

    protected virtual void DoStartTraining()
    {
      // Starts backup monitoring only once, even when the ride is started again after a pause.
      if (backupController != null && !backupController.IsMonitoring)
      {
        backupController.StartMonitoring(training);
      }
    }

    public void PauseTraining()
    {
      // A training that is missing or already paused makes this a no-op.
      if (training == null || IsPaused)
      {
        return;
      }

      DoPauseTraining();
    }

    protected virtual void DoPauseTraining()
    {
      // Playback is paused only when the training accepted the pause.
      if (!training.Pause())
      {
        return;
      }

      playbackHelper?.Pause();
    }

    /// <summary>
    /// Blocked when the reverse trial no longer allows riding. After a successful resume it clears
    /// both auto-pause flags and resets the motion checker before the subclass hook.
    /// </summary>
    public void ResumeTraining()
    {
      if (!reverseTrialManager.CanContinueRiding)
      {
        return;
      }

      if (training == null)
      {
        return;
      }

      if (!training.Resume())
      {
        return;
      }

      playbackHelper?.Resume();

      autoResume = false;
      autoPaused = false;
      movingChecker.Reset(true);

      DoResumeTraining();
    }

    protected virtual void DoResumeTraining()
    {
    }

    public void FinishTraining()
    {
      if (training == null)
      {
        return;
      }

      // The finish flag passed is true; playback is paused and the subclass hook runs only when
      // Finish succeeds.
      if (!training.Finish(true))
      {
        return;
      }

      playbackHelper?.Pause();

      DoFinishTraining();
    }

    /// <summary>
    /// Finalizes frame-rate statistics for a video that has both player parts. It then destroys any
    /// performance-test controller so it is not reused.
    /// </summary>
    protected void EndFrameRateMonitoring()
    {
      if (video == null)
      {
        return;
      }

      if (video.VideoPlayer == null || video.VideoPlayerControl == null)
      {
        Log.Error("{Name} argument {Argument1} or {Argument2} exception",
            nameof(TrainingFrameRateMonitoring), nameof(IVideoPlayer), nameof(VideoPlayerControl));
        return;
      }

      trainingFrameRateMonitoring.Finish(video);

      if (performanceTestController != null)
      {
        performanceTestController?.Destroy();
        performanceTestController = null;
      }
    }

    /// <summary>
    /// Video performance is sent first, then the activity event, each tagged with the session id.
    /// </summary>
    protected async Task SendPerformanceAnalyticEventsAsync()
    {
      await performanceAnalyticsManager.SendVideoPerformanceAnalyticsAsync(
          trainingFrameRateMonitoring, video, settings.SessionId);
      await performanceAnalyticsManager.SendActivityPerformanceEventAsync(
          trainingFrameRateMonitoring, this, settings.SessionId);
    }

    protected virtual void DoFinishTraining()
    {
      if (training != null)
      {
        // Stops forwarding state changes; the subscription was made in Initialize.
        training.StateChanged -= OnTrainingStateChanged;
      }

      if (backupController != null)
      {
        backupController?.StopMonitoring();
      }
    }

    /// <summary>
    /// Pauses a running training when the rider stops moving. This applies when route auto-pause is
    /// enabled, and always for free-ride, workout and tutorial trainings; for example, a route ride
    /// with the setting off never auto-pauses.
    /// </summary>
    protected virtual void CheckAndPerformAutoPause()
    {
      if (!training.IsRunning)
      {
        return;
      }

      var autoPauseDisabled = !userSettingsRemote.RouteAutoPause;
      var isFreeRideOrWorkoutTraining = training is FreeRideTraining || training is WorkoutTraining;
      var isTutorialTraining = settings.ActivityTrainingType == ActivityTrainingType.Tutorial;

      if (autoPauseDisabled && !isFreeRideOrWorkoutTraining && !isTutorialTraining)
      {
        return;
      }

      if (autoPaused || movingChecker.IsActive)
      {
        return;
      }

      // Both flags are set before pausing. autoPaused prevents repeated pauses until
      // ResumeTraining clears it.
      autoPaused = true;
      autoResume = true;
      PauseTraining();
    }
    /// <summary>
    /// When the ride time passes the limit, the training is finished and the screen closed. For
    /// example, with a 14400-second limit, a time of 14401 triggers both calls.
    /// </summary>
    private void CheckMaxTrainingDurationAndClose()
    {
      if (training == null)
      {
        return;
      }

      if (training.Time <= maxTrainingDuration)
      {
        return;
      }

      FinishTraining();
      Close();
    }

    #region Message Handlers

    protected virtual void UpdateTestRiders()
    {
      // Forwards the current local settings to the test riders each frame.
      testRidersController?.Update(userSettingsLocal);
    }

    void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message)
    {
      OnVideoQualityChanged(message);
    }

    void IHandle<VideoHWAccelerationChangedMessage>.Handle(VideoHWAccelerationChangedMessage message)
    {
      OnVideoHWAccelerationChanged(message);
    }

    void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage message)
    {
      // Replaces the cached local settings, which PerformanceTestMode and the shifting checks
      // read.
      userSettingsLocal = message.Data;
    }

    /// <summary>
    /// Updates the cached remote settings. When an AR controller exists, it also applies a changed
    /// power unit or camera distance.
    /// </summary>
    public virtual void Handle(UserSettingsRemoteChangedMessage message)
    {
      userSettingsRemote = message.Data;

      if (arController == null)
      {
        return;
      }

      var otherRidersPowerUnit = customizationManager.GetNearbyRidersWidget(RideScreenVariant).IndicatorUnit;
      if (arController.OtherRidersPowerUnit != otherRidersPowerUnit)
      {
        arController.OtherRidersPowerUnit = otherRidersPowerUnit;
      }

      if (arController.RiderCameraDistance != message.Data.RiderCameraDistance)
      {
        arController.RiderCameraDistance = message.Data.RiderCameraDistance;
      }
    }

    void IHandle<CareerLevelChangedMessage>.Handle(CareerLevelChangedMessage message)
    {
      // Shows the level alert, then starts the subclass snapshot without awaiting it.
      TriggerLevelUpNotification(message.LevelChangeInfo);
      TriggerLevelUpSnapshot(message.LevelChangeInfo);
    }

    void IHandle<CareerAchievementCompletedMessage>.Handle(CareerAchievementCompletedMessage message)
    {
      TriggerAchievementCompletedNotification(message?.Achievement);
    }

    void IHandle<CurrentGearChangedMessage>.Handle(CurrentGearChangedMessage message)
    {
      // Reports the new rear gear index to the companion app only while virtual shifting is
      // active. The maximum index sent is GearsCount minus 1.
      if (message == null || signalRAppStateProvider == null)
      {
        return;
      }

      var shifting = training?.DeviceSet?.ResistanceController?.ShiftingController;
      if (shifting is null || !shifting.ShiftingActive)
      {
        return;
      }

      signalRAppStateProvider.SetCurrentVirtualGear(message.TargetGear.RearGearIndex, shifting.GearsCount - 1);
    }

    void IHandle<DeviceSetDataChangedMessage>.Handle(DeviceSetDataChangedMessage message)
    {
      if (message == null)
      {
        return;
      }

      // Resends the full gear state, or disables it, whenever device data changes.
      SendVirtualGearStateToCompApp();
    }

    void IHandle<CompAppActionMessage<int>>.Handle(CompAppActionMessage<int> message)
    {
      HandleCompAppActionMessage(message);
    }

    /// <summary>
    /// Returns true for any SetGearIndex action, even when no shifting controller exists to apply
    /// it. Other actions return false so subclasses can handle them.
    /// </summary>
    protected virtual bool HandleCompAppActionMessage(CompAppActionMessage<int> message)
    {
      if (message is not { Action: CompAppIncomingActionType.SetGearIndex })
      {
        return false;
      }

      var shiftingController = training?.DeviceSet?.ResistanceController?.ShiftingController;
      shiftingController?.SetGear(message.Data);

      return true;
    }

    #endregion

    /// <summary>
    /// Only streamed video is switched to the new quality; a downloaded file keeps playing. In both
    /// cases the performance metadata is refreshed.
    /// </summary>
    protected virtual void OnVideoQualityChanged(VideoQualityChangedMessage message)
    {
      if (video != null && video.VideoSource == VideoSource.Stream)
      {
        var appSettingsData = appSettingsManager.Load();
        SetupVideoStreamUrl(appSettingsData, out var quality);
      }

      performanceTestMetadataSet = false;
    }

    /// <summary>
    /// Only the AVR player is reconfigured. It keeps its current track index and source so playback
    /// resumes at the same quality with the new acceleration setting.
    /// </summary>
    protected virtual void OnVideoHWAccelerationChanged(VideoHWAccelerationChangedMessage message)
    {
      if (video == null)
      {
        return;
      }

      // Hot-swap the player so toggling HW acceleration takes effect without leaving the training.
      if (video.VideoPlayer is AvrPlayerApp avrPlayer)
      {
        var urls = video.SelectedVideoUrls;
        if (urls.IsNullOrEmpty())
        {
          return;
        }

        var currentIndex = avrPlayer.VideoOpenParameters.DefaultTrackIndex;
        avrPlayer.UseHardwareAcceleration = message.IsOn;
        video.SetVideoUrl(urls, currentIndex, video.SelectedVideoSource,
          arController != null ? arController.Route.CameraPositions.Length : 0);
        Log.Info("Setup video player videourl: {Uri}, HW acceleration: {HWAcceleration}", string.Join(", ", urls), message.IsOn);
      }

      performanceTestMetadataSet = false;
    }

    private void InitAnalytics()
    {
      InitAnalyticsFpsCounter();
      InitAutoQualityAnalytics();
    }

    /// <summary>
    /// Copies the player's logging metadata into the performance test once the video is ready.
    /// Exceptions are logged, and the flag stays false so it retries next frame.
    /// </summary>
    private void TrySetPerformanceTestMetadata()
    {
      if (performanceTestController == null || performanceTestMetadataSet)
      {
        return;
      }

      try
      {
        if (!IsVideoPrepared || video.VideoPlayer == null || video.VideoPlayerControl == null)
        {
          return;
        }

        var metadata = video.VideoPlayer.GetLogMetadata();
        performanceTestController?.SetPerformanceTestVideoPlayerMetadata(metadata);
        performanceTestMetadataSet = true;
      }
      catch (Exception e)
      {
        Log.Warn(e, "Error while setting video player logging metadata.");
      }
    }

    private void InitAnalyticsFpsCounter()
    {
      analyticsFpsCounter = gameObject.AddComponent<TrainingAnalyticsFpsCounter>();
    }

    private void InitAutoQualityAnalytics()
    {
      GraphicsQualityController.SharedInstance.StartAnalyzingAutoQuality();
    }

    private void PauseVideoDownloads()
    {
      // Keeps the returned ids so only downloads paused here are resumed.
      pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();
    }

    private void ResumeVideoDownloads()
    {
      if (pausedVideoDownloads.IsNullOrEmpty()) return;

      Log.Info("{MethodName}: {PausedVideoDownloads}", nameof(ResumeVideoDownloads), pausedVideoDownloads);

      foreach (var routeVideoId in pausedVideoDownloads)
      {
        // Each resume is started without being awaited.
        routeVideoManager.ResumeVideoDownloadAsync(routeVideoId);
      }
    }

    /// <summary>
    /// Reports the first result that applies: Success once all needed parts are prepared, then
    /// Cancel, then the first part that timed out. The 20-second downloaded-file fallback runs only
    /// when no timeout was handled this frame.
    /// </summary>
    private void UpdatePrepared()
    {
      if (IsPrepared)
      {
        return;
      }

      if (CheckPrepared())
      {
        IsPrepared = true;
        OnPrepared();
        prepareFinished?.Invoke(TrainingPreparedResult.Success, screen);
        return;
      }

      if (!isPrepareCancelled && prepareCancellationToken.IsCancellationRequested)
      {
        isPrepareCancelled = true;
        prepareFinished?.Invoke(TrainingPreparedResult.Cancel, screen);
        return;
      }

      if (!isPrepareTimedOut && CheckPreparedTimeout())
      {
        // Marked even when no result is sent, so the timeout is handled only once.
        isPrepareTimedOut = true;

        if (RouteData.IsVideoRoute)
        {
          if (!CheckVideoPrepared())
          {
            prepareFinished?.Invoke(TrainingPreparedResult.VideoTimeout, screen);
            return;
          }

          if (!CheckARPrepared())
          {
            prepareFinished?.Invoke(TrainingPreparedResult.ARTimeout, screen);
            return;
          }
        }
        else if (!CheckMapPrepared())
        {
          prepareFinished?.Invoke(TrainingPreparedResult.MapTimeout, screen);
          return;
        }
      }
      else if (VideoAvailable
               && !IsVideoPrepared
               && !downloadedVideoFailCheckDone
               && startInitVideoTimestamp.HasValue
               && Clock.SecondsSince(startInitVideoTimestamp.Value) > (PrepareVideoTimeout / 2))
      {
        // Deletes the downloaded file, warns the user, restarts the video timer and switches to
        // streaming. This gives the stream its own 40-second window.
        downloadedVideoFailCheckDone = true;

        if (routeVideoManager.ContainsVideoFile(settings.Route.Id))
        {
          Log.Warn("Video loading timeout for downaloded video. Deleteing video and try stream");
          routeVideoManager.DeleteVideo(settings.Route.Id);
          new Toast(I18n.Training.Get("downloadedVideoPlaybackFailed"), ToastStyle.Warning)
              .Show();
          var appSettingsData = appSettingsManager.Load();
          startInitVideoTimestamp = Clock.Now;
          SetupVideoStreamUrl(appSettingsData, out var quality);
        }
      }
    }

    /// <summary>
    /// Offers the estimated FTP when it beats the current one for a real-rider training that is not
    /// an FTP test. Returns true only when a dialog was shown. The caller's action runs when a
    /// button is pressed, not when this returns.
    /// </summary>
    protected bool TryShowNewFtpDialog(Action actionAfterDialogClosing)
    {
      if (training is not IRealRiderTraining<BaseRouteRider> realRiderTraining)
      {
        return false;
      }

      if (training is WorkoutTraining { Workout: { IsFtpTest: true } }) return false;

      var currentFtp = realRiderTraining.MainRider.Ftp;
      var newFTP = realRiderTraining.MainRider.EstimatedFtp;

      // Values are truncated before comparing. For example, 250.9 against 251.2 compares 250 with
      // 251 and shows the dialog, while 250.2 against 250.8 shows nothing.
      if ((int)currentFtp >= (int)newFTP)
      {
        return false;
      }

      var autoEstimatedFtpMode = userProfileManager.GetUser().AutoEstimatedFtpMode;

      var analyticsEvent = analyticEventManager
          .CreateEventDataCollector<NewFtpEstimatedAnalyticsEventDataCollector>()
          .WithAutoEstimatedFtpMode(autoEstimatedFtpMode)
          .WithNewEstimatedFtp(newFTP)
          .WithCurrentFtp(currentFtp);

      // Auto-estimated mode shows one OK button. Manual mode offers save and keep buttons, and
      // only save writes the truncated new FTP to the profile.
      var dialog = autoEstimatedFtpMode
          ? new NewFtpDialog(
              newFTP,
              currentFtp,
              true,
              false,
              I18n.Get("NewFtpDialogTitle"),
              I18n.Get("NewFtpDialogSubtitleEstimatedFtpMode"),
              new NewFtpDialog.NewFtpDialogButtonSetting
              {
                Text = I18n.Get("NewFtpDialogOKButton"),
                Action = () =>
                {
                  analyticsEvent.WithAction(NewFtpEstimatedAnalyticsActionType.AutoModeOk).SendAsync().AsyncCall();
                  actionAfterDialogClosing?.Invoke();
                }
              }
          )
          : new NewFtpDialog(
              newFTP,
              currentFtp,
              false,
              false,
              I18n.Get("NewFtpDialogTitle"),
              I18n.Get("NewFtpDialogSubtitleManualFtpMode"),
              new NewFtpDialog.NewFtpDialogButtonSetting
              {
                Text = I18n.Get("NewFtpDialogUpdateFtpButton"),
                Action = () =>
                {
                  userProfileManager.SaveIf(u => u.WithFtp((int)newFTP).Done());

                  analyticsEvent
                      .WithAction(NewFtpEstimatedAnalyticsActionType.ManualModeSave)
                      .SendAsync()
                      .AsyncCall();

                  actionAfterDialogClosing?.Invoke();
                }
              },
              new NewFtpDialog.NewFtpDialogButtonSetting
              {
                Text = I18n.Get("NewFtpDialogKeepFtpButton"),
                ClassName = "alternative",
                Action = () =>
                {
                  analyticsEvent
                      .WithAction(NewFtpEstimatedAnalyticsActionType.ManualModeDoNotSave)
                      .SendAsync()
                      .AsyncCall();

                  actionAfterDialogClosing?.Invoke();
                }
              }
          );

      // An existing FTP dialog is hidden and logged once per app run before the new one is shown.
      if (screen.CurrentDialog is NewFtpDialog)
      {
        Log.OncePerApp("NewFtpDialogReplacement")?.Error("NewFtpDialog is getting hidden by another NewFtpDialog");
        screen.HideCurrentDialog();
      }

      screen.ShowDialog(dialog);

      // In focus mode the dialog's parent gets only the background-image class.
      if (settings.FocusMode)
      {
        var parent = dialog.Root.parent;
        parent?.ClearClassList();
        parent?.AddToClassList("background-image");
      }

      return true;
    }

    protected void AddCareerSession(ITraining training)
    {
      // Trainings without a career session add nothing to the experience sums.
      if (training.CareerSession != null)
      {
        trainingCareerSessions.Add(training.CareerSession);
      }
    }

    /// <summary>
    /// Runs the function and logs any exception as a warning with its message, returning default
    /// for T, such as null, 0 or false, on failure.
    /// </summary>
    protected T TrySafeExecute<T>(Func<T> func, string errorMessage)
    {
      try
      {
        return func.Invoke();
      }
      catch (Exception e)
      {
        Log.Warn(e, errorMessage + " [Err: " + e.Message + "]");
        return default;
      }
    }

    protected virtual void OnReverseTrialExceeded()
    {
    }

    private void TriggerLevelUpNotification(CareerLevelChange levelChangedInfo)
    {
      if (levelChangedInfo == null)
      {
        return;
      }

      // An index of -1, or no view model for the index, shows no alert.
      var levelIndex = levelChangedInfo.NewLevelIndex;
      var newLevel = careerManager.GetLeveViewModelByIndex(levelIndex);

      if (levelIndex == -1 || newLevel == null)
      {
        return;
      }

      ShowRideAlert(RideAlertData.LevelReached(newLevel));
    }

    private void TriggerAchievementCompletedNotification(CareerAchievementData achievement)
    {
      if (achievement == null)
      {
        return;
      }

      ShowRideAlert(RideAlertData.AchievementComplete(achievement));
    }

    protected void OnTrainingStateChanged(ITraining changedTraining)
    {
      // Pushes the new training state to the companion app and resyncs the virtual gear.
      signalRAppStateProvider?.SetTrainingSessionState(changedTraining);
      SendVirtualGearStateToCompApp();
    }

    public override void OnAppear(bool pushed)
    {
      base.OnAppear(pushed);

      // These handlers are bound while this screen is shown and cleared in OnClose, so input does
      // not reach a closed ride screen.
      InputController.Instance.Increase = HandleIncrease;
      InputController.Instance.Decrease = HandleDecrease;
      InputController.Instance.Screenshot = HandleScreenshot;
      InputController.Instance.Kudos = HandleKudos;
    }

    public override void OnClose()
    {
      base.OnClose();
      InputController.Instance.Increase = null;
      InputController.Instance.Decrease = null;
      InputController.Instance.Screenshot = null;
      InputController.Instance.Kudos = null;
    }

    protected virtual void OnDestroy()
    {
      // Ends the graphics quality controller's training mode that Initialize started.
      if (GraphicsQualityController.SharedInstance)
      {
        GraphicsQualityController.SharedInstance.EndTraining();
      }
    }

    /// <summary>
    /// Sends the current gear index and the highest index, GearsCount minus 1, while shifting is
    /// active; for example, 12 gears give a maximum of 11. Otherwise it disables virtual gear on
    /// the companion app.
    /// </summary>
    protected void SendVirtualGearStateToCompApp()
    {
      var shiftingController = training?.DeviceSet?.ResistanceController?.ShiftingController;

      if (shiftingController is { ShiftingActive: true })
      {
        signalRAppStateProvider?.SetCurrentVirtualGear(shiftingController.CurrentGear.Index, shiftingController.GearsCount - 1);
      }
      else
      {
        signalRAppStateProvider?.DisableVirtualGear();
      }
    }

    /// <summary>The screen's notification pill, set by the screen when it builds it.</summary>
    public Notifications.TrainingNotificationViewController NotificationController { get; set; }

    /// <summary>Opens the in-ride menu; screens without one keep this empty.</summary>
    public virtual void ShowMenu()
    {
    }
  }
}
