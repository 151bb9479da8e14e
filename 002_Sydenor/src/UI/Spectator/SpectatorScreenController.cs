/*
 * Drives a watch-only ride screen that joins a multiplayer session as an observer and moves the
 * route video to whichever rider is being followed. Initialize checks the settings, builds the
 * route splits, creates the network controller and adds an optional virtual group-ride leader.
 * Start then passes these to the screen. Each frame, Update advances every rider, feeds the update
 * resolver and applies the automatic follow rules. The followed rider changes through user calls,
 * rider connect, removal and finish events, the follow-the-leader timer and the fixed-camera
 * check. A second set of members serves the older uGUI riders list, and the riding-input overrides
 * at the end do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Basic;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.Backend.User;
using Sydenor.UI.UIToolkit.Training;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Multiplayer.Message;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.Utils;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Spectator
{
    /// <summary>
    /// Besides the screen logic, it handles two messages: a Stop action from the companion app
    /// closes the screen, and a ban notice removes the banned rider.
    /// </summary>
    public class SpectatorScreenController : BaseRouteTrainingScreenController,
 IHandle<CompAppActionMessage>, IHandle<UserBannedMessage>
    {
        private SpectatorTrainingScreen Screen => screen as SpectatorTrainingScreen;

        /// <summary>
        /// Holds both networked riders and the virtual leader, keyed by ids from GenerateRiderId.
        /// AddRider and NetworkController_RiderRemoved keep the updateResolver in step with this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>();
        private List<RouteSplitData> splits;
        /// <summary>
        /// A value of -1 means nobody is followed, and FollowedRider then yields null.
        /// </summary>
        private int followedRiderId = -1;

        /// <summary>
        /// Stays -1 unless InitVirtualLeader created a leader; VirtualGroupRideLeaderExists tests
        /// for this.
        /// </summary>
        private int virtualGroupLeaderRiderId = -1;

        private IAvatarInfoManager avatarInfoManager;
        private IAssetInstanceManager assetInstanceManager;
        private IMetricManager metricManager;
        private ITrainingAnalyticsManager trainingAnalyticsManager;
        private IPanoramaUsedEventDataCollector panoramaUsedEventDataCollector;

        /// <summary>
        /// In seconds. CheckFirstRiderFollowing looks for a new leader at most every 5 seconds and
        /// holds 30 seconds after each automatic switch.
        /// </summary>
        private const int CheckFollowingFirstRiderInterval = 5;
        private const int AutoFollowChangeFirstRiderInterval = 30;
        private TimeSpan lastFollowingFirstRiderCheckTimestamp = TimeSpan.Zero;
        private TimeSpan lastAutoFollowActionTimestamp = TimeSpan.Zero;

        public bool FollowLeader
        {
            get => userSettingsRemote.FollowLeader;
            set
            {
                // Only a real change is saved. Turning the option on clears the time of the last
                // automatic switch, so the 30-second hold measured from it no longer delays the
                // next leader check.
                if (userSettingsRemote.FollowLeader != value)
                {
                    if (value == true)
                    {
                        lastAutoFollowActionTimestamp = TimeSpan.Zero;
                    }

                    userSettingsRemote.FollowLeader = value;
                    // Updates the cached remote settings first, so readers see the value before
                    // the save completes.
                    userSettingsManager.SaveRemoteSettings(s => s.FollowLeader = value);
                }
            }
        }

        private EventDetail EventData => settings?.EventData;

        public bool IsOnlineRace => EventData != null;

        private EventGroupRideDetail GroupRide => EventData as EventGroupRideDetail;

        /// <summary>
        /// Null when followedRiderId is -1 or that rider has already been removed.
        /// </summary>
        private IRouteRider FollowedRider => riders.GetValueOrDefault(followedRiderId);

        /// <summary>
        /// Seconds since the event start by the server clock, or NaN without an event. Update
        /// treats values at or below zero as before the start.
        /// </summary>
        public double OnlineRaceTime => !IsOnlineRace ? double.NaN : serverTimeSync.GetServerTimeSince(EventData.StartTimeUtc);

        private bool VirtualGroupRideLeaderExists => virtualGroupLeaderRiderId > -1;

        public override RideScreenVariant RideScreenVariant => RideScreenVariant.Route;

        public RideScreenVariant MainWidgetScreenVariant => RideScreenVariant.Watch;

        public RideScreenVariant NearbyRidersWidgetScreenVariant => RideScreenVariant.Watch;


        /// <summary>
        /// The base runs first so settings and RouteData are set. Splits must exist before
        /// InitNetworkController, because the race controller receives them as an array.
        /// </summary>
        public override void Initialize(TrainingScreenSettings trainingScreenSettings, System.Threading.CancellationToken ct, Action<TrainingPreparedResult, TrainingScreen> prepareFinished)
        {
            base.Initialize(trainingScreenSettings, ct, prepareFinished);

            if (trainingScreenSettings.Route == null)
            {
                throw new ArgumentNullException("Route");
            }

            if (trainingScreenSettings.MultiplayerServerInfo == null)
            {
                throw new ArgumentNullException("MultiplayerServerInfo");
            }

            splits = RouteUtils.InitSplitsFromRoute(RouteData, trainingScreenSettings.IsRace());
            InitNetworkController(trainingScreenSettings.MultiplayerServerInfo);
            InitVirtualLeader();

            panoramaUsedEventDataCollector = new BasicPanoramaUsedEventDataCollector(analyticEventManager);

            // Once a race has run more than 10 seconds, it asks for the last split's results so
            // standings already reached are shown.
            if (networkController.IsRace && OnlineRaceTime > 10)
            {
                RequestSplitResults(splits.Count - 1);
            }

            // follow the user if required
            if (settings.ImmediateTeleportToUser)
            {
                // The TryTeleportToUser coroutine uses the string overload of FollowRider, and the
                // toast appears only when the result is not Success.
                StartCoroutine(TryTeleportToUser(
                    trainingScreenSettings.TeleportToUserFirebaseUid,
                    FollowRider,
                    (TeleportResult tr) => { ShowTeleportToast(tr); }));
            }

            signalRAppStateProvider?.SetTrainingSessionPhase(AppTrainingSessionPhaseType.Active);
        }

        private void ShowTeleportToast(TeleportResult result)
        {
            if (result != TeleportResult.Success)
            {
                var toast = new Toast(I18n.Get("TeleportToFriendFailedErrorMessage"), ToastStyle.Warning);
                toast.Show();
            }
        }

        /// <summary>
        /// Panorama analytics are sent only if the AR controller reports that a panorama was
        /// passed. Setting networkController to null makes the null-conditional call in Update skip
        /// it afterwards.
        /// </summary>
        public override void Close()
        {
            base.Close();
            if (arController != null && arController.PassedPanorama)
            {
                panoramaUsedEventDataCollector
                    .withRouteId(RouteData.Id)
                    .withAllowPanorama(userSettingsManager.GetRemoteSettings().AllowPanorama)
                    .withMode(AnalyticPanoramaModeType.Spectator)
                    .SendAsync()
                    .AsyncCall();
            }

            if (networkController != null)
            {
                networkController.Dispose();
                networkController.MultiplayerClientDataManager.RiderConnected -= NetworkController_RiderConnected;
                networkController.MultiplayerClientDataManager.RiderRemoved -= NetworkController_RiderRemoved;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;
                networkController = null;
            }

            signalRAppStateProvider?.EndTrainingSessionState();

            EndFrameRateMonitoring();

            // Fire-and-forget: the activity-completed event is awaited before the performance
            // events are sent.
            SendPerformanceAndTrainingAnalyticEventsAsync().AsyncCall();
        }

        private async System.Threading.Tasks.Task SendPerformanceAndTrainingAnalyticEventsAsync()
        {
            await trainingAnalyticsManager.SendActivityCompletedAsync();
            await SendPerformanceAnalyticEventsAsync();
        }

        /// <summary>
        /// Resolves the services used later by InitVirtualLeader and InitNetworkController. The
        /// shifting-controls interval is set to the largest float, and
        /// UpdateShiftingControlsVisibility is empty in this class.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("spectator");
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            trainingAnalyticsManager = IoC.Get<ITrainingAnalyticsManager>();
            metricManager = IoC.Get<IMetricManager>();
            shiftingControlsUpdateIntervalInSeconds = float.MaxValue;
        }

        private void Start()
        {
            // Relies on Initialize having already set networkController and splits. If a virtual
            // leader exists, it is followed from the start.
            Screen.Init(settings, updateResolver, networkController, careerManager, splits, customizationManager);
            if (VirtualGroupRideLeaderExists)
            {
                FollowVirtualGroupRideLeader();
            }

            // Turns back on the camera that InitVideo switched off.
            video.UnityCamera.enabled = true;
        }

        /// <summary>
        /// Per frame: network traffic, the empty-ride dialog, the AR pause state, rider positions,
        /// the resolver, then the follow rules in order.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            networkController?.Update();
            CheckRidersCount();

            if (arController != null)
            {
                // AR riders move only while an online race is under way, and stay paused in free
                // rides and before the start.
                if (IsOnlineRace && OnlineRaceTime > 0)
                {
                    arController.Resume();
                }
                else
                {
                    arController.Pause();
                }
            }

            var time = Clock.Now.TotalSeconds;

            foreach (var rider in riders.Values)
            {
                // Networked riders update with a race time of 0. Other riders, meaning the virtual
                // leader, advance only in an online race on the shared race clock.
                if (rider is NetRider)
                {
                    rider.Update(0, time);
                }
                else if (IsOnlineRace)
                {
                    rider.Update(OnlineRaceTime, time);
                }
            }

            var leaderFirebaseUid = GroupRide?.LeaderId;
            // The group leader is looked up by Firebase uid and passed as -1 when there is no
            // group ride or the leader is not present.
            var followedGroupRider = updateResolver.GetRiderWithFirebaseUid(leaderFirebaseUid);
            var groupRiderId = followedGroupRider?.Id ?? -1;
            updateResolver.Update(followedRiderId, groupRiderId, false, arController != null ? arController.ArRiders.Keys : null);

            CheckFirstRiderFollowing();

            // The negated race time is under 45 once fewer than 45 seconds remain before the
            // start, and also during the race. For example, a race time of -30 gives 30 and locks
            // the idle animations.
            if (EventData != null && arController != null && -OnlineRaceTime < 45)
            {
                arController.LockIdleAnimations = true;
            }

            CheckFixedCameraFollowRiderChange();
            signalRAppStateProvider?.UpdateTrainingRideData(FollowedRider, updateResolver.SortedRiders);
        }

        /// <summary>
        /// The video starts paused with the camera off; Start re-enables the camera and FollowRider
        /// resumes playback.
        /// </summary>
        protected override void InitVideo()
        {
            base.InitVideo();
            if (video != null)
            {
                video.VideoPlayer.Pause();
                video.UnityCamera.enabled = false;
            }
        }

        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            if (message.Action == CompAppIncomingActionType.Stop)
            {
                Close();
            }
        }

        /// <summary>
        /// A linear search by uid. When the uid is unknown it still calls FollowRider(-1), which
        /// clears the follow and pauses the video, before reporting UnknownFailure.
        /// </summary>
        public TeleportResult FollowRider(string firebaseUid)
        {
            var rider = riders.Values.FirstOrDefault(r => r.FirebaseUid == firebaseUid);
            FollowRider(rider != null ? rider.Id : -1);

            if (rider == null)
            {
                return TeleportResult.UnknownFailure;
            }

            return TeleportResult.Success;
        }

        /// <summary>
        /// When the video time is fixed, for example pinned at a split, the camera frame is kept
        /// and only the rider changes. Otherwise the video seeks to the new rider's frame.
        /// </summary>
        public void FollowRider(int riderId)
        {
            if (riders.TryGetValue(riderId, out var newFollowingRider))
            {
                followedRiderId = riderId;
                if (video != null)
                {
                    video.Rider = newFollowingRider;
                    if (!video.VideoPlayerControl.IsTimeFixed)
                    {
                        var frameForSkip = GetFrameForSkip(newFollowingRider);
                        video.VideoPlayer.Seek((long)frameForSkip);
                    }

                    video.VideoPlayer.Resume();
                }

            }
            else
            {
                // An unknown id, including -1, clears the follow. The screen then receives null
                // from the failed lookup.
                followedRiderId = -1;
                if (video != null)
                {
                    video.Rider = null;
                    video.VideoPlayer.Pause();
                }
            }

            Screen.FollowRider((SydenorRider)newFollowingRider);
        }

        /// <summary>
        /// Keeps the resolver's order and drops riders who have finished.
        /// </summary>
        public IList<IRouteRider> GetRidersList() => updateResolver.SortedRiders.Where(r => !r.IsAtFinish).ToList();

        // The older uGUI spectator screen (SpectatorScreenBase) hands in the controllers of its
        // views and reads its riders list through the members below.
        public TrainingAltitudeChartController AltitudeChartController { get; set; }
        public DetailAltitudeChartController DetailAltitudeChartController { get; set; }
        public NearbyRidersController NearbyRidersController { get; set; }
        public CurrentValuesViewController CurrentValuesViewController { get; set; }

        /// <summary>
        /// The count starts at -1, a value riders.Count never takes, so the first
        /// CheckRidersListDataReload always reloads.
        /// </summary>
        private string ridersSearchText;
        private bool needsUpdateRidersList;
        private int listedRidersCount = -1;

        /// <summary>
        /// 1 plus the riders further along the route, counting only riders of the filtered gender;
        /// 0 for a rider not in the ride.
        /// </summary>
        public int GetRiderRank(int riderId, string firebaseUid, GenderFilter genderFilter)
        {
            if (!riders.TryGetValue(riderId, out var rider))
                return 0;

            // Riders at exactly the same distance are not counted as ahead, so they share a rank.
            // For example, with riders at 5000, 4200 and 3000 m, the rider at 4200 m gets 1 + 1 =
            // 2.
            var relevantRiders = genderFilter == GenderFilter.None
                ? riders.Values
                : riders.Values.Where(r => genderFilter == GenderFilter.Men ? r.Gender == UserGender.Male : r.Gender == UserGender.Female);

            return 1 + relevantRiders.Count(r => r.RouteDistance > rider.RouteDistance);
        }

        /// <summary>
        /// The riders list as the uGUI riders view shows it, kept to names that hold the search text.
        /// </summary>
        public List<RiderWrapper> GetRidersWrapperList()
        {
            // The match lower-cases both sides, making it case-insensitive. A null or empty search
            // keeps every rider.
            var list = GetRidersList().Select(r => r.ConvertToWrapperClass());
            if (!string.IsNullOrEmpty(ridersSearchText))
                list = list.Where(r => r.NameLong.ToLower().Contains(ridersSearchText.ToLower()));
            return list.ToList();
        }

        public void SearchRiders(string search)
        {
            ridersSearchText = search;
            needsUpdateRidersList = true;
        }

        /// <summary>
        /// Reloads the uGUI riders list when riders joined or left since the last reload; returns
        /// whether it did.
        /// </summary>
        public bool CheckRidersListDataReload()
        {
            // Only the count is compared, so one join plus one leave between two checks does not
            // trigger a reload.
            if (riders.Count == listedRidersCount)
                return false;

            listedRidersCount = riders.Count;
            ReloadRidersList();
            return true;
        }

        /// <summary>
        /// Reloads the uGUI riders list after the search text changed.
        /// </summary>
        public void UpdateRidersListIfNeeded()
        {
            if (!needsUpdateRidersList)
                return;

            needsUpdateRidersList = false;
            ReloadRidersList();
        }

        /// <summary>
        /// Does nothing when no SpectatorScreenBase component is attached.
        /// </summary>
        private void ReloadRidersList() => GetComponent<SpectatorScreenBase>()?.RidersView.ReloadRidersList(GetRidersWrapperList());

        public void FixCameraOnSplit(int splitIndex)
        {
            if (video != null)
            {
                // Pins the video 15 m before the split, never below 0. A split at 100 m gives 85
                // m, and one at 10 m gives 0.
                video.VideoPlayerControl.FixTimeByDistance(Math.Max(0f, (float)splits[splitIndex].DistanceMeters - 15f));
            }
        }

        public void RequestSplitResults(int splitIndex)
        {
            if (networkController.IsRace)
            {
                // Outside a race nothing is requested. The index is sent narrowed to a short.
                networkController.MultiplayerClientDataManager.RequestSplitResults((short)splitIndex);
            }
        }

        /// <summary>
        /// Applies only while the camera is pinned at a panorama. If the followed rider's frame
        /// falls outside the panorama's visible window, it switches to the rider closest to the
        /// window's rear edge.
        /// </summary>
        private void CheckFixedCameraFollowRiderChange()
        {
            if (video == null || !video.Prepared)
            {
                return;
            }

            if (!video.VideoPlayerControl.IsTimeFixed)
            {
                return;
            }

            if (arController == null || arController.SelectedPanorama == null)
            {
                return;
            }

            if (FollowedRider == null)
            {
                return;
            }

            var frameForFollowedRider = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float)FollowedRider.LapDistance);
            var frameForFollowedRiderCheck = frameForFollowedRider;
            if (IsMultiLap)
            {
                // On multi-lap routes the same distance also maps one full video length further
                // on, so both frames are tested.
                frameForFollowedRiderCheck = frameForFollowedRider + video.VideoPlayerControl.VideoSyncSource.LastVideoFrame;
            }

            // The window runs from Frame minus VisibilityFramesRear to Frame plus
            // VisibilityFramesFront. For example, Frame 1000 with rear 100 and front 200 gives 900
            // to 1200.
            var timeFixedStreetEnd = arController.SelectedPanorama.Frame + arController.SelectedPanorama.VisibilityFramesFront;
            var timeFixedStreetBegin = arController.SelectedPanorama.Frame - arController.SelectedPanorama.VisibilityFramesRear;

            if (frameForFollowedRider > timeFixedStreetEnd || frameForFollowedRider < timeFixedStreetBegin)
            {
                // A switch happens only when both the lap-local frame and the lap-shifted frame
                // lie outside the window.
                if (frameForFollowedRiderCheck > timeFixedStreetEnd || frameForFollowedRiderCheck < timeFixedStreetBegin)
                {
                    // Starting from float.MaxValue, any unfinished rider beats the initial value.
                    // The followed rider stays only when every rider has finished.
                    var minPlacingDistance = float.MaxValue;
                    IRouteRider nearestRider = FollowedRider;
                    // The target is the rear edge, where riders enter the visible stretch.
                    var interestedFrame = arController.SelectedPanorama.Frame - arController.SelectedPanorama.VisibilityFramesRear;

                    foreach (var rider in riders.Values)
                    {
                        if (!rider.IsAtFinish)
                        {
                            var frameForRider = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float)rider.LapDistance);
                            var placingDistance = Math.Abs(interestedFrame - frameForRider);
                            if (placingDistance < minPlacingDistance)
                            {
                                minPlacingDistance = placingDistance;
                                nearestRider = rider;
                            }
                            else if (IsMultiLap)
                            {
                                // The lap-shifted frame is tried only when the unshifted frame was
                                // not an improvement.
                                frameForRider += video.VideoPlayerControl.VideoSyncSource.LastVideoFrame;
                                placingDistance = Math.Abs(interestedFrame - frameForRider);
                                if (placingDistance < minPlacingDistance)
                                {
                                    minPlacingDistance = placingDistance;
                                    nearestRider = rider;
                                }
                            }
                        }
                    }

                    if (nearestRider != FollowedRider)
                    {
                        FollowRider(nearestRider.Id);
                    }
                }
            }
        }

        private void FollowVirtualGroupRideLeader()
        {
            FollowRider(virtualGroupLeaderRiderId);
        }

        /// <summary>
        /// A second connection for a uid already present is ignored. The id is generated locally,
        /// and the first rider to arrive is followed at once.
        /// </summary>
        private void NetworkController_RiderConnected(NetRider rider)
        {
            var existingRiderWithSameUid = riders.Values.Any(r => r.FirebaseUid == rider.FirebaseUid);
            if (existingRiderWithSameUid)
            {
                return;
            }

            rider.FinishLineCrossed += Rider_FinishLineCrossed;
            rider.Id = GenerateRiderId();

            if (IsMultiLap)
            {
                rider.SetMultiLap(EventData.Laps, RouteData.RouteOverview.LapDistanceMeters);
            }
            AddRider(rider);

            if (riders.Count == 1)
            {
                FollowRider(rider.Id);
            }
        }

        /// <summary>
        /// Unsubscribes and removes the rider from both the dictionary and the resolver. If that
        /// rider was followed, the camera moves to the rider nearest in route distance.
        /// </summary>
        private void NetworkController_RiderRemoved(NetRider rider)
        {
            rider.FinishLineCrossed -= Rider_FinishLineCrossed;
            riders.Remove(rider.Id);
            updateResolver.RemoveRider(rider.Id);
            if (followedRiderId == rider.Id)
            {
                FollowRider(GetNearestRiderId(rider));
            }
        }

        /// <summary>
        /// Creates a leader only for competitive group rides whose event has a virtual-leader
        /// setting; otherwise it returns without any change.
        /// </summary>
        private void InitVirtualLeader()
        {
            if (!IsCompetitiveMode)
            {
                return;
            }

            if (!(EventData is EventGroupRideDetail @event))
            {
                return;
            }

            if (@event.VirtualLeaderSetting == null)
            {
                return;
            }

            var trajectory = new Trajectory();
            // The leader's trajectory is built from the route geometry, using cumulative distances
            // in metres as the trajectory's index.
            var distancesMeters = settings.Route.Geometry.Select(x => x.Distance).ToArray();
            var points = settings.Route.Geometry.Select(x => new GeoPoint(x.Latitude, x.Longitude, x.Altitude)).ToArray();
            trajectory.Load(points, distancesMeters);

            var setting = @event.VirtualLeaderSetting;
            UserAvatarSetup setup = null;
            // The leader first takes a real user's avatar by uid, and falls back to the gender's
            // default preset when none is found.
            if (!string.IsNullOrEmpty(setting.FirebaseUId))
            {
                setup = avatarInfoManager.GetAnyUserAvatarSetup(setting.FirebaseUId);
            }

            if (setup == null)
            {
                var preset = assetInstanceManager.GetPresetData(VirtualRider.GetAvatarPreset(setting.Gender));
                setup = new UserAvatarSetupBuilder()
                    .WithPreset(preset)
                    .Build();
            }

            // The event's forced preset wins; the group ride's value is used only when the event's
            // is null.
            var forcePresetId = setting.Gender == Sydenor.Backend.User.UserGender.Male
                ? settings.EventData?.ForcePresetMaleId ?? settings.GroupRide?.ForcePresetMaleId
                : settings.EventData?.ForcePresetFemaleId ?? settings.GroupRide?.ForcePresetFemaleId;
            if (forcePresetId.HasValue)
            {
                setup = assetInstanceManager.ApplyForcedPreset(setup, forcePresetId.Value);
            }
            setting.AvatarSetup = setup;

            setting.Route = trajectory;

            var rider = new VirtualRider(setting);
            // Stored so that Start and FollowVirtualGroupRideLeader can find the leader again.
            virtualGroupLeaderRiderId = GenerateRiderId();
            rider.Id = virtualGroupLeaderRiderId;
            AddRider(rider);
        }

        private void AddRider(IRouteRider rider)
        {
            // Dictionary.Add throws on a duplicate key, so ids must come from GenerateRiderId.
            riders.Add(rider.Id, rider);
            updateResolver.AddRider(rider);
        }

        private void InitNetworkController(MultiplayerServerInfo serverInfo)
        {
            var networkControllerSettings = GetNetworkControllerSettings(serverInfo);

            // The factory used depends on the event type: group ride, race, or a plain online ride
            // without an event.
            if (EventData != null) //online race, online group ride
            {
                if (GroupRide != null)
                {
                    networkController = NetworkControllerWatch.CreateNetworkWatchControllerForGroupRide(serverTimeSync, EventData, networkControllerSettings, messenger, metricManager, userProfileManager.GetUser().FirebaseUid);
                }
                else
                {
                    networkController = NetworkControllerWatch.CreateNetworkWatchControllerForRace(serverTimeSync, EventData, splits.ToArray(), networkControllerSettings, messenger, metricManager);
                }
            }
            else //online ride
            {
                networkController = NetworkControllerWatch.CreateNetworkWatchControllerForRide(networkControllerSettings, messenger, metricManager, userProfileManager.GetUser().FirebaseUid);
            }

            // These handlers are removed again in Close.
            networkController.MultiplayerClientDataManager.RiderConnected += NetworkController_RiderConnected;
            networkController.MultiplayerClientDataManager.RiderRemoved += NetworkController_RiderRemoved;
            networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;

            // Starts the kudos manager on a session with no argument.
            kudosManager.SetNewSession(null);
        }


        private void Rider_FinishLineCrossed(IRouteRider rider)
        {
            // A finished rider is no longer worth watching, so the camera moves to the nearest
            // rider still riding.
            if (followedRiderId == rider.Id)
            {
                FollowRider(GetNearestRiderId(rider));
            }
        }

        /// <summary>
        /// With AR, the camera is set back by the AR follow distance. For example, a rider at 120 m
        /// with an 8 m follow distance gives the frame at 112 m, and a rider at 5 m clamps to 0.
        /// </summary>
        private float GetFrameForSkip(IRouteRider rider)
        {
            if (arController != null)
            {
                var followArDistance = TrainingARController.GetCameraFollowDistance(arController.RiderCameraDistance);
                var followDistance = (float)rider.LapDistance;
                var videoFollowDistance = Mathf.Max(0, followDistance - followArDistance);
                return video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance(videoFollowDistance);
            }

            var riderMeters = Mathf.Max(0, (float)rider.LapDistance);
            return video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance(riderMeters);
        }

        private int GenerateRiderId()
        {
            // The new id is generated against the ids already in use.
            return IdGenerator.GenerateId(riders.Keys);
        }

        public void FollowNearestRider()
        {
            // With no followed rider, the ordering key is 0 for everyone, so the first unfinished
            // rider in dictionary order is chosen.
            FollowRider(GetNearestRiderId(FollowedRider));
        }

        private int GetNearestRiderId(IRouteRider disconnectedRider)
        {
            // Excludes the given rider and finished riders, then orders by route-distance gap. It
            // returns -1 when nobody is left.
            var nearestRider = riders.Values
                .Where(rider => rider.Id != disconnectedRider?.Id && !rider.IsAtFinish)
                .OrderBy(rider => disconnectedRider == null ? 0 : Math.Abs(rider.RouteDistance - disconnectedRider.RouteDistance))
                .FirstOrDefault();
            return nearestRider?.Id ?? -1;
        }

        private void CheckRidersCount()
        {
            // The dialog is shown whenever the ride is empty and hidden otherwise.
            Screen.HandleNoRiderDialog(riders.Count == 0);
        }

        /// <summary>
        /// The checks run in order: the option must be on, 30 seconds must have passed since the
        /// last automatic switch, and 5 seconds since the last check.
        /// </summary>
        private void CheckFirstRiderFollowing()
        {
            if (!FollowLeader)
            {
                return;
            }

            if (AutoFollowChangeFirstRiderInterval > Clock.SecondsSince(lastAutoFollowActionTimestamp))
            {
                return;
            }

            if (CheckFollowingFirstRiderInterval > Clock.SecondsSince(lastFollowingFirstRiderCheckTimestamp))
            {
                return;
            }

            // The leader is the unfinished rider furthest along the route.
            var firstRider = riders.Values
                .Where(u => !u.IsAtFinish)
                .OrderByDescending(u => u.RouteDistance)
                .FirstOrDefault();

            // The check time is refreshed only when no switch is needed; after a switch, only the
            // automatic-switch time moves on.
            if (firstRider == null|| followedRiderId == firstRider.Id)
            {
                lastFollowingFirstRiderCheckTimestamp = Clock.Now;
                return;
            }

            FollowRider(firstRider.Id);
            lastAutoFollowActionTimestamp = Clock.Now;
        }

        /// <summary>
        /// Ignored when the uid is missing, anticheat support is turned off, or the rider is not a
        /// NetRider, such as the virtual leader. Otherwise it reuses the normal removal path.
        /// </summary>
        void IHandle<UserBannedMessage>.Handle(UserBannedMessage message)
        {
            if (string.IsNullOrEmpty(message?.FirebaseUid))
            {
                return;
            }

            if (featureFlagManager.GetBool(FeatureFlag.DisableAnticheatSupport))
            {
                return;
            }

            var rider = riders.Values.FirstOrDefault(r => r.FirebaseUid == message.FirebaseUid) as NetRider;

            if (rider == null)
            {
                return;
            }

            NetworkController_RiderRemoved(rider);
            Screen.HandleUserBanned(message.UserName, false);
        }

        /// <summary>
        /// A spectator has no own training, input, screenshots, kudos or activity, so these
        /// overrides are empty.
        /// </summary>
        protected override void InitTraining()
        {
        }

        protected override void InitTestRidersController()
        {
        }

        protected override void InitMovingChecker()
        {
        }

        protected override void OnMovingChanged(bool moving)
        {
        }

        protected override void UpdateShiftingControlsVisibility()
        {
        }

        protected override void UpdateDrafting()
        {
        }

        public override void HandleIncrease()
        {
        }

        public override void HandleDecrease()
        {
        }

		protected override void HandleScreenshot()
		{
		}

		protected override void HandleKudos()
        {
        }

        /// <summary>
        /// No summary is produced for a spectator session.
        /// </summary>
        protected override Sydenor.Backend.Activity.Summary.Model.ActivitySummaryViewModel CreateSummary(Sydenor.Backend.Activity.Model.ITrainingActivity activity)
        {
            return null;
        }
    }
}
