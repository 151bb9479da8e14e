/*
 * Places and animates riders, segment markers and optional panorama views over a playing route
 * video. It mirrors a set of route riders fed by a RidersUpdateResolver. Every frame it decides
 * which riders get a full avatar model, a plain lane object or nothing, and keeps a name label
 * over each shown rider. Initialize must run once the video player is ready, before Update reads
 * RouteVideo and Route; SetUpdateResolver and SetRouteSegments then attach the rider source and
 * the segment ground lines. Each Update copies rider telemetry onto scene objects, runs the base
 * update, then recomputes visibility, lean, scene lighting and the panorama. Labels are placed in
 * LateUpdate, and their values and occlusion are refreshed on 0.5 s and 1 s timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Snapshots;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Rider;
using Sydenor.UI.Sys.Video;
using Sydenor.UI.Training.AR.RiderTitle;
using Sydenor.UI.Training.RouteSegments;
using Sydenor.UI.Utils;
using PeldaRia.AR;
using PeldaRia.Assetbundles;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using UnityEngine;
using RiderStatus = MPCommon.Messages.RiderStatus;
using SydenorAttribute = Sydenor.Backend.SydenorAttribute;
using VideoPlayer = PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer;
using VVPAvrVideoPlayer = PeldaRia.Video.SXPlayer.AvrPlayerApp;
using Sydenor.UI.Common.Consts;
using static Sydenor.UI.Common.ScreenSystem.Scaler;
using Scaler = Sydenor.UI.Common.ScreenSystem.Scaler;

namespace Sydenor.UI.Training.AR
{
    public class TrainingARController : ARLaneObjectsController, IHandle<UserSettingsRemoteChangedMessage>, IHandle<KudosReceivedMessage>
    {
        /// <summary>
        /// Per-frame candidate built by UpdateVisibleRiders. Lane stays -1 for a rider that already
        /// has a scene object and holds an estimated lane for a rider seen for the first time;
        /// RemoveRidersOutside adjusts only the latter. Alpha is the lane fade that is later copied
        /// to the object's LaneVisibility.
        /// </summary>
        private class VisibleRiderItem
        {
            public IRouteRider     Rider;
            public float           ModelDistance;
            public float           DeltaDistance;
            public bool            ShowModel;
            public float           Lane;
            public float           Alpha;
        }

        /// <summary>
        /// Height above the rider object's position, multiplied by Route.RiderScale, at which the
        /// bottom-center pivot of each label is placed.
        /// </summary>
        public const           float                              RiderLabelBottomHeight       = 1.8f;
        public const           float                              MaxValueViewVisibleDistance  = 30f;
        public const           float                              MaxKudosViewVisibleDistance  = 30f;
        public const           float                              MaxLeaderViewVisibleDistance = 70f;
        public const           float                              StandingPedalingPowerThreshold = 1f;
        public const           float                              LockIdleAnimationsInterval = 45f;
        private const          string                             RrsSprintStartPrefabPath = @"Models/RRS/pref_rrs_sprint_start";
        private const          string                             RrsSprintFinishPrefabPath = @"Models/RRS/pref_rrs_sprint_finish";
        private const          string                             RrsClimbStartPrefabPath = @"Models/RRS/pref_rrs_climb_start";
        private const          string                             RrsClimbFinishPrefabPath = @"Models/RRS/pref_rrs_climb_finish";
        private const          string                             RrsRollingStartPrefabPath = @"Models/RRS/pref_rrs_rolling_start";
        private const          string                             RrsRollingFinishPrefabPath = @"Models/RRS/pref_rrs_rolling_finish";
        /// <summary>
        /// Interpolation stops for the directional light color in UpdateBackLight: a lighting
        /// temperature of 0 gives Color2700k, 0.5 gives Color4200k and 1 gives Color6000k.
        /// </summary>
        private static readonly Color                             Color2700k                 = new Color(1f, 0.654902f, 0.3411765f);
        private static readonly Color                             Color4200k                 = new Color(1f, 0.8844638f, 0.6392157f);
        private static readonly Color                             Color6000k                 = new Color(1f, 0.9529412f, 0.9372549f);
        private                Light                              uiLight;
        private                ARLaneObject                       mainRiderObject;
        private                ARManager                          arManager;
        private                UIController                       uiController;
        private                IUserSettingsManager               userSettingsManager;
        private                IRideScreenCustomizationManager    rideScreenCustomizationManager;
        private                IEventAggregator                   messenger;
        private                IFeatureFlagManager                featureFlagManager;
        protected              IAssetInstanceManager              assetManager;
        protected              IAvatarInfoManager                 avatarInfoManager;
        protected              ISnapshotManager                   SnapshotManager;
        /// <summary>
        /// Every rider currently delivered by the update resolver, by id; only a subset gets scene
        /// objects. Labels, lean and title values look riders up here, and a rider leaves this map
        /// only through RemoveRider, which also drops its object and label.
        /// </summary>
        private                Dictionary<int, IRouteRider>       riders                     = new Dictionary<int, IRouteRider>();
        private                IReadOnlyList<FriendData>          friends                    = new List<FriendData>();
        /// <summary>
        /// One label per rider that has a scene object: a RiderLabelPlaceholderView until the label
        /// first has to show, then a RiderLabelView. Every key must also be present in
        /// riderObjects, because UpdateRiderLabels indexes riderObjects with it.
        /// </summary>
        private         readonly Dictionary<int, RiderLabelBase>  riderLabelViews             = new Dictionary<int, RiderLabelBase>();
        /// <summary>
        /// Rebuilt from scratch on every UpdateVisibleRiders pass; with non-negative ids, only
        /// riders listed here keep their scene objects, apart from riders at the finish that are
        /// still visible.
        /// </summary>
        private         readonly Dictionary<int, VisibleRiderItem> visibleRiders              = new Dictionary<int, VisibleRiderItem>();
        private                RouteSegmentsController            routeSegmentsController;
        /// <summary>
        /// Ground-line objects created by SetRouteSegments; IsArObjectActive hides all of them
        /// while the segments controller says route segments cannot be shown.
        /// </summary>
        private         readonly HashSet<ARObject>                routeSegmentsArObjects     = new HashSet<ARObject>();
        private                ISignalRAppStateProvider           signalRAppStateProvider;

        private                RidersUpdateResolver               updateResolver;
        /// <summary>
        /// Cap on full avatar models per visibility pass; the title cap below is derived from it.
        /// </summary>
        public                 int                                VisibleModelsLimit         { get; set; }
        public                 bool                               AutoPanoramaLoadingInProgress => loadingAutoPanorama != null;
        /// <summary>
        /// Ten more titles than models: a model limit of 20 allows up to 30 chosen riders per pass.
        /// </summary>
        public                 int                                VisibleRiderTitlesLimit    => VisibleModelsLimit + 10;
        /// <summary>
        /// Number of full models granted in the last visibility pass; it is logged on a low-memory
        /// warning.
        /// </summary>
        public                 int                                VisibleModels              { get; private set; }

        public                 bool                               OnlineRaceMode             { get; set; }
        public                 ActivityTrainingType               ActivityTrainingType       { get; set; }

        public                 bool                               InWarmUp                   { get; set; }
        
        public                 RouteVideo                         RouteVideo                 { get; private set; }
        public                 RiderCameraDistance                RiderCameraDistance        { get; set; }
        public                 OtherRidersPowerUnit               OtherRidersPowerUnit       { get; set; }
        public                 bool                               AllowPanorama              { get; set; }
        /// <summary>
        /// Read from local settings on every access, so a kudos toggle takes effect at the next
        /// received message.
        /// </summary>
        public                 bool                               RiderKudosEnabled          => userSettingsManager.GetLocalSettings().KudosEnabled;
        public                 bool                               RiderLabelsEnabled         { get; private set; }
        public                 bool?                              ForceRiderLabelsVisibility { get; private set; }
        /// <summary>
        /// True when the route data holds any regular panorama, whether or not one is showing right
        /// now.
        /// </summary>
        public                 bool                               HasPanorama                => panoramas.Count > 0;
        /// <summary>The riders shown in the video scene, by rider id.</summary>
        public                 IReadOnlyDictionary<int, IRouteRider> ArRiders             => riders;

        public                 string                             GroupLeaderFirebaseUid     { get; set; }
        public                 bool                               LockIdleAnimations         { get; set; }

        /// <summary>
        /// Stored on the route, with the getter giving 0 while no route is set. The setter also
        /// pushes the value to the video player control so both stay in step, and skips whichever
        /// of the two is not available yet.
        /// </summary>
        public                 int                                VideoFrameOffset
        {
            get => Route == null ? 0 : Route.VideoFrameOffset;
            set
            {
                if (Route != null)
                {
                    Route.VideoFrameOffset = value;
                }
                if (RouteVideo != null && RouteVideo.VideoPlayerControl != null)
                {
                    RouteVideo.VideoPlayerControl.VideoFrameOffset = value;
                }
            }
        }

        private                Light                              arLight;
        private                bool                               forceUpdateReflections;

        /// <summary>
        /// Regular panoramas sorted by frame, so UpdatePanorama picks the earliest matching one. An
        /// entry whose bundle or texture fails to load is removed so that it is not retried every
        /// frame.
        /// </summary>
        private                List<ARPanoramaData>               panoramas                  = new List<ARPanoramaData>();
        private                List<ARPanoramaData>               autoPanoramas              = new List<ARPanoramaData>();
        private                Vector3                            panoCameraEulerAngles      = Vector3.zero;
        private                bool                               paused;
        private                Trajectory                         trajectory;
        private                AssetBundle                        downloadedPanoramaAsset;
        private                QuaternionAnimation                panoRatationAnim;
        private                IRouteRider                        panoLastTarget;

        /// <summary>
        /// Rider set frozen when a panorama first shows for a given main rider (the pivot). While
        /// it is non-null and a panorama is up, visibility is computed only from these riders;
        /// panoramaRidersPivotId is -1 while no set is frozen.
        /// </summary>
        private                List<IRouteRider>                  panoramaRiders;
        private                int                                panoramaRidersPivotId;

        private                RideScreenVariant                  rideScreenVariant;
        private                IRouteRider                        firstRiderInFinish;

        private                ARPanoramaData                     loadingAutoPanorama;
        private                ARPanorama                         loadedAutoPanorama;
        private                AssetBundle                        loadedAutoPanoramaAssetBundle;

        private                Task<string>                       loadingAutoPanoramaTask;

        private                AssetBundleCreateRequest           autoPanoCreateRequest;
        private                AssetBundleRequest                 autoPanoLoadRequest;
        private                AssetBundle                        loadingAutoPanoAssetBundle;

        /// <summary>
        /// Texture taken from downloadedPanoramaAsset; HidePanorama clears both, so the next
        /// panorama reads its own bundle.
        /// </summary>
        private                Texture2D                          seletedPanoramaTexture;

        /// <summary>
        /// Number of video frames before a panorama's visible window during which its bundle and
        /// texture are already loaded, so the view can appear without a loading gap.
        /// </summary>
        const                  int                                PanoramaPreloadTime = 90;

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// Resolves services from the IoC container and subscribes to the event aggregator so that
        /// the IHandle methods run on the UI thread; OnDestroy releases that subscription. uiLight
        /// is looked up here so that Start can switch it off while this controller owns the scene
        /// light.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            PanoramaCamera.depth = -1;

            uiController = FindFirstObjectByType<UIController>();
            uiLight = uiController.GetComponentInChildren<Light>();
            arManager = IoC.Get<ARManager>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            rideScreenCustomizationManager = IoC.Get<IRideScreenCustomizationManager>();
            messenger = IoC.Get<IEventAggregator>();
            featureFlagManager = IoC.Get<IFeatureFlagManager>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            assetManager = IoC.Get<IAssetInstanceManager>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            SnapshotManager = IoC.Get<ISnapshotManager>();
            
            gameObject.AddComponent<VisibleModelCountController>();

            messenger.SubscribeBeginOnUIThread(this);
        }

        // Initialization occurs when the video player is ready.
        public void Initialize(RouteVideo routeVideo, ARData arData, Trajectory trajectory, ARRoute arRoute,
            IReadOnlyList<FriendData> friendData, RideScreenVariant rideScreenVariant)
        {
            // All three checks run before any field is assigned, so a null video, data or
            // trajectory leaves the controller untouched.
            if (routeVideo == null) throw new ArgumentNullException(nameof(routeVideo));
            if (arData == null) throw new ArgumentNullException(nameof(arData));
            if (trajectory == null) throw new ArgumentNullException(nameof(trajectory));
            RouteVideo = routeVideo;

            this.trajectory = trajectory;

            videoPlayer = RouteVideo.VideoPlayer;
            UnityCamera = RouteVideo.UnityCamera;
            friends = friendData;

            // SetData reads RouteVideo.VideoPlayerControl, so RouteVideo must be assigned first.
            // Route is used only after this call, which hands arRoute to SetArRoute.
            SetData(arData, arRoute);

            this.rideScreenVariant = rideScreenVariant;
            // Routes of version 1 or lower get a two-frame offset for these two player types,
            // written to both route and control by the VideoFrameOffset setter; for any other
            // player the control still receives the route's existing offset. Newer routes zero
            // only the control's offset and leave the route's value as it is.
            if (Route.Version <= 1)
            {
                if (videoPlayer is VideoPlayer) VideoFrameOffset                             = 2;
                if (videoPlayer is VVPAvrVideoPlayer) VideoFrameOffset                       = 2;
                RouteVideo.VideoPlayerControl.VideoFrameOffset = Route.VideoFrameOffset;
            }
            else
            {
                RouteVideo.VideoPlayerControl.VideoFrameOffset = 0;
            }

            // Overtaking distance comes from the remote settings;
            // Handle(UserSettingsRemoteChangedMessage) keeps it current afterwards.
            OvertakingThreshold = userSettingsManager.GetRemoteSettings().OvertakingDistance;

            // A value forced through ForceUpdateRiderTitles wins over the ride screen
            // customization; the settings handler and ForceUpdateRiderTitles repeat this same
            // rule.
            RiderLabelsEnabled            = ForceRiderLabelsVisibility ?? rideScreenCustomizationManager.GetRiderLabels(rideScreenVariant).Visibility;
            assetManager.UpdateAssetsUnloadingStrategy();
        }

        protected override void Start()
        {
            base.Start();

            // Creates the directional light for riders. The rotation and shadow strength set here
            // are only starting values, because UpdateBackLight overwrites both every frame from
            // route data.
            var lightGo = new GameObject("ARLight");
            lightGo.layer = gameObject.layer;
            lightGo.transform.SetParent(transform);
            arLight       = lightGo.AddComponent<Light>();
            arLight.type  = LightType.Directional;
            arLight.transform.rotation = Quaternion.Euler(90, 0, 0);
            forceUpdateReflections     = true;

            // Only the shadow type and the culling mask survive the per-frame light update: hard
            // shadows on iOS and tvOS, soft shadows elsewhere.
            if (Platform.IsIos || Platform.IsTvOs)
            {
                arLight.shadows = LightShadows.Hard;
                arLight.shadowStrength = 0.5f;
            }
            else
            {
                arLight.shadows = LightShadows.Soft;
                arLight.shadowStrength = 1f;
            }
            // 512 is the bit for layer 9, the layer given to rider models, rider objects and
            // labels, so this light affects only that layer.
            arLight.cullingMask = 512;

            // The UI light is switched off while this controller lives and switched back on in
            // OnDestroy.
            if (uiLight != null) uiLight.enabled = false;

            // Label values refresh twice a second and label occlusion once a second instead of
            // every frame; both work on riderLabelViews as left by the latest Update.
            InvokeRepeating(nameof(UpdateRiderTitlesValues), 0, 0.5f);
            InvokeRepeating(nameof(UpdateRiderTitlesVisibility), 0, 1.0f);
        }

        /// <summary>
        /// Bakes reflection probes on each call while forceUpdateReflections is set and a
        /// ReflectionProbeUpdater instance exists; UpdateBackLight calls it at the end of every
        /// frame.
        /// </summary>
        private void SetupReflections()
        {
            if (forceUpdateReflections && ReflectionProbeUpdater.Instance)
            {
                ReflectionProbeUpdater.Instance.Bake();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            messenger.Unsubscribe(this);
            // ReleaseAssetsOnDestroy is async void: it returns at its first await and does its
            // unloading only after the object is fully destroyed.
            ReleaseAssetsOnDestroy();
            if (downloadedPanoramaAsset != null)
            {
                // Unload(true) also unloads the texture already taken from the bundle.
                downloadedPanoramaAsset.Unload(true);
            }

            UnsubscribeFromUpdateResolver();
            if (uiLight != null) uiLight.enabled = true;
        }

        protected override void OnLowMemoryWarning()
        {
            base.OnLowMemoryWarning();
            log.Info($"Number of created rider models on low memory warning: {VisibleModels}");
        }

        /// <summary>
        /// Accepts a resolver only once; a second call throws rather than leave handlers attached
        /// to two sources. The riders the resolver already holds are loaded at once through
        /// RefreshUpdateResolver.
        /// </summary>
        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            if (this.updateResolver != null)
            {
                throw new InvalidOperationException("Update resolver is already set.");
            }
            this.updateResolver = updateResolver;
            RefreshUpdateResolver();
        }

        /// <summary>
        /// Rebuilds the rider set from scratch and must run after SetUpdateResolver, since it
        /// dereferences updateResolver. Handlers are detached first, so repeated refreshes never
        /// double the subscriptions.
        /// </summary>
        public void RefreshUpdateResolver()
        {
            UnsubscribeFromUpdateResolver();
            // Keys are copied with ToList because RemoveRider changes riders during the loop.
            foreach (var riderId in riders.Keys.ToList())
            {
                RemoveRider(riderId);
            }
            // Either the priority subset or the full sorted list is mirrored, never both; the same
            // RiderAdded and RiderRemoved handlers serve whichever source is used.
            if (updateResolver.CanUsePriorityRiders)
            {
                updateResolver.PriorityRiderAdded += RiderAdded;
                updateResolver.PriorityRiderRemoved += RiderRemoved;
                foreach (var rider in updateResolver.PriorityRiders)
                {
                    AddRider(rider);
                }
            }
            else
            {
                updateResolver.RiderAdded += RiderAdded;
                updateResolver.RiderRemoved += RiderRemoved;
                foreach (var rider in updateResolver.SortedRiders)
                {
                    AddRider(rider);
                }
            }
        }

        /// <summary>
        /// Does nothing for a null controller or one without segments, which leaves
        /// routeSegmentsController null and both segment flags false. Each segment yields a start
        /// line and a finish line at its two distances: Hill uses climb prefabs, Rolling uses
        /// rolling prefabs, and every other type falls back to sprint prefabs.
        /// </summary>
        public void SetRouteSegments(RouteSegmentsController segmentsController)
        {
            if (segmentsController == null || segmentsController.Segments.IsNullOrEmpty())
            {
                return;
            }
            routeSegmentsController = segmentsController;
            foreach (var segment in segmentsController.Segments)
            {
                if (segment.Type == RouteSegmentType.Hill)
                {
                    routeSegmentsArObjects.Add(CreateRrsSegmentGroundLine(RrsClimbStartPrefabPath, (float)segment.StartPointDistanceMeters, $"RRS_climb_start-{segment.Id}"));
                    routeSegmentsArObjects.Add(CreateRrsSegmentGroundLine(RrsClimbFinishPrefabPath, (float)segment.EndPointDistanceMeters, $"RRS_climb_finish-{segment.Id}"));
                }
                else if (segment.Type == RouteSegmentType.Rolling)
                {
                    routeSegmentsArObjects.Add(CreateRrsSegmentGroundLine(RrsRollingStartPrefabPath, (float)segment.StartPointDistanceMeters, $"RRS_rolling_start-{segment.Id}"));
                    routeSegmentsArObjects.Add(CreateRrsSegmentGroundLine(RrsRollingFinishPrefabPath, (float)segment.EndPointDistanceMeters, $"RRS_rolling_finish-{segment.Id}"));
                }
                else
                {
                    routeSegmentsArObjects.Add(CreateRrsSegmentGroundLine(RrsSprintStartPrefabPath, (float)segment.StartPointDistanceMeters, $"RRS_sprint_start-{segment.Id}"));
                    routeSegmentsArObjects.Add(CreateRrsSegmentGroundLine(RrsSprintFinishPrefabPath, (float)segment.EndPointDistanceMeters, $"RRS_sprint_finish-{segment.Id}"));
                }
            }
        }

        private void SetData(ARData arData, ARRoute arRoute)
        {
            if (arData == null) throw new ArgumentNullException(nameof(arData));
            if (arRoute == null) throw new ArgumentNullException(nameof(arRoute));

            // SetArRoute runs before objects are added because SetArObjects reads Route.Version
            // and videoSync.
            SetArRoute(arRoute, RouteVideo.VideoPlayerControl.VideoSyncSource);
            SetArObjects(arData.Objects);

            // Both panorama lists are ordered by frame; the regular list must be, since
            // UpdatePanorama takes the first match.
            if (arData.Panoramas != null)
                panoramas.AddRange(arData.Panoramas.OrderBy(x => x.frame));
            if (arData.Panoramas20 != null)
            {
                autoPanoramas.AddRange(arData.Panoramas20.OrderBy(x => x.frame));
            }
        }

        private void SetArObjects(ARObjectData[] objects)
        {
            if (objects == null) return;

            // End distance of the video sync, the upper bound for object distances on old routes.
            var cameraMaxDistance = videoSync.LastDistance;

            foreach (var arObject in objects)
            {
                // Only routes below version 2 check distances, and chunk segments are exempt; an
                // object outside the range 0 to the last distance is logged and skipped.
                if (!arObject.IsChunkSegment() && Route.Version < 2)
                {
                    if (arObject.Distance < 0 || arObject.Distance > cameraMaxDistance)
                    {
                        log.Info("AR object {ArName} has incorrectly defined distance {Distance}. Distance should be in range 0 - {MaxDist}", arObject.ArName, arObject.Distance, cameraMaxDistance);
                        continue;
                    }
                }
                var customModelFilePath = arManager.GetCustomModelFilePath(arObject.CustomUrl);
                // A valid frame stored on the object is used as it is; otherwise the frame is
                // derived from the object's distance through the video sync source.
                var frame = arObject.IsFrameValid() ? arObject.Frame :
                    RouteVideo.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance(arObject.Distance);
                staticObjects.Add(new StaticObject(arObject, customModelFilePath, frame));
            }

            // Static objects are kept in ascending frame order.
            staticObjects.Sort((x, y) => x.Frame.CompareTo(y.Frame));
        }

        protected override void SetupCamera()
        {
        }

        public void Pause()
        {
            // Only renderers of non-network riders follow this flag; network riders take their
            // paused state from their own status in Update.
            paused = true;
        }

        public void Resume()
        {
            paused = false;
        }

        /// <summary>
        /// Clears collision detection state and zeroes speed on every lane object, which includes
        /// rider models, since RiderRenderer objects are stored as ARLaneObject.
        /// </summary>
        public void RideAgain()
        {
            foreach (ARObject activeObject in arObjects)
            {
                if (activeObject is ARLaneObject laneObject)
                {
                    laneObject.ResetCollisionDetectionParameters();
                    laneObject.Speed = 0;
                }
            }
        }

        /// <summary>
        /// Has an effect only when the main rider currently has a full model; a plain lane object
        /// or a missing object ignores the trigger.
        /// </summary>
        public void TriggerRouteSegmentCelebration(bool competitorBeaten)
        {
            if (!(mainRiderObject is RiderRenderer riderRenderer)) return;
            riderRenderer.TriggerLiveSegmentFinishAnimation(competitorBeaten);
        }

        /// <summary>
        /// Copies each known rider's state onto its scene object, if it has one, then sets camera
        /// follow data from the video control and runs base.Update; visibility, lean, lighting and
        /// the panorama are recomputed after it in that order.
        /// </summary>
        protected override void Update()
        {
            if (mainRiderObject)
            {
                if (mainRiderObject is RiderRenderer riderRendererWarmup)
                {
                    riderRendererWarmup.Warmup = InWarmUp;
                }
            }

            foreach (var riderId in riders.Keys)
            {
                var rider = riders[riderId];
                // The first rider found at the finish, in dictionary order, is remembered and
                // stays set; in online race mode only that rider plays the win animation.
                if (rider.IsAtFinish && firstRiderInFinish == null)
                {
                    firstRiderInFinish = rider;
                }

                if (riderObjects.TryGetValue(riderId, out var riderObject))
                {
                    var riderRenderer = riderObject as RiderRenderer;
                    if (riderRenderer != null)
                    {
                        // Network riders show as paused from their own status; all others follow
                        // Pause and Resume.
                        if (rider is NetRider netRider)
                        {
                            riderRenderer.Paused = netRider.Status == RiderStatus.Paused;
                        }
                        else
                        {
                            riderRenderer.Paused = paused;
                        }
                    }
                    riderObject.IsAtFinish = rider.IsAtFinish;
                    //if overflight is allowed, then the rider can be behind the start position
                    riderObject.Distance = (float)rider.LapDistance;
                    riderObject.RouteDistance = (float) rider.RouteDistance;
                    riderObject.StartPosition = riderId;

                    // NaN speed or power from telemetry is treated as 0, so a rider without data
                    // gets a speed of 0 rather than NaN.
                    var speed = rider.GetCurrentValue(SydenorAttribute.Speed);
                    if (double.IsNaN(speed)) 
                    {
                        speed = 0;
                    }
                    riderObject.Speed = (float) speed;

                    if (riderRenderer != null)
                    {
                        var power = rider.GetCurrentValue(SydenorAttribute.Power);
                        if (double.IsNaN(power)) 
                        {
                            power = 0;
                        }
                        
                        // NaN cadence becomes 80 while power is positive and 0 otherwise. A real
                        // cadence is raised to at least 40 only while both it and power are
                        // positive, and every other case gives 0. For example cadence 30 at power
                        // 200 gives 40, and cadence 90 at power 0 gives 0.
                        var cadence = rider.GetCurrentValue(SydenorAttribute.Cadence);
                        if (double.IsNaN(cadence))
                        {
                            cadence = power > 0
                                ? 80
                                : 0;
                        }
                        else if (cadence > 0 && power > 0)
                        {
                            cadence = Math.Max(40d, cadence);
                        }
                        else
                        {
                            cadence = 0;
                        }
                        
                        riderRenderer.WinAnimation = 
                            rider == firstRiderInFinish
                            && OnlineRaceMode;
                        riderRenderer.Weight       = (float)rider.Weight;
                        riderRenderer.Power        = (float)power;
                        riderRenderer.Cadence      = (float)cadence;
                        riderRenderer.Slope        = (float)trajectory.GetSlope(rider.RouteDistance);
                        riderRenderer.IsBraking    = rider.IsBraking;
                        // Idle animations are locked only for renderers that IsInWarmup does not
                        // count as warming up.
                        riderRenderer.LockIdleAnimations = LockIdleAnimations && !IsInWarmup(riderRenderer);
                        // Checked every frame so a quality change swaps the ground blob: with
                        // shadows disabled the ambient blob is destroyed and a basic shadow
                        // created, otherwise the reverse; each is created at most once per
                        // renderer.
                        if (QualitySettings.shadows == ShadowQuality.Disable)
                        {
                            if (riderRenderer.BasicAoGameObject != null)
                            {
                                Destroy(riderRenderer.BasicAoGameObject);
                                riderRenderer.BasicAoGameObject = null;
                            }

                            if (riderRenderer.BasicShadowGameObject == null)
                            {
                                riderRenderer.BasicShadowGameObject = Instantiate(BikerBasicShadow, riderRenderer.transform);
                            }
                        }
                        else
                        {
                            if (riderRenderer.BasicShadowGameObject != null)
                            {
                                Destroy(riderRenderer.BasicShadowGameObject);
                                riderRenderer.BasicShadowGameObject = null;
                            }

                            if (riderRenderer.BasicAoGameObject == null)
                            {
                                riderRenderer.BasicAoGameObject = Instantiate(BikerAmbientShadow, riderRenderer.transform);
                            }
                        }
                    }
                }
            }

            // -1 when there is no rider to follow.
            FollowedRiderId = RouteVideo?.Rider?.Id ?? -1;
            UpdateCameraFollowDistance();
            // The route and playback speed are pushed to the video control before its distance
            // offsets are read back for base.Update.
            RouteVideo.VideoPlayerControl.Route = Route;
            RouteVideo.VideoPlayerControl.UpdateVideoPlaybackSpeed();
            ModelRouteDistanceOffset = RouteVideo.VideoPlayerControl.ModelRouteDistanceOffset;
            FrameIndexDistanceCorrection = RouteVideo.VideoPlayerControl.FrameIndexDistanceCorrection;
            base.Update();
            // Objects created in this step get rider telemetry only on the next Update, since the
            // copy loop above has already run.
            UpdateRidersVisibility();
            UpdateRidersLean();
            UpdateBackLight();
            UpdatePanorama();
        }

        /// <summary>
        /// True for the main rider object and for virtual or ghost riders while InWarmUp is set.
        /// The rider is found by a reverse lookup over riderObjects; when no entry matches, the
        /// lookup throws, the exception is swallowed and the result is false.
        /// </summary>
        private bool IsInWarmup(RiderRenderer riderRenderer)
        {
            if (!InWarmUp)
            {
                return false;
            }

            if (mainRiderObject == riderRenderer)
            {
                return true;
            }

            try
            {
                var id = riderObjects.First(x => x.Value == riderRenderer).Key;
                var rider = riders[id];
                if (rider is VirtualRider)
                {
                    return true;
                }
                if (rider is GhostRider)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Labels are placed in LateUpdate, which runs after every Update, so they follow the
        /// positions objects reached this frame.
        /// </summary>
        protected void LateUpdate()
        {
            UpdateRiderLabels();
        }

        protected override async Task<string> GetChunkSegmentFileAsync(string url, CancellationToken ct)
        {
            return await arManager.GetChunkSegmentFileAsync(url, ct);
        }

        /// <summary>
        /// Segment ground lines are hidden whenever segments cannot be shown. The main rider's
        /// object is always active while a panorama shows, follows the base result when the camera
        /// follows from behind, and in first person (follow distance 0) is active only if the base
        /// allows it and CameraDistanceError exceeds 5.
        /// </summary>
        protected override bool IsArObjectActive(ARObject arObject)
        {
            var active = base.IsArObjectActive(arObject);
            if (!RouteSegmentsEnabled && routeSegmentsArObjects.Contains(arObject))
            {
                return false;
            }
            if (arObject != mainRiderObject)
                return active;
            if (SelectedPanorama != null)
                return true;
            if (RouteVideo.VideoPlayerControl.CameraFollowDistance > 0)
                return active;
            
            return active && RouteVideo.VideoPlayerControl.CameraDistanceError > 5f;
        }
        
        /// <summary>
        /// Also tells the snapshot manager that a panorama is on screen.
        /// </summary>
        public override void ShowPanorama(ARPanorama panorama)
        {
            base.ShowPanorama(panorama);
            SnapshotManager.IsPanorama = true;
        }
        
        /// <summary>
        /// Reverses ShowPanorama, turns the video renderer back on and drops the cached texture so
        /// the next panorama is read from its own bundle.
        /// </summary>
        public override void HidePanorama()
        {
            base.HidePanorama();
            SnapshotManager.IsPanorama = false;
            if (videoPlayer != null)
            {
                videoPlayer.SetVideoRendererEnabled(true);
            }

            //Выпустить assetbundle для текстуры панорамы, чтобы сбросить занятую ей память
            if (downloadedPanoramaAsset != null)
            {
                downloadedPanoramaAsset.Unload(true);
                downloadedPanoramaAsset = null;
            }

            seletedPanoramaTexture = null;
        }

        /// <summary>
        /// Finds the first panorama whose window contains the main rider's frame, loads its bundle
        /// and texture during the preload part of that window, shows it once the visible part
        /// begins, and then aims the panorama camera at the main rider each frame.
        /// </summary>
        private void UpdatePanorama()
        {
            // Auto-panorama loading state and a loaded auto-panorama are cleared on every call
            // before the regular list is handled.
            if (loadingAutoPanorama != null)
            {
                this.loadingAutoPanoramaTask = null;
                this.autoPanoCreateRequest   = null;
                this.autoPanoLoadRequest     = null;
                this.loadingAutoPanorama     = null;
                this.loadingAutoPanoAssetBundle = null;
            }

            if (loadedAutoPanorama != null)
            {
                loadedAutoPanorama = null;
                loadedAutoPanoramaAssetBundle.Unload(true);
                loadedAutoPanoramaAssetBundle = null;
                HidePanorama();
            }

            if (panoramas.Count > 0)
            {
                // With no main rider the current state is left as it is; with panoramas disallowed
                // or no scene object for that rider, the panorama is hidden.
                if (RouteVideo.Rider == null)       return;
                if (!AllowPanorama || !riderObjects.TryGetValue(RouteVideo.Rider.Id, out var mainRiderObject))
                {
                    HidePanorama();
                    return;
                }

                // A panorama is a candidate from PanoramaPreloadTime frames before its rear edge
                // until its front edge. With frame 1000, visibilityRear 50 and visibilityFront
                // 200, a rider frame in the open range 860 to 1200 selects it; loading starts
                // there, but the check further down shows it only above 950.
                ARPanoramaData selectedPanorama =
                    panoramas.FirstOrDefault(panoramaData => panoramaData.frame - panoramaData.visibilityRear - PanoramaPreloadTime < mainRiderObject.Frame && panoramaData.frame + panoramaData.visibilityFront > mainRiderObject.Frame);
                // Leaving every window hides the current panorama; entering a different one hides
                // the old panorama and returns, and the new one loads on the next call.
                if (selectedPanorama == null || (SelectedPanorama != null && !SelectedPanorama.Frame.Equals(selectedPanorama.frame)))
                {
                    if (SelectedPanorama != null)
                    {
                        HidePanorama();
                    }
                    return;
                }

                // The bundle is read synchronously from the panorama url; a failed load removes
                // the panorama from the list so it is not retried every frame.
                if (downloadedPanoramaAsset == null)
                {
                    downloadedPanoramaAsset = AssetBundle.LoadFromFile(selectedPanorama.url);
                    if (downloadedPanoramaAsset == null)
                    {
                        log.Error("panorama texture asset file load failed");
                        panoramas.Remove(selectedPanorama);
                        return;
                    }
                }

                // The first asset in the bundle is taken as the texture; an empty bundle is
                // unloaded and its panorama removed from the list.
                if (seletedPanoramaTexture == null)
                {
                    if (downloadedPanoramaAsset.LoadAllAssets().Length > 0)
                    {
                        seletedPanoramaTexture = (Texture2D)downloadedPanoramaAsset.LoadAllAssets()[0];
                    }
                    else
                    {
                        log.Error("Reading texture from loaded asset has failed");
                        downloadedPanoramaAsset.Unload(false);
                        downloadedPanoramaAsset = null;
                        panoramas.Remove(selectedPanorama);
                    }
                }

                // Shown only once the rider's frame passes the rear edge, so the preload frames
                // load without displaying; the rotation blend and last target are reset for the
                // new view.
                if (seletedPanoramaTexture != null && SelectedPanorama == null && selectedPanorama.frame - selectedPanorama.visibilityRear < mainRiderObject.Frame)
                {
                    ShowPanorama(new ARPanorama(selectedPanorama, seletedPanoramaTexture));
                    panoRatationAnim = null;
                    panoLastTarget = null;
                }

                if (SelectedPanorama != null && RouteVideo.Rider != null)
                {
                    Vector3 d = Vector3.zero;
                    var riderTargeted = false;
                    if (riderObjects.ContainsKey(RouteVideo.Rider.Id) && riderObjects[RouteVideo.Rider.Id].isActiveAndEnabled)
                    {
                        var riderRenderer = riderObjects[RouteVideo.Rider.Id] as RiderRenderer;
                        // The model is a target only while active and already moved away from
                        // DefaultObjectPosition. UpdateTransform is forced so the camera looks at
                        // this frame's pose, 1.85 above its origin.
                        if (riderRenderer != null && riderRenderer.transform.position != DefaultObjectPosition)
                        {
                            riderRenderer.UpdateTransform();
                            d = riderRenderer.transform.position + 1.85f * Vector3.up - PanoramaCamera.transform.position;

                            // FOV narrows at 20 degrees per second down to 20 while the rider is
                            // at the finish, otherwise widens at 5 per second up to 60.
                            if (riderRenderer.IsAtFinish)
                                PanoramaCamera.fieldOfView =
                                    Mathf.Clamp(PanoramaCamera.fieldOfView - Time.deltaTime * 20, 20, 60);
                            else
                                PanoramaCamera.fieldOfView =
                                    Mathf.Clamp(PanoramaCamera.fieldOfView + Time.deltaTime * 5, 20, 60);
                            riderTargeted = true;
                        }
                    }
                    // Without a usable model the camera looks at the video camera position at the
                    // rider's frame, and the FOV lower bound rises to 30.
                    if (!riderTargeted)
                    {
                        float frame = videoSync.GetVideoFrameAtDistance((float)RouteVideo.Rider.LapDistance);
                        d = GetCameraPosition(frame) - PanoramaCamera.transform.position;
                        PanoramaCamera.fieldOfView =
                            Mathf.Clamp(PanoramaCamera.fieldOfView + Time.deltaTime * 5, 30, 60);
                    }

                    var quaternion = Quaternion.LookRotation(d, Vector3.up);
                    // A change of followed rider starts a blend of duration 1 from the current
                    // rotation. While more than 0.1 remains its target tracks the moving rider;
                    // after that it finishes to a fixed target and direct aiming resumes.
                    if (panoLastTarget != null && RouteVideo.Rider != panoLastTarget)
                    {
                        panoRatationAnim = new QuaternionAnimation(PanoramaCamera.transform.rotation, quaternion, 1);
                    }

                    if (panoRatationAnim != null && !panoRatationAnim.IsFinished)
                    {
                        if (panoRatationAnim.RemainingTime > 0.1f)
                        {
                            panoRatationAnim.UpdateTargetValue(quaternion);
                        }

                        PanoramaCamera.transform.rotation = panoRatationAnim.GetValue();
                    }
                    else
                    {
                        PanoramaCamera.transform.rotation = quaternion;
                    }

                    panoLastTarget = RouteVideo.Rider;
                }
            }
        }

        /// <summary>
        /// Read from the nearby-riders widget settings on every access, so label values pick up
        /// customization changes at their next refresh.
        /// </summary>
        private Sydenor.Backend.Training.Customization.OtherRidersPowerUnit IndicatorUnit {
            get {
                return rideScreenCustomizationManager.GetNearbyRidersWidget(rideScreenVariant).IndicatorUnit;
            }
        }
        
        /// <summary>
        /// Both flags are false while no segments controller is set.
        /// </summary>
        private bool RouteSegmentsEnabled => routeSegmentsController?.CanShowRouteSegments ?? false;
        private bool RouteSegmentRidersEnabled => routeSegmentsController?.CanShowRouteSegmentRiders ?? false;

        /// <summary>
        /// Runs every frame, so a change of RiderCameraDistance applies at once; Near also turns on
        /// NearViewMode.
        /// </summary>
        private void UpdateCameraFollowDistance()
        {
            NearViewMode = RiderCameraDistance == RiderCameraDistance.Near;
            RouteVideo.VideoPlayerControl.CameraFollowDistance = GetCameraFollowDistance(RiderCameraDistance);
        }
        
        /// <summary>
        /// FirstPerson gives 0, which IsArObjectActive treats as first-person view; Near, Middle
        /// and Far give 1.5, 5 and 10, and any other value throws.
        /// </summary>
        public static float GetCameraFollowDistance(RiderCameraDistance distance) =>
            distance switch
            {
                RiderCameraDistance.FirstPerson => 0.0f,
                RiderCameraDistance.Near => 1.5f,
                RiderCameraDistance.Middle => 5.0f,
                RiderCameraDistance.Far => 10.0f,
                _ => throw new ArgumentException("Unknown rider's camera distance.")
            };
        
        /// <summary>
        /// A destroyed Unity object compares equal to null, so the loop polls every 10 ms until
        /// destruction has completed and only then unloads custom models and unused assets.
        /// </summary>
        private async void ReleaseAssetsOnDestroy()
        {
            while (this != null)
            {
                await Task.Delay(10);
            }
            await ARCustomModelLoader.UnloadAllAndClearAsync();
            assetManager?.UnloadUnusedAssets();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Removes handlers from both event pairs, because RefreshUpdateResolver may have attached
        /// either pair; removing a handler that was never attached has no effect.
        /// </summary>
        private void UnsubscribeFromUpdateResolver()
        {
            if (updateResolver == null)
            {
                return;
            }
            updateResolver.RiderAdded -= RiderAdded;
            updateResolver.RiderRemoved -= RiderRemoved;
            updateResolver.PriorityRiderAdded -= RiderAdded;
            updateResolver.PriorityRiderRemoved -= RiderRemoved;
        }

        // Update global scene light settings.
        private void UpdateBackLight()
        {
            // Direction and shadow strength first follow the video's current frame. When the route
            // has lighting data, they are replaced from the main rider's frame, or the video frame
            // without a main rider object.
            arLight.transform.rotation = Route.GetLightDirection(videoPlayer.CurrentFrame);
            arLight.shadowStrength     = Route.GetShadowIntensity(videoPlayer.CurrentFrame);
            if (Route.HasLightings)
            {
                float frame       = mainRiderObject != null ? mainRiderObject.Frame : videoPlayer.CurrentFrame;
                var   lightingData    = Route.GetLighting(frame);
                var   temperatureIdeal = lightingData.Temperature;

                // Temperature below 0.5 blends the first two stops by twice the temperature,
                // otherwise the last two by twice the temperature minus 1. For example 0.25 gives
                // the midpoint of Color2700k and Color4200k, and 0.75 the midpoint of Color4200k
                // and Color6000k.
                Color currentColor;
                if (lightingData.Temperature < .5f)
                {
                    currentColor   =   Color.Lerp(Color2700k, Color4200k, temperatureIdeal * 2);
                }
                else
                {
                    currentColor =
                        Color.Lerp(Color4200k, Color6000k, temperatureIdeal * 2 - 1);
                }

                // Intensity scales the color toward black: 0 gives black and 1 the full
                // temperature color.
                var color = Color.Lerp(Color.black, currentColor, lightingData.Intensity);
                arLight.color          = color;
                arLight.shadowStrength = lightingData.ShadowStrength;
                arLight.transform.rotation = Route.GetLightDirection(frame);
                RenderSettings.ambientIntensity = lightingData.Ambient;
            }

            SetupReflections();
        }

        /// <summary>
        /// Sizes the line to the road width at the segment's frame. With left offset 3 and right
        /// offset 5 the width is 8, the scale becomes (8, 8, 20) and offsetX is 1, which centers
        /// the line between the two road edges.
        /// </summary>
        private ARObject CreateRrsSegmentGroundLine(string path, float distance, string name)
        {
            float frame = videoSync.GetVideoFrameAtDistance(distance);
            float trajecotryLeftOffset = Route.GetLeftSideOffset(frame);
            float trajecotryRightOffset = Route.GetRightSideOffset(frame);
            float trajecotryWidth = trajecotryLeftOffset + trajecotryRightOffset;
            var scale = new Vector3(1f, 1f, 2.5f) * trajecotryWidth;
            var offsetX = (trajecotryRightOffset - trajecotryLeftOffset) / 2;
            // Keeps the line just above the ground: relative to the main rider trajectory height
            // when the route has one, otherwise one camera height below the camera, lifted by 0.04
            // or 0.02 respectively.
            var height = Route.HasMainRiderTrajectory
                ? Route.GetMainRiderPosition(frame).y - Route.GetCameraPosition(frame).y + 0.04f
                : -Route.CameraHeight + 0.02f;
            var offset = new Vector3(offsetX, height, 0);
            var rotationOffset = new Vector3(0, 180, 0);
            var arObject = CreateARObject(path, distance, default, offset, rotationOffset, scale, 0);
            // Returns null when the object could not be created.
            if (arObject == null)
                return null;
            arObject.name = name;
            arObject.VideoPlayer = videoPlayer;
            return arObject;
        }

        /// <summary>
        /// Riders that are not IRouteRider are ignored, since only route riders can be placed along
        /// the video.
        /// </summary>
        private void RiderAdded(IRider rider)
        {
            if (rider is IRouteRider routeRider)
            {
                AddRider(routeRider);
            }
        }

        private void RiderRemoved(int riderId)
        {
            RemoveRider(riderId);
        }

        /// <summary>
        /// Duplicate ids are ignored, so seeding from the resolver and its add event cannot
        /// conflict. Adding a rider creates no scene object; UpdateRidersVisibility does that once
        /// the rider becomes visible.
        /// </summary>
        private void AddRider(IRouteRider rider)
        {
            if (riders.ContainsKey(rider.Id))
            {
                return;
            }
            riders.Add(rider.Id, rider);
        }

        /// <summary>
        /// Unknown ids are ignored. Removal also drops the rider from a frozen panorama set and
        /// destroys its object and label, keeping every label tied to a known rider.
        /// </summary>
        private void RemoveRider(int riderId)
        {
            if (!riders.ContainsKey(riderId))
            {
                return;
            }
            riders.Remove(riderId);
            panoramaRiders?.RemoveAll(r => r.Id == riderId);
            DestroyRider(riderId);
            DestroyRiderLabel(riderId);
        }

        /// <summary>
        /// Builds the full avatar model. The gender used for the prefab and parts comes from the
        /// avatar setup when it can be determined, and otherwise from the rider's own gender.
        /// </summary>
        private RiderRenderer CreateRiderModel(IRouteRider rider, float lane)
        {
            UserGender avatarGender = rider.Gender;
            if (rider.AvatarSetup != null)
            {
                try
                {
                    avatarGender = assetManager.GetSetupGender(rider.AvatarSetup);
                }
                catch (ArgumentException exception)
                {
                    log.Warn("Couldn't determine gender based on setup: {Message}", exception.Message);
                }
            }
            var male = avatarGender == UserGender.Male;

            // Respect SegmentRider speed changes
            bool keepHighestSpeed = rider is not SegmentRider;

            // The prefab matches the resolved gender; the model starts at DefaultObjectPosition,
            // which the panorama code treats as not placed yet.
            GameObject gameObject = Instantiate(male ? BikerMalePrefab : BikerFemalePrefab);
            gameObject.name = GetRiderGOName(rider, avatarGender);
            var riderRenderer = gameObject.AddComponent<RiderRenderer>();
            riderRenderer.Initialize(male, keepHighestSpeed);
            gameObject.transform.parent = transform;
            gameObject.transform.position = DefaultObjectPosition;
            gameObject.layer = 9;
            riderRenderer.Route = Route;
            riderRenderer.VideoSync = videoSync;
            riderRenderer.VideoPlayer = videoPlayer;
            // Parts load without waiting; the renderer works at once with default or already
            // available parts.
            LoadAvatarPartsAsync(riderRenderer, rider, avatarGender);
            // -1 means no known lane, so the renderer keeps its own lane value.
            if (lane != -1f)
            {
                riderRenderer.Lane = lane;
            }
            
            // Registered in both riderObjects and arObjects; DestroyRider removes it from both.
            riderObjects.Add(rider.Id, riderRenderer);
            arObjects.Add(riderRenderer);
            
            if (IsMainRider(rider))
            {
                mainRiderObject = riderRenderer;
            }

            return riderRenderer;
        }
        
        /// <summary>
        /// Test riders are named by username; others by type, gender and id, for example "NetRider
        /// Male 42".
        /// </summary>
        private string GetRiderGOName(IRouteRider rider, UserGender avatarGender) {
            if (rider is TestRider) {
                return rider.Username;
            }
            var avatarGenderStr = avatarGender == UserGender.Male ? "Male" : "Female";
            return $"{rider.GetType().Name} {avatarGenderStr} {rider.Id}";
        }

        /// <summary>
        /// One load per category returned by CheckParts, all cancelled through the renderer's
        /// LoadingStopper token.
        /// </summary>
        private void LoadAvatarPartsAsync(RiderRenderer riderRenderer, IRouteRider rider, UserGender avatarGender)
        {
            foreach (var kv in CheckParts(rider))
            {
                LoadAvatarPartAsync(avatarGender, kv.Key, kv.Value, riderRenderer.AvatarSetup, riderRenderer.LoadingStopper.Token);
            }
        }

        /// <summary>
        /// Handles three cases: a category with no part gets the gender's default part; a part
        /// already available is applied at once with its own color; otherwise the default is shown
        /// now and the real part is scheduled to replace it when its async load finishes. A missing
        /// default is logged, and in the first case the category is left unset.
        /// </summary>
        private void LoadAvatarPartAsync(UserGender gender, string category, AvatarPart part, ARAvatarSetup setup, CancellationToken ct)
        {
            var genderStr = gender.ConvertGender();
            if (part == null)
            {
                var (defaultPart, color) = assetManager.LoadDefaultPart(genderStr, category);
                if (defaultPart == null)
                {
                    log.Error("Couldn't load default part [{GenderStr}, {Category}]", genderStr, category);
                    return;
                }
                setup.SetupExistingPart(defaultPart, category, color);
                return;
            }

            if (assetManager.TryLoadPart(category, part.Id, out var loadedPart))
            {
                setup.SetupExistingPart(loadedPart, category, part.Color.ToUnityColor());
                return;
            }
            var (defaultPartFailSafe, colorFailSafe) = assetManager.LoadDefaultPart(genderStr, category);
            if (defaultPartFailSafe == null)
            {
                log.Error("Couldn't load default part [{Gender}, {Category}]", gender, category);
            }
            else
            {
                setup.SetupExistingPart(defaultPartFailSafe, category, colorFailSafe);
            }
            var loadPartTask = assetManager.LoadPartAsync(category, part.Id, ct);
            setup.ScheduleSetupPart(loadPartTask, category, part.Color.ToUnityColor());
        }

        // calling this method is prerequisite to check the parts
        private Dictionary<string, AvatarPart> CheckParts(IRouteRider rider)
        {
            // Returns one entry per known category: the only part, the first of several, or null
            // when none is set, which LoadAvatarPartAsync turns into a default part. For example
            // two parts in one category give the first one and a recorded duplicate count of 2.
            var duplicatedParts = new Dictionary<string, int>();
            var presetId = rider.AvatarSetup?.PresetId;
            var parts = rider.AvatarSetup?.Parts ?? new List<AvatarPart>();
            var dict = new Dictionary<string, AvatarPart>();
            foreach (var category in AvatarConstants.AllCategoriesStrings)
            {
                var categoryParts = parts.Where(x => x.Category == category).ToList();
                if (categoryParts.Count == 1)
                {
                    dict[category] = categoryParts.First();
                }
                else if (categoryParts.Count > 1)
                {
                    duplicatedParts.Add(category, categoryParts.Count);
                    dict[category] = categoryParts.First();
                }
                else
                {
                    dict[category] = null;
                }
            }

            // Missing parts are reported only without a preset id, duplicates in either case; a
            // rider with no setup at all gets a single warning and all-null parts.
            if (rider.AvatarSetup != null)
            {
                if (string.IsNullOrEmpty(presetId))
                {
                    if (dict.Any(x => x.Value == null) && log.IsWarnEnabled)
                        log.Warn("{RiderType} {RiderId} is missing avatar parts: {MissingParts}", rider.GetType().Name,
                            rider.Id, dict.Where(x => x.Value == null).Select(x => x.Key));
                }

                if (duplicatedParts.Count > 0 && log.IsWarnEnabled)
                    log.Warn("{RiderType} {RiderId} has duplicate avatar parts: {Duplicates}", rider.GetType().Name,
                        rider.Id, duplicatedParts.Select(x => $"{x.Value} {x.Key}"));
            }
            else
            {
                log.Warn("Rider {RiderId} does not have avatar setup - old client", rider.Id);
            }

            return dict;
        }

        /// <summary>
        /// Plain lane object without a model, used for riders shown with a title only; it shares
        /// the registration and main-rider bookkeeping of CreateRiderModel.
        /// </summary>
        private ARLaneObject CreateRiderObject(IRouteRider rider, float lane)
        {
            GameObject gameObject = new GameObject(rider is TestRider ? "RiderObject " + rider.Username : $"RiderObject {rider.Id}");
            gameObject.transform.parent = transform;
            gameObject.layer            = 9;
            ARLaneObject riderObject = gameObject.AddComponent<ARLaneObject>();
            riderObject.Route = Route;
            riderObject.VideoSync = videoSync;
            riderObject.VideoPlayer = videoPlayer;
            if (lane != -1f)
            {
                riderObject.Lane = lane;
            }
            riderObjects.Add(rider.Id, riderObject);
            arObjects.Add(riderObject);
            if (IsMainRider(rider))
            {
                mainRiderObject = riderObject;
            }
            return riderObject;
        }

        /// <summary>
        /// Clears mainRiderObject when it pointed here, so later frames do not use a destroyed
        /// object for warmup, lighting or celebrations.
        /// </summary>
        private void DestroyRider(int riderId)
        {
            if (riderObjects.TryGetValue(riderId, out ARLaneObject riderObject))
            {
                arObjects.Remove(riderObject);
                riderObjects.Remove(riderId);
                if (riderObject == mainRiderObject)
                {
                    mainRiderObject = null;
                }
                Destroy(riderObject.gameObject);
            }
        }

        /// <summary>
        /// Removes any existing entry first, such as a placeholder, because Dictionary.Add throws
        /// on a duplicate id. The bottom-center pivot lets UpdateRiderLabels place the label above
        /// the rider.
        /// </summary>
        private RiderLabelView CreateRiderLabel(IRouteRider rider)
        {
            DestroyRiderLabel(rider.Id);
            var riderLabel = global::PeldaRia.UI.UIRect.Create<RiderLabelView>(transform, $"RiderLabel {rider.Id}");
            riderLabel.RectTransform.pivot = new Vector2(0.5f, 0.0f);
            riderLabel.gameObject.layer = 9;
            riderLabel.Init(rider, GetRiderTitleBackgroundColor(rider), IsFriend(rider), IsGroupLeader(rider), ActivityTrainingType);
            riderLabelViews.Add(rider.Id, riderLabel);
            return riderLabel;
        }
        
        /// <summary>
        /// Uses Add, so no label may exist for this id yet. UpdateRidersVisibility calls it only
        /// when the rider had no object, and every path that removes an object for good also
        /// removes its label.
        /// </summary>
        private void CreateRiderLabelPlaceholder(IRouteRider rider)
        {
            var placeholder = global::PeldaRia.UI.UIRect.Create<RiderLabelPlaceholderView>(transform, $"RiderLabel {rider.Id} (placeholder)");
            placeholder.RectTransform.pivot = new Vector2(0.5f, 0.0f);
            placeholder.gameObject.layer = 9;
            riderLabelViews.Add(rider.Id, placeholder);
        }

        private void DestroyRiderLabel(int riderId)
        {
            if (riderLabelViews.TryGetValue(riderId, out RiderLabelBase label))
            {
                riderLabelViews.Remove(riderId);
                Destroy(label.gameObject);
            }
        }

        /// <summary>
        /// Only full models lean. The current lean uses route curvature plus the renderer's own
        /// curvature and is rate-limited; the future lean samples route curvature at 0, 10 and 20
        /// frames ahead, keeps the largest magnitude and is not rate-limited.
        /// </summary>
        private void UpdateRidersLean()
        {
            foreach (KeyValuePair<int, ARLaneObject> pair in riderObjects)
            {
                if (!(pair.Value is RiderRenderer riderRenderer))
                {
                    continue;
                }
                var frame = riderRenderer.Frame;
                var trajectoryCurvature = Route.GetTrajectoryCurvature(frame);
                trajectoryCurvature += riderRenderer.Curvature;
                var riderLean = CalculateLean(trajectoryCurvature, pair, true);
                var futureRiderLean = 0f;
                for (var i = 0; i < 3; i++)
                {
                    var trajectoryCurvatureFuture = Route.GetTrajectoryCurvature(frame + i * 10);
                    var riderLeanFuture = CalculateLean(trajectoryCurvatureFuture, pair, false);
                    if (Mathf.Abs(riderLeanFuture) > Mathf.Abs(futureRiderLean))
                    {
                        futureRiderLean = riderLeanFuture;
                    }
                }
                var laneChangingDirection = riderRenderer.LaneChangingDirection;
                // Lane-change direction is clamped to ±6 and goes into the y component of both
                // leans.
                laneChangingDirection = Mathf.Clamp(laneChangingDirection, -6f, 6f);
                riderRenderer.Lean = new Vector3(0.0f, laneChangingDirection, riderLean);
                riderRenderer.FutureLean = new Vector3(0, laneChangingDirection, futureRiderLean);
            }
        }

        /// <summary>
        /// Lean in degrees from atan(v²·κ/g). For speed 10 and curvature 0.05 the argument is 0.51,
        /// giving about 27°; above 20° the excess is compressed to atan(7/10.5)·10.5 ≈ 6.2, so
        /// 26.2°, then clamped to ±35°.
        /// </summary>
        private float CalculateLean(float trajectoryCurvature, KeyValuePair<int, ARLaneObject> pair, bool applyMoreConstraints)
        {
            // Straight track, negative ids and ids missing from riders all give no lean.
            if (trajectoryCurvature == 0 || pair.Key < 0)
            {
                return 0f;
            }

            if (!riders.TryGetValue(pair.Key, out var rider))
            {
                return 0f;
            }
            var renderer = pair.Value as RiderRenderer;
            
            double speed = rider.Speed;
            var riderLean = Mathf.Rad2Deg * Mathf.Atan((float)(speed * speed * trajectoryCurvature / 9.81));
            var direction = riderLean >= 0 ? 1 : -1;
            var absLean = Mathf.Abs(riderLean);
            if (absLean > 20)
            {
                absLean = Mathf.Atan((absLean - 20) / 10.5f) * 10.5f + 20;
                riderLean = absLean * direction;
            }
            
            riderLean = Mathf.Clamp(riderLean, -35f, 35f);
            // The current lean may change by at most 60° per second, about 1° in a 16 ms frame.
            if (applyMoreConstraints)
            {
                var currentLean = renderer.Lean.z;
                riderLean = Mathf.Clamp(riderLean, currentLean - 60f * Time.deltaTime, currentLean + 60f * Time.deltaTime);
            }

            return riderLean;
        }

        /// <summary>
        /// Chooses the riders that get objects this frame. It filters riders by distance window and
        /// lane, sorts each side by nearness, moves the main rider and group leader to the front,
        /// caps the count, and records each chosen rider as model or title-only in visibleRiders.
        /// </summary>
        private void UpdateVisibleRiders()
        {
            float maximumDistance = ARObject.MaxDistanceVisibilityModels;
            float maximumVisibilityDistance = MaximumVisibilityDistance;
            // The range is the model range while start order applies and the camera is within the
            // first 200 of the route, and the full visibility range otherwise.
            float maximumDistanceBehind = AllowStartOrder && CameraDistance < 200
                ? maximumDistance
                : maximumVisibilityDistance;
            // Normally the window starts just behind the camera and nothing behind it is checked;
            // with a panorama it centers on the main rider's model distance and reaches the same
            // range both ways.
            float distance = CameraDistance - 0.5f;
            float maximumDistanceAhead = maximumDistanceBehind;
            float maximumDistanceBehindCheckDistance = 0.0f;

            if (SelectedPanorama != null && RouteVideo.Rider != null)
            {
                distance = GetModelRouteDistance(RouteVideo.Rider.Id, (float)RouteVideo.Rider.LapDistance);
                maximumDistanceAhead = maximumDistanceBehind;
                maximumDistanceBehindCheckDistance = maximumDistanceBehind;
            }

            float minimumDistanceToShow = distance - maximumDistanceBehindCheckDistance;
            float maximumDistanceToShow = distance + maximumDistanceAhead;

            // The road width 10 ahead of the camera, measured in lanes, sets how many lanes are
            // visible; laneCutoff and the overflying limit sit fixed steps beyond it.
            float cameraFrame = videoSync.GetVideoFrameAtDistance(CameraDistance + 10);
            var allowedLanes = (GetRouteLeftOffset(cameraFrame) + GetRouteRightOffset(cameraFrame)) / LaneWidth;
            var laneCutoff = allowedLanes + 0.71428573f;
            var overflyingRidersLanesMax = laneCutoff + 0.21428573f;

            List<VisibleRiderItem> aheadRiders = new List<VisibleRiderItem>();
            List<VisibleRiderItem> behindRiders = new List<VisibleRiderItem>();

            // The frozen panorama set is dropped when no panorama shows or the main rider changed.
            if (SelectedPanorama == null || RouteVideo.Rider == null || RouteVideo.Rider.Id != panoramaRidersPivotId)
            {
                panoramaRiders = null;
                panoramaRidersPivotId = -1;
            }

            if (panoramaRidersPivotId != -1 && riderObjects.ContainsKey(panoramaRidersPivotId))
            {
                var pivotObject = riderObjects[panoramaRidersPivotId] as RiderRenderer;
                // By operator precedence this resets when the pivot renderer exists and is paused,
                // or when the pivot rider's speed is 0.
                if (pivotObject != null && pivotObject.Paused || riders[panoramaRidersPivotId].Speed == 0)
                {
                    panoramaRiders = null;
                    panoramaRidersPivotId = -1;
                }
            }

            var list = riders.Values as IEnumerable<IRouteRider>;
            if (SelectedPanorama != null && panoramaRiders != null)
            {
                list = panoramaRiders;
            }

            foreach (IRouteRider rider in list)
            {
                if (rider.IsAtFinish)
                {
                    continue;
                }
                
                if (rider is SegmentRider && !RouteSegmentRidersEnabled)
                {
                    continue;
                }

                float riderModelDistance = GetModelRouteDistance(rider.Id, (float)rider.LapDistance);

                // Ignore segment stat riders
                if (riderModelDistance > 200 && rider.LapDistance < 200)
                {
                    continue;
                }

                float distanceToRider = riderModelDistance - distance;

                // On multi-lap routes a rider is shifted by one lap when that puts them in the
                // window. With lap 1000, distance 990 and a reach of 30, a rider at 10 becomes
                // 1010 with delta 20.
                if (IsMultilap)
                {
                    if (riderModelDistance + lapLength >= minimumDistanceToShow && riderModelDistance + lapLength <= maximumDistanceToShow)
                    {
                        distanceToRider = riderModelDistance + (float)lapLength - distance;
                    }
                    else if (riderModelDistance - lapLength >= minimumDistanceToShow && riderModelDistance - lapLength <= maximumDistanceToShow)
                    {
                        distanceToRider = riderModelDistance - (float)lapLength - distance;
                    }
                }

                // Without a panorama the behind check is 0, so any rider at or behind the
                // reference point is skipped.
                if (distanceToRider <= -maximumDistanceBehindCheckDistance)
                {
                    continue;
                }
                if (distanceToRider >= maximumDistanceAhead)
                {
                    continue;
                }

                // Если это заезд с владкой groupLeader, то выделяемый (представляемый) райдер - это GroupLeader
                // Если нет, то это MainRider - через RouteVideo.VideoPlayerControl.Rider или RiderPresentation.Instance.Rider

                float laneVisibility = -1;
                float lane = -1;
                ARLaneObject laneObject;
                // A rider with an object uses its current lane plus camera lane. Off-road riders
                // are kept only as main rider or leader, pinned to the edge lane, or while still
                // within the overflying limit.
                if (riderObjects.TryGetValue(rider.Id, out laneObject))
                {
                    if (laneObject.Lane > allowedLanes)
                    {
                        // Render main rider to not hide it behind other riders
                        if (IsMainRider(rider) || IsGroupLeader(rider))
                        {
                            laneObject.Lane = allowedLanes;
                            laneObject.DeltaLane = 0;
                            UpdateRiderCurvature(laneObject, 0f, Time.deltaTime);
                            UpdateLaneChangingDirection(laneObject, 0f, Time.deltaTime);
                        }
                        else
                        {
                            // Lane will not become visible, ignore it.
                            // If the rider was visible before, laneObject should have correct lane.
                            if (laneObject.Lane > overflyingRidersLanesMax)
                            {
                                continue;
                            }
                        }
                    }
                    lane = laneObject.Lane + laneObject.LaneCamera;
                }
                else
                {
                    // This code duplicates ARLaneObject.SetupRider but should not fetch variables from the object.
                    lane = GetLane((float)rider.RouteDistance, riderModelDistance, -1);
                    // New riders are judged by an estimated lane against the tighter laneCutoff,
                    // and that lane is stored in the item so RemoveRidersOutside can spread them.
                    if (lane > allowedLanes)
                    {
                        // Render main rider to not hide it behind other riders
                        if (IsMainRider(rider) || IsGroupLeader(rider))
                        {
                            lane = allowedLanes;
                        }
                        else
                        {
                            // Lane will not become visible, ignore it.
                            if (lane > laneCutoff)
                            {
                                continue;
                            }
                        }
                    }
                    laneVisibility = lane;
                }

                // Lane fade from 1 at allowedLanes to 0 at laneCutoff, clamped to 0..1, so riders
                // past the road edge fade out; with no margin alpha stays 1.
                float alpha = laneCutoff > allowedLanes
                    ? VTMath.Clamp01(VTMath.Lerp(allowedLanes, 1f, laneCutoff, 0f, lane))
                    : 1f;

                var item = new VisibleRiderItem
                {
                    Rider = rider,
                    DeltaDistance = distanceToRider,
                    ModelDistance = riderModelDistance,
                    Lane = laneVisibility,
                    Alpha = alpha
                };
                // Negative deltas go to aheadRiders and positive ones to behindRiders; outside
                // panorama mode aheadRiders stays empty because negative deltas were skipped
                // above.
                if (distanceToRider < 0)
                {
                    aheadRiders.Add(item);
                }
                else
                {
                    behindRiders.Add(item);
                }
            }

            // sorting from nearest to farthest
            aheadRiders.Sort(delegate (VisibleRiderItem p1, VisibleRiderItem p2) { return p2.DeltaDistance.CompareTo(p1.DeltaDistance); });
            behindRiders.Sort(delegate (VisibleRiderItem p1, VisibleRiderItem p2) { return p1.DeltaDistance.CompareTo(p2.DeltaDistance); });

            // Overlapping new riders are pushed outward; those pushed past the overflying limit
            // are dropped.
            RemoveRidersOutside(aheadRiders, overflyingRidersLanesMax);
            RemoveRidersOutside(behindRiders, overflyingRidersLanesMax);

            // The leader is moved first and the main rider second, so the main rider ends at index
            // 0 with the leader right after.
            if (!string.IsNullOrEmpty(GroupLeaderFirebaseUid))
            {
                PrioritizeRider(aheadRiders, i => IsGroupLeader(i.Rider));
                PrioritizeRider(behindRiders, i => IsGroupLeader(i.Rider));
            }
            PrioritizeRider(aheadRiders, i => IsMainRider(i.Rider));
            PrioritizeRider(behindRiders, i => IsMainRider(i.Rider));

            var filteredRidersList = new List<VisibleRiderItem>();
            int maxNumberOfRiders = VisibleRiderTitlesLimit;
            
            // With a panorama the lists are merged two from behindRiders for one from aheadRiders
            // up to the title limit: with a limit of 6 and enough riders the order is b0, b1, a0,
            // b2, b3, a1. Otherwise only behindRiders is used.
            if (SelectedPanorama != null && RouteVideo.Rider != null)
            {
                var indexAhead  = 0;
                var indexBehind = 0;
                var counter     = 0;
                while ((indexAhead < behindRiders.Count || indexBehind < aheadRiders.Count) && filteredRidersList.Count < maxNumberOfRiders)
                {
                    if (counter++ % 3 != 2)
                    {
                        if (indexAhead < behindRiders.Count)
                        {
                            filteredRidersList.Add(behindRiders[indexAhead++]);
                        }
                    }
                    else
                    {
                        if (indexBehind < aheadRiders.Count)
                        {
                            filteredRidersList.Add(aheadRiders[indexBehind++]);
                        }
                    }
                }
            } else
            {
                for (int i = 0; i < behindRiders.Count && filteredRidersList.Count < maxNumberOfRiders; i++)
                {
                    filteredRidersList.Add(behindRiders[i]);
                }
            }

            // Riders closer than the model range minus 5 get models up to VisibleModelsLimit, and
            // one in that range past the limit is not added at all. Farther riders within the
            // visibility range minus 5 become title-only while the title limit allows.
            int visibleModels = 0;
            visibleRiders.Clear();
            foreach (var item in filteredRidersList)
            {
                var     visibleRider  = item.Rider;
                var     distanceToRider = Mathf.Abs(item.DeltaDistance);
                if (distanceToRider < maximumDistance - 5)
                {
                    if (visibleModels < VisibleModelsLimit)
                    {
                        item.ShowModel = true;
                        visibleRiders.Add(visibleRider.Id, item);
                        visibleModels++;
                    }
                }
                else if (distanceToRider < maximumVisibilityDistance - 5 && visibleRiders.Count < VisibleRiderTitlesLimit)
                {
                    item.ShowModel = false;
                    visibleRiders.Add(visibleRider.Id, item);
                }
            }

            VisibleModels = visibleModels;

            // The panorama rider set is frozen from the first pass after a panorama appears,
            // pivoted on the current main rider.
            if (SelectedPanorama != null && RouteVideo.Rider != null && panoramaRiders == null)
            {
                panoramaRiders = new List<IRouteRider>();
                foreach (var vr in visibleRiders.Values)
                {
                    panoramaRiders.Add(vr.Rider);
                }
                panoramaRidersPivotId = RouteVideo.Rider.Id;
            }
        }

        /// <summary>
        /// Walks a nearest-first list and spreads only newly seen riders other than the main rider
        /// and leader. Each after the first gets a collision offset from the last kept one; if the
        /// result exceeds maxLane it is marked with float.MaxValue and removed, and the last kept
        /// rider stays the reference.
        /// </summary>
        private void RemoveRidersOutside(List<VisibleRiderItem> sortedList, float maxLane)
        {
            VisibleRiderItem previous = null;
            foreach (var curr in sortedList)
            {
                if (curr.Lane != -1f && !IsMainRider(curr.Rider) && !IsGroupLeader(curr.Rider))
                {
                    if (previous == null)
                    {
                        previous = curr;
                    }
                    else
                    {
                        float prevDistance = (float)previous.Rider.RouteDistance;
                        float curDistance = (float)curr.Rider.RouteDistance;
                        var collisionParameter = GetCollisionParameter(prevDistance, curDistance, GetOvertakingThreshold(prevDistance));
                        curr.Lane += collisionParameter;
                        if (curr.Lane > maxLane)
                        {
                            curr.Lane = float.MaxValue;
                        }
                        else
                        {
                            previous = curr;
                        }
                    }
                }
            }
            sortedList.RemoveAll(i => i.Lane == float.MaxValue);
        }

        /// <summary>
        /// Moves the first matching item to the front and keeps the others in order; with no match
        /// the list is unchanged.
        /// </summary>
        private void PrioritizeRider(List<VisibleRiderItem> list, Predicate<VisibleRiderItem> predicate)
        {
            var index = list.FindIndex(predicate);
            if (index != -1)
            {
                var riderItem = list[index];
                list.RemoveAt(index);
                list.Insert(0, riderItem);
            }
        }

        /// <summary>
        /// Applies the set chosen by UpdateVisibleRiders; nothing happens until the video player is
        /// initialized.
        /// </summary>
        private void UpdateRidersVisibility()
        {
            if (!videoPlayer.Initialized)
                return;

            UpdateVisibleRiders();

            // Remove inactive riders
            foreach (int riderId in riderObjects.Keys.ToArray())
            {
                // Keys are copied because DestroyRider changes riderObjects. Negative ids are
                // never removed here, and a rider at the finish stays while it is still visible.
                if (!visibleRiders.ContainsKey(riderId) && riderId >= 0) //excluding cups
                {
                    ARLaneObject laneObject        = riderObjects[riderId];
                    if (laneObject.IsAtFinish && laneObject.VisibilityLevel > 0)
                    {
                        continue;
                    }
                    DestroyRider(riderId);
                    DestroyRiderLabel(riderId);
                }
            }

            // Add visible rider
            foreach (var item in visibleRiders.Values)
            {
                var rider = item.Rider;
                var showModel = item.ShowModel;
                // An existing rider whose role changed is rebuilt as model or plain object on the
                // same lane; its label is kept.
                if (riderObjects.TryGetValue(rider.Id, out ARLaneObject laneObject))
                {
                    if (laneObject is RiderRenderer && !showModel)
                    {
                        DestroyRider(rider.Id);
                        CreateRiderObject(rider, laneObject.Lane);
                    }
                    else if (!(laneObject is RiderRenderer) && showModel)
                    {
                        DestroyRider(rider.Id);
                        CreateRiderModel(rider, laneObject.Lane);
                    }
                }
                else
                {
                    if (showModel)
                    {
                        CreateRiderModel(rider, item.Lane);
                    }
                    else
                    {
                        CreateRiderObject(rider, item.Lane);
                    }
                    //create title placeholder here so that the higher riders overlap ones behind them
                    CreateRiderLabelPlaceholder(rider);
                }
                
                // The lane fade is applied on every pass, including to objects rebuilt just now.
                if (riderObjects.TryGetValue(rider.Id, out var riderObject))
                {
                    riderObject.LaneVisibility = item.Alpha;
                }
            }
        }

        /// <summary>
        /// Fades labels in or out over 0.3 s from the occlusion result. A placeholder is swapped
        /// for a real label the first time it should show; inactive labels are missing from the
        /// result and stay as they are.
        /// </summary>
        private void UpdateRiderTitlesVisibility()
        {
            Dictionary<int, bool> titleVisibility = GetVisibleRiderTitles();
            foreach (int key in titleVisibility.Keys)
            {
                bool visible = titleVisibility[key];
                var label = riderLabelViews[key];
                
                // Replace placeholder by actual label before it's set visible
                if (visible && label is RiderLabelPlaceholderView)
                {
                    label = CreateRiderLabel(riders[key]);
                }

                var labelCanvas = label.GetComponent<Canvas>();
                if (visible && !labelCanvas.enabled)
                {
                    labelCanvas.enabled = true;
                    label.SetAlphaAnimated(1, 0.3f, null);
                }
                else if (!visible && labelCanvas.enabled)
                {
                    // The canvas is disabled only once the fade-out completes.
                    label.SetAlphaAnimated(0, 0.3f, () => labelCanvas.enabled = false);
                }
            }
        }
        
        /// <summary>
        /// Every frame, scales, orients, fades and positions each label for the active camera, the
        /// panorama camera while a panorama shows.
        /// </summary>
        private void UpdateRiderLabels()
        {
            var trainingScaling = Scaler.TrainingScaling;
            int height = trainingScaling.ReferenceResolution.y;
            // Screen scale relative to a reference height of 1080; a reference height of 720 gives
            // 1.5.
            var refResolutionScale = 1080.0f / height;
            // The vertical FOV is recovered from projection element [1,1], which equals
            // 1/tan(fov/2); screenScreenRatio is 1 at an 80° FOV and grows for wider views.
            var cameraVerticalFOV = 2.0f * Mathf.Atan(1.0f / UnityCamera.projectionMatrix[1, 1]) * Mathf.Rad2Deg;
            var screenScreenRatio = Mathf.Tan(Mathf.Deg2Rad * (cameraVerticalFOV / 2.0f)) / Mathf.Tan(Mathf.Deg2Rad * 40.0f);
            var labelSettings = rideScreenCustomizationManager.GetRiderLabels(rideScreenVariant);

            foreach (var idLabelPair in riderLabelViews)
            {
                var id = idLabelPair.Key;
                var label = idLabelPair.Value;
                // Indexing riderObjects relies on every label having an object.
                var modelObject = riderObjects[id];
                var labelDistance = Vector3.Distance(modelObject.transform.position, UnityCamera.transform.position);
                if (SelectedPanorama != null)
                {
                    labelDistance = Vector3.Distance(modelObject.transform.position, PanoramaCamera.transform.position);
                }
                // A label is hidden when its object is inactive, beyond the visibility range, or
                // nearer than 3 outside panorama mode.
                if (!modelObject.gameObject.activeSelf || labelDistance > MaximumVisibilityDistance || (SelectedPanorama == null && labelDistance < 3))
                {
                    label.Active = false;
                    continue;
                }
                label.Active = true;
                label.EnableName = RiderLabelsEnabled;
                if (label is RiderLabelView labelView)
                {
                    labelView.EnablePowerText = labelSettings.PowerValueVisibility;
                    labelView.EnablePowerBar = labelSettings.PowerBarVisibility;
                }
                // Kudos appear within 30; leader and segment flags within 70.
                label.EnableKudos = labelDistance < MaxKudosViewVisibleDistance;
                label.EnableLeaderFlag = labelDistance < MaxLeaderViewVisibleDistance;
                label.EnableRouteSegmentFlag = labelDistance < MaxLeaderViewVisibleDistance;
                // Distance fade multiplied by the lane fade from the visibility pass.
                var nameAlpha = GetNameViewAlpha(labelDistance) * modelObject.LaneVisibility;
                var labelAnimation = label.GetAlphaAnimation();
                if (labelAnimation != null)
                {
                    // The 0.01 floor keeps the target above 0, so the label is still treated as
                    // fading in on the next frame.
                    if (labelAnimation.TargetValue > 0)
                    {
                        // Do not stop not-yet-finished alpha animations
                        labelAnimation.TargetValue = Mathf.Max(nameAlpha, 0.01f);
                    }
                }
                else
                {
                    label.Alpha = nameAlpha;
                }
                
                // At distance 10 with a 1080 reference and an 80° FOV the distance scale is 1, so
                // the final scale is 0.012.
                var distanceScale = Mathf.Clamp(GetDistanceScale(labelDistance), 0.1f, 2f);
                var actualScalingFactor = 0.012f;
                var scale = actualScalingFactor * refResolutionScale * distanceScale * screenScreenRatio;
                Quaternion labelRotation = UnityCamera.transform.rotation;
                if (SelectedPanorama != null)
                {
                    labelRotation = PanoramaCamera.transform.rotation;
                }
                else if (modelObject.Distance > 0 && modelObject.Distance < CameraDistance)
                {
                    // A rider with positive distance below the camera distance gets a label turned
                    // 180° about Y.
                    labelRotation *= Quaternion.Euler(0f, 180f, 0f);
                }
                label.transform.localScale = scale * Vector3.one;
                // Offset along the label's own up axis by RiderLabelBottomHeight times
                // Route.RiderScale.
                label.transform.position = modelObject.transform.position + labelRotation * new Vector3(0, Route.RiderScale * RiderLabelBottomHeight, 0);
                label.transform.rotation = labelRotation;
            }
        }

        /// <summary>
        /// Placeholders are skipped; riders[riderId] relies on labels existing only for known
        /// riders.
        /// </summary>
        private void UpdateRiderTitlesValues()
        {
            foreach (var riderId in riderLabelViews.Keys)
            {
                if (riderLabelViews[riderId] is RiderLabelView view)
                {
                    view.UpdateLabelForRider(riders[riderId], IndicatorUnit);
                }
            }
        }

        // Tested in several cases - when lane is closed by barrier
        //     - when lane is closed by "ride ahead" rider
        private Dictionary<int, bool> GetVisibleRiderTitles()
        {
            // Gives a result only for active labels; the main rider and leader count as visible
            // whenever active. Others need a camera raycast whose first hit is the label itself,
            // and are hidden when a ray toward the main or leader label hits this label first,
            // meaning it sits in front of them.
            Dictionary<int, bool> result = new Dictionary<int, bool>();

            // -1 stands for no main rider and matches no label entry.
            int mainRiderId = RouteVideo.Rider != null ? RouteVideo.Rider.Id : -1;
            riderLabelViews.TryGetValue(mainRiderId, out RiderLabelBase mainLabel);

            int groupLeaderId = GetGroupLeaderId();
            riderLabelViews.TryGetValue(groupLeaderId, out RiderLabelBase leaderLabel);

            Vector3 camPosition = UnityCamera.transform.position;
            float maxDistance = MaximumVisibilityDistance;

            foreach ((int id, RiderLabelBase label) in riderLabelViews)
            {
                if (label.Active)
                {
                    // hide from view
                    Vector3 rayDirection = label.transform.position - camPosition;
                    bool labelVisible = true;
                    bool mainHidesLabel = false;
                    bool leaderHidesLabel = false;
                    if (id != mainRiderId && id != groupLeaderId)
                    {
                        labelVisible = Physics.Raycast(camPosition, rayDirection, out RaycastHit hit, maxDistance) && hit.transform == label.transform;
                        if (labelVisible && mainLabel != null && mainLabel.Active)
                        {
                            rayDirection = mainLabel.transform.position - camPosition;
                            mainHidesLabel = Physics.Raycast(camPosition, rayDirection, out hit, maxDistance) && hit.transform == label.transform;
                        }
                        if (labelVisible && leaderLabel != null && leaderLabel.Active)
                        {
                            rayDirection = leaderLabel.transform.position - camPosition;
                            leaderHidesLabel = Physics.Raycast(camPosition, rayDirection, out hit, maxDistance) && hit.transform == label.transform;
                        }
                    }
                    result[id] = labelVisible && !mainHidesLabel && !leaderHidesLabel;
                }
            }

            return result;
        }

        /// <summary>
        /// Passing null removes the override and falls back to the customization setting.
        /// </summary>
        public void ForceUpdateRiderTitles(bool? forceRiderLabelsEnabledValue = null)
        {
            ForceRiderLabelsVisibility = forceRiderLabelsEnabledValue;
            RiderLabelsEnabled         = ForceRiderLabelsVisibility ?? rideScreenCustomizationManager.GetRiderLabels(rideScreenVariant).Visibility;
            UpdateRiderLabels();
        }

        private bool IsMainRider(IRouteRider rider)
        {
            return RouteVideo.Rider != null && RouteVideo.Rider.Id == rider.Id;
        }

        /// <summary>
        /// Only network, test and virtual riders can be leaders, matched by Firebase uid; an empty
        /// leader uid means no leader.
        /// </summary>
        private bool IsGroupLeader(IRouteRider rider)
        {
            if (rider is NetRider or TestRider or VirtualRider)
            {
                if (!string.IsNullOrEmpty(GroupLeaderFirebaseUid))
                {
                    return rider.FirebaseUid == GroupLeaderFirebaseUid;
                }
            }
            return false;
        }

        /// <summary>
        /// Only network riders can be friends; a null friends list counts as none.
        /// </summary>
        private bool IsFriend(IRouteRider rider)
        {
            if (rider is NetRider)
            {
                var friends = this.friends;
                return friends?.Any(f => f.FirebaseUid == rider.FirebaseUid) ?? false;
            }
            return false;
        }

        /// <summary>
        /// Returns the first rider with the leader uid, or -1 when there is none.
        /// </summary>
        private int GetGroupLeaderId()
        {
            if (!string.IsNullOrEmpty(GroupLeaderFirebaseUid))
            {
                foreach (var rider in riders.Values)
                {
                    if (rider.FirebaseUid == GroupLeaderFirebaseUid)
                    {
                        return rider.Id;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Friend color wins over main-rider color; both use 0.72 alpha, all other riders 0.4.
        /// </summary>
        private Color GetRiderTitleBackgroundColor(IRouteRider rider)
        {
            if (IsFriend(rider))
            {
                return Colors.WithAlpha(Colors.Design3.NonContextual.JonquilYellow.Surface, 0.72f);
            }
            if (IsMainRider(rider))
            {
                return Colors.WithAlpha(Colors.Design3.Background.Inset, 0.72f);
            }
            return Colors.WithAlpha(Colors.Design3.Background.Canvas, 0.4f);
        }

        /// <summary>
        /// Grows linearly up to 10, so 5 gives 0.5 and 10 gives 1. Beyond that the factor goes from
        /// 1 at 10 to 0.5 at the model range, then to 0.1 at the visibility range, and is 0 past
        /// it; the caller clamps to 0.1..2.
        /// </summary>
        private float GetDistanceScale(float riderDistance)
        {
            if (riderDistance <= 0)
            {
                return 0;
            }

            if (riderDistance < 10)
            {
                return 0.1f * riderDistance;
            }

            if (riderDistance < ARObject.MaxDistanceVisibilityModels)
            {
                return 0.1f * riderDistance * VTMath.Lerp(10f, 1f, ARObject.MaxDistanceVisibilityModels, 0.5f, riderDistance);
            }

            if (riderDistance < MaximumVisibilityDistance)
            {
                return 0.1f * riderDistance * VTMath.Lerp(ARObject.MaxDistanceVisibilityModels, 0.5f, MaximumVisibilityDistance, 0.1f, riderDistance);
            }

            return 0;            
        }

        /// <summary>
        /// Full alpha up to a quarter of the visibility range, 0 at the range: with 100, full up to
        /// 25 and gone at 100.
        /// </summary>
        private float GetNameViewAlpha(float riderDistance)
        {
            return Mathf.Clamp01(VTMath.Lerp(MaximumVisibilityDistance / 4, 1, MaximumVisibilityDistance, 0, riderDistance));
        }

        private float GetValueViewAlpha(float riderDistance)
        {
            return Mathf.Clamp01(VTMath.Lerp(MaxValueViewVisibleDistance - 5, 1, MaxValueViewVisibleDistance, 0, riderDistance));
        }

        #region IHandle implementation

        /// <summary>
        /// Overtaking distance is always updated; a panorama is hidden at once when disallowed;
        /// labels are refreshed only when their effective visibility changed.
        /// </summary>
        public void Handle(UserSettingsRemoteChangedMessage message)
        {
            UserSettingsDataRemote newSettings = message.Data;
            OvertakingThreshold    = newSettings.OvertakingDistance;
            if (AllowPanorama != newSettings.AllowPanorama)
            {
                AllowPanorama = newSettings.AllowPanorama;
                if (!AllowPanorama)
                {
                    HidePanorama();
                }
            }
            
            var isRiderLabelsEnabled = ForceRiderLabelsVisibility ?? rideScreenCustomizationManager.GetRiderLabels(rideScreenVariant).Visibility;
            if (RiderLabelsEnabled != isRiderLabelsEnabled) {
                RiderLabelsEnabled = isRiderLabelsEnabled;
                UpdateRiderLabels();
            }
        }

        /// <summary>
        /// Ignored while kudos are off locally; a matching rider without a full label shows
        /// nothing, because the cast to RiderLabelView yields null for placeholders.
        /// </summary>
        public void Handle(KudosReceivedMessage kudosReceivedMessage)
        {
            if (!RiderKudosEnabled)
                return;
            
            // The pattern "is NetRider or RealRider" is one test on r.Value, so the condition is a
            // uid match and either type.
            var senderRider = riders.FirstOrDefault(r => r.Value.FirebaseUid == kudosReceivedMessage.SenderFirebaseUid && r.Value is NetRider or RealRider);

            if (senderRider.Value != null && riderLabelViews.TryGetValue(senderRider.Key, out var senderLabel))
            {
                (senderLabel as RiderLabelView)?.ShowKudos(kudosReceivedMessage.Type);
            }
        }

        #endregion
        
        /// <summary>
        /// Returns the object of the first rider with this uid, or null when the rider is unknown
        /// or has no scene object.
        /// </summary>
        public ARLaneObject GetRiderObject(string firebaseUid)
        {
            var senderRider = riders.FirstOrDefault(r => r.Value.FirebaseUid == firebaseUid);

            if (senderRider.Value != null && riderObjects.TryGetValue(senderRider.Key, out var senderObject))
            {
                return senderObject;
            }

            return null;
        }
    }
}
