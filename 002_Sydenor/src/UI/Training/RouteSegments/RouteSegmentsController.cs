/*
 * Runs route segments against the main rider's lap distance each time UpdateSafe is called. For
 * every segment it compares the position at the previous and current distance, treating a negative
 * position as before the segment, 0 as on it and 1 as past it, and uses that to move the segment
 * through ready, active, finished and terminated states. A ready segment adds ghost riders built
 * from its efforts to the training and pulls them along as the main rider approaches. Remote
 * settings, ban messages and main-rider reality or distance events recompute CanShowRouteSegments;
 * when it turns off, the next Update tears down every ready or active segment. OnDestroy unhooks
 * the main-rider events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Multiplayer.Message;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route.RouteSegments;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using ILogger = NLog.ILogger;
using Sydenor.Backend.FeatureFlags;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.UI.Training.RouteSegments
{
    public class RouteSegmentsController : EventAggregatorSubscriber, IHandle<UserSettingsRemoteChangedMessage>, IHandle<UserBannedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Used both as the distance to a segment start at which the segment becomes ready and as
        /// the span over which ghost riders are pulled towards the main rider during the approach.
        /// </summary>
        private const int SegmentReadySetDistance = 150;    // m
        /// <summary>
        /// A ghost rider that is at the segment finish and at least this far ahead of the main
        /// rider (by lap distance) is terminated in UpdateExistingSegmentRiders.
        /// </summary>
        private const int TerminationDistanceBeforeMainRider = 100;    // m
        /// <summary>
        /// Once the main rider is past a segment end, that segment's ghost riders are terminated
        /// when they are at least this far behind.
        /// </summary>
        private const int TerminationDistanceBehindMainRider = 15;    // m

        private static bool Debug => AppConfig.DebugLog.DebugRouteSegments;

        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly IRouteManager routeManager;
        private readonly IFeatureFlagManager featureFlagManager;

        private readonly RouteTraining training;
        private readonly List<RouteSegment> segments;
        /// <summary>
        /// Keyed by segment id. Entries are added and removed together with activeSegmentsOrder,
        /// and FirstActiveSegment relies on that.
        /// </summary>
        private readonly Dictionary<string, ActiveRouteSegment> activeSegments;
        /// <summary>
        /// Keeps start order so the earliest started segment decides which ghost riders are listed.
        /// </summary>
        private readonly List<string> activeSegmentsOrder;
        private readonly List<RouteSegmentResult> completedSegments;
        /// <summary>
        /// Having an entry here is what makes a segment ready. The entry is added by
        /// SetSegmentReady and removed when the segment starts or is unset.
        /// </summary>
        private readonly Dictionary<string, List<SegmentRider>> readySegmentsRiders;
        /// <summary>
        /// Main rider lap distance at the end of the previous successful Update. It starts at 0.
        /// </summary>
        private double lastDistance;
        /// <summary>
        /// Most recently readied segment whose approach has not been announced yet. It is cleared
        /// after OnApproachingSegment fires, when a segment starts and on abort.
        /// </summary>
        private string nextSegmentIdSetAsReady;
        private bool areRouteSegmentsEnabled;
        /// <summary>
        /// Lets the teardown run only on the first Update after showing turns off, not on every
        /// later pass.
        /// </summary>
        private bool wasSegmentsEnabledLastUpdate;
        public bool CanShowRouteSegments { get; private set; }
        public bool CanShowRouteSegmentRiders => CanShowRouteSegments && (training is not EventTraining);

        public Action<Sydenor.Backend.Training.Route.RouteSegments.RouteSegmentResult, bool> OnSegmentAccomplishments { get; set; }

        public RouteSegmentsController(RouteTraining training,
            List<RouteSegment> segments,
            IUserSettingsManager userSettingsManager = null,
            IEventAggregator eventAggregator = null,
            IRouteManager routeManager = null,
            IFeatureFlagManager featureFlagManager = null)
            : base(eventAggregator)
        {
            this.training = training;
            // The passed list is sorted in place before the filtering.
            this.segments = RemoveOverlappingSegments(segments);
            activeSegments = new Dictionary<string, ActiveRouteSegment>();
            activeSegmentsOrder = new List<string>();
            completedSegments = new List<RouteSegmentResult>();
            readySegmentsRiders = new Dictionary<string, List<SegmentRider>>();

            this.messenger = eventAggregator ?? IoC.Get<IEventAggregator>();

            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            this.routeManager = routeManager ?? IoC.Get<IRouteManager>();
            this.featureFlagManager = featureFlagManager ?? IoC.Get<IFeatureFlagManager>();

            training.MainRider.RouteDistanceModifiedAction += OnRouteDistanceModified;
            training.MainRider.RealityLevelModifiedAction += OnRealityLevelChange;
            var settingsManager = userSettingsManager ?? IoC.Get<IUserSettingsManager>();
            // With no manager or no remote settings, segments start disabled.
            areRouteSegmentsEnabled = settingsManager?.GetRemoteSettings()?.RouteSegmentsEnabled ?? false;
            CanShowRouteSegments = GetSegmentsAbilityToShow();
        }

        public Action<RouteSegment> OnApproachingSegment { get; set; }
        public Action<float> ApproachingSegmentApproxDuration { get; set; }
        public Action<Sydenor.Backend.Training.Route.RouteSegments.ActiveRouteSegment> OnSegmentStarted { get; set; }
        public Action<RouteSegment, Sydenor.Backend.Training.Route.RouteSegments.RouteSegmentResult> OnSegmentFinished { get; set; }
        public Action OnSegmentAbort { get; set; }

        /// <summary>
        /// Returns null rather than an empty list when no segments were given or all were dropped
        /// as overlapping.
        /// </summary>
        public IReadOnlyList<RouteSegment> Segments => segments.Count > 0 ? segments : null;
        public IReadOnlyList<Sydenor.Backend.Training.Route.RouteSegments.RouteSegmentResult> CompletedSegments => completedSegments;
        public ActiveRouteSegment FirstActiveSegment
        {
            get
            {
                if (activeSegmentsOrder.Count == 0)
                {
                    return null;
                }
                var id = activeSegmentsOrder.FirstOrDefault();
                return string.IsNullOrEmpty(id) ? null : activeSegments[id];
            }
        }

        private bool GetSegmentsAbilityToShow()
        {
            if (areRouteSegmentsEnabled)
            {
                var currentTraining = training;
                // Segments need a reality level of at least 1, no ban and no teleport use during
                // the training.
                return currentTraining is {RealityLevel: >= 1d} and not {IsBanned: true} and not {HasAnyTeleportUsage: true};
            }
            return false;
        }

        /// <summary>
        /// Exceptions are logged and swallowed. If one is thrown before lastDistance is stored, the
        /// next pass compares against the older distance again.
        /// </summary>
        public void UpdateSafe()
        {
            try
            {
                Update();
            }
            catch (Exception e)
            {
                Log.Error(e, "RouteSegmentsController.Update failed!");
            }
        }

        private void Update()
        {
            // Runs only on the transition from showing to not showing, so ghost riders and pending
            // callbacks are cleared once.
            if (!CanShowRouteSegments && wasSegmentsEnabledLastUpdate)
            {
                TerminateReadyOrActiveSegments();
                RemoveTerminatedSegmentRiders();
            }

            wasSegmentsEnabledLastUpdate = CanShowRouteSegments;
            if (!CanShowRouteSegments)
            {
                return;
            }

            var mainRiderDistance = training.MainRider.LapDistance;
            var distanceChange = Math.Abs(mainRiderDistance - lastDistance);

            foreach (var segment in segments)
            {
                var currentPosition = segment.GetPosition(mainRiderDistance);
                var lastPosition = segment.GetPosition(lastDistance);
                //HACK: if user goes from frontstretch to backstretch at first lap and distanceChange is 0.0, don't load segments for start because user will load it on the next update.
                if (distanceChange > 0 && lastPosition < 0 && currentPosition < 0)
                {
                    if (ShouldSegmentSetReady(segment, mainRiderDistance))
                    {
                        SetSegmentReady(segment);
                    }
                }
                // Runs on every pass for a ready segment, including one set ready just above, to
                // advance its ghost riders.
                if (IsSegmentReady(segment))
                {
                    HandleSegmentReady(segment, training.MainRider);
                }
                // Example: position -1 at the last distance and 0 now means the rider crossed the
                // start on this pass.
                if (lastPosition < 0 && currentPosition == 0)
                {
                    HandleSegmentStart(segment);
                }
                if (lastPosition == 0 && currentPosition == 1)
                {
                    HandleSegmentFinish(segment);
                }
                // While the rider stays past the end, the segment's ghost riders are still checked
                // against the 15 m termination distance.
                if (lastPosition == 1 && currentPosition == 1)
                {
                    HandleSegmentTerminating(segment);
                }
                // The rider moved from on or past a segment back to before it, for example through
                // a distance change, so any ready or active state for it is dropped.
                if (lastPosition >= 0 && currentPosition < 0)
                {
                    TryTerminateSegment(segment);
                }
            }
            // Stored after the loop because the next pass derives every transition from it.
            lastDistance = mainRiderDistance;
            UpdateExistingSegmentRiders();

            // Always check if riders need to be removed after every update 
            RemoveTerminatedSegmentRiders();
        }

        public void OnDestroy()
        {
            training.MainRider.RouteDistanceModifiedAction -= OnRouteDistanceModified;
            training.MainRider.RealityLevelModifiedAction -= OnRealityLevelChange;
        }

        /// <summary>
        /// Efforts are replaced only for segment ids already held and only with non-empty lists.
        /// Riders created the next time a segment becomes ready use them.
        /// </summary>
        public void UpdateSegmentsEfforts(List<RouteSegment> updatedSegments)
        {
            if (updatedSegments == null || updatedSegments.Count == 0)
            {
                return;
            }
            foreach (var updatedSegment in updatedSegments)
            {
                var currentSegment = segments.FirstOrDefault(s => s.Id == updatedSegment.Id);
                if (currentSegment != null && !updatedSegment.Efforts.IsNullOrEmpty())
                {
                    currentSegment.Efforts = updatedSegment.Efforts;
                }
            }
        }

        /// <summary>
        /// Always returns the fetched result. A completed segment adopts it when it has no expected
        /// result yet, or when the new position is positive and smaller; for example, stored 5 and
        /// new 3 replaces it, while new 0 does not.
        /// </summary>
        public async Task<RouteSegmentExpectedResult> GetRouteSegmentExpectedResult(string segmentId, double timeOnSegment)
        {
            var segmentExpectedResult =
                await routeManager.GetRouteSegmentExpectedResultAsync(segmentId, timeOnSegment);

            var completedSegment = completedSegments.FirstOrDefault(s => s.Segment.Id == segmentId);
            if (completedSegment == null)
            {
                return segmentExpectedResult;
            }

            var currentExpectedResult = completedSegment.ExpectedResult;

            if (currentExpectedResult == null || (currentExpectedResult.Position > segmentExpectedResult.Position
                   && segmentExpectedResult.Position > 0))
            {
                completedSegment.SetNewExpectedResult(segmentExpectedResult);
                OnSegmentAccomplishments?.Invoke(completedSegment, completedSegment.HasNewAccomplishment);
            }

            return segmentExpectedResult;
        }

        /// <summary>
        /// Works greedily after sorting by start: a segment is kept only if it starts after the end
        /// of the last kept one. Example: A 100–500, B 400–800 and C 600–900 keep A and C, because
        /// B starts at 400, which is not past 500. Equal start and end also counts as overlap.
        /// </summary>
        private static List<RouteSegment> RemoveOverlappingSegments(List<RouteSegment> uncheckedSegments)
        {
            var segmentsChecked = new List<RouteSegment>();
            uncheckedSegments.Sort((x, y) => x.StartPointDistanceMeters.CompareTo(y.StartPointDistanceMeters));
            var lastEndPointDistanceMeters = double.MinValue;
            foreach (var segment in uncheckedSegments)
            {
                if (segment.StartPointDistanceMeters <= lastEndPointDistanceMeters)
                {
                    continue;
                }

                segmentsChecked.Add(segment);
                lastEndPointDistanceMeters = segment.EndPointDistanceMeters;
            }

            return segmentsChecked;
        }

        private void UpdateExistingSegmentRiders()
        {
            // Without a segment id this applies to the riders of every segment.
            TryTerminateRiders(null, rider => rider.IsAtSegmentFinish &&
                                              rider.LapDistance - TerminationDistanceBeforeMainRider >= training.MainRider.LapDistance);

            if (activeSegments.Count == 0)
            {
                return;
            }

            var firstSegmentId = activeSegmentsOrder[0];

            // Only the riders of the earliest started active segment appear in rider lists, and
            // none do when segment riders cannot be shown.
            training.SegmentRiders.Values
                .ForEach(r => r.HiddenInRiderListViews = !CanShowRouteSegmentRiders || r.SegmentId != firstSegmentId);

            training.SegmentRiders.Values.ForEach(r => r.TotalTime = training.TotalTime);
        }

        private bool IsSegmentReady(RouteSegment segment) => readySegmentsRiders.TryGetValue(segment.Id, out _);

        private bool ShouldSegmentSetReady(RouteSegment segment, double mainRiderDistance)
        {
            if (IsSegmentReady(segment))
                return false;

            // Example: start at 1000 and rider at 860 gives 140, which is within 150, so the
            // segment becomes ready.
            var distanceFromMainRider = segment.StartPointDistanceMeters - mainRiderDistance;
            return distanceFromMainRider <= SegmentReadySetDistance;
        }

        private void SetSegmentReady(RouteSegment segment)
        {
            nextSegmentIdSetAsReady = segment.Id;
            // Creates one rider per effort. With no efforts the list is empty, yet the segment
            // still counts as ready.
            var segmentRiders = segment.Efforts.Select(eff => SegmentRidersFactory.Create(eff, segment, training.MainRider, assetInstanceManager)).ToList();
            segmentRiders.ForEach(training.AddSegmentRider);
            readySegmentsRiders[segment.Id] = segmentRiders;
            if (Debug)
            {
                Log.Info("[RRS] Segment (ID: {SegmentId}) has been set as ready", segment.Id);
            }
        }

        private void UnsetSegmentReady(RouteSegment segment)
        {
            var segmentId = segment.Id;

            if (!readySegmentsRiders.ContainsKey(segmentId))
                return;

            TryTerminateRiders(segmentId);
            readySegmentsRiders.Remove(segmentId);
            if (Debug)
            {
                Log.Info("[RRS] Segment (ID: {SegmentId}) has been unset as ready, cause: rider's unexpected behaviour", segmentId);
            }
        }

        private void HandleSegmentReady(RouteSegment segment, IRouteRider realRider)
        {
            if (!readySegmentsRiders.TryGetValue(segment.Id, out var ridersMock))
                return;

            // Clamped at 0, so a rider at or past the start gives 0 and none of the approach
            // callbacks below fire.
            var distanceFromSegmentStartPoint = Math.Max(0d, segment.StartPointDistanceMeters - realRider.LapDistance);
            // The rider has fallen back beyond the ready range, for example by reversing, so the
            // segment and its riders are dropped.
            if (distanceFromSegmentStartPoint > SegmentReadySetDistance)
            {
                TryTerminateSegment(segment);
                return;
            }

            // Fires once per readying, because the pending id is cleared right after.
            if (CanShowRouteSegments && segment.Id == nextSegmentIdSetAsReady
                                     && distanceFromSegmentStartPoint < SegmentReadySetDistance
                                     && distanceFromSegmentStartPoint > 0)
            {
                OnApproachingSegment?.Invoke(segment);
                nextSegmentIdSetAsReady = null;
            }

            if (CanShowRouteSegments && distanceFromSegmentStartPoint < SegmentReadySetDistance && distanceFromSegmentStartPoint > 0)
            {
                var realRiderSpeed = realRider.Speed;

                // Example: 120 m at 8 m/s gives 15 s. Zero or negative speed reports
                // float.MaxValue.
                var timeToReachSegment = realRiderSpeed > 0
                    ? (float) (distanceFromSegmentStartPoint / realRiderSpeed)
                    : float.MaxValue;

                ApproachingSegmentApproxDuration?.Invoke(timeToReachSegment);
            }

            //HACK: Because stats screen is reused, sometimes it can try to handle this segment, even if he have not been set ready
            if (ridersMock.IsNullOrEmpty() && !segment.Efforts.IsNullOrEmpty())
            {
                SetSegmentReady(segment);
                OnApproachingSegment?.Invoke(segment);
                nextSegmentIdSetAsReady = null;
            }

            foreach (var rider in ridersMock)
            {
                if (rider is not { })
                    continue;
                // Goes from 1 at 150 m to 0 at the segment start.
                var approachingPercentage = distanceFromSegmentStartPoint / SegmentReadySetDistance;
                // Places the ghost at its initial gap times that fraction behind the main rider.
                // Example: gap 30 at 75 m out puts it 15 m behind. It only ever moves forward.
                var advancedDistance = realRider.RouteDistance - rider.RealRiderInitialGap * approachingPercentage;
                if (advancedDistance > rider.RouteDistance)
                {
                    rider.SetDistance(advancedDistance);
                }
            }
        }

        private void HandleSegmentStart(RouteSegment segment)
        {
            if (!CanShowRouteSegments)
            {
                TryTerminateSegment(segment);
                return;
            }

            var segmentId = segment.Id;
            if (activeSegments.ContainsKey(segmentId))
            {
                return;
            }
            // A segment can only start if it was set ready first.
            if (!readySegmentsRiders.TryGetValue(segmentId, out var riders))
            {
                return;
            }
            var activeSegment = new ActiveRouteSegment(segment, training);
            activeSegments[segmentId] = activeSegment;
            activeSegmentsOrder.Add(segmentId);
            nextSegmentIdSetAsReady = null;

            foreach (var rider in riders)
            {
                if (rider is not { } || rider.SegmentId != segmentId)
                    continue;

                rider.TotalTimeAtSegmentStart = training.TotalTime;
                rider.ControlledBySegment = true;
                rider.HiddenInRiderListViews = !CanShowRouteSegmentRiders;
            }
            OnSegmentStarted?.Invoke(activeSegment);
            // Once active, the segment leaves the ready map, but its riders stay in
            // training.SegmentRiders.
            readySegmentsRiders.Remove(segmentId);

            if (Debug)
            {
                Log.Info("[RRS] Segment (ID: {SegmentId}) has been started", segmentId);
            }
        }

        private void HandleSegmentFinish(RouteSegment segment)
        {
            if (activeSegments.Count == 0)
                return;

            var segmentId = segment.Id;
            if (!activeSegments.TryGetValue(segmentId, out var activeSegment))
                return;

            foreach (var segmentRider in training.SegmentRiders.Values)
            {
                if (segmentRider.SegmentId != segmentId)
                    continue;
                segmentRider.HiddenInRiderListViews = true;
            }

            // Completed first, so the training receives a list that already holds this result.
            var finishedSegment = CompleteSegment(segment, activeSegment, training.MainRider);
            if (Debug)
            {
                Log.Info("[RRS] Segment (ID: {SegmentId}) has been finished successfully", segmentId);
            }

            training.UpdateSegmentResult(completedSegments);
            OnSegmentFinished?.Invoke(segment, finishedSegment);
            // Removed only after OnSegmentFinished, so handlers still see the segment as active.
            activeSegments.Remove(segmentId);
            activeSegmentsOrder.Remove(segmentId);
        }

        private void HandleSegmentCanceled(RouteSegment segment)
        {
            if (activeSegments.Count == 0)
                return;

            var segmentId = segment.Id;
            if (!activeSegments.ContainsKey(segmentId))
                return;

            TryTerminateRiders(segmentId);

            activeSegments.Remove(segmentId);
            activeSegmentsOrder.Remove(segmentId);
            if (Debug)
            {
                Log.Info("[RRS] Segment (ID: {SegmentId}) has been canceled, cause: rider's unexpected behaviour", segmentId);
            }
        }

        /// <summary>
        /// Example: with the main rider at 2000, riders at 1985 or less are terminated.
        /// </summary>
        private void HandleSegmentTerminating(RouteSegment segment) =>
            TryTerminateRiders(segment.Id, rider => training.MainRider.LapDistance - TerminationDistanceBehindMainRider >= rider.LapDistance);

        /// <summary>
        /// If an earlier result for the segment compares below the new one, the earlier result
        /// stays in the list and the new one is only returned. Otherwise the new result replaces
        /// it.
        /// </summary>
        private RouteSegmentResult CompleteSegment(RouteSegment segment, ActiveRouteSegment activeSegment, IRouteRider routeRider)
        {
            var currentSegment = new RouteSegmentResult(segment, activeSegment, routeRider);
            var segmentAlreadyCompleted = completedSegments.FirstOrDefault(s => s.Segment.Id == segment.Id);

            if (segmentAlreadyCompleted != null)
            {
                // Check if current result is better than the previous saved one as we can't remove the existing because it was sent to score service before
                if (segmentAlreadyCompleted.CompareTo(currentSegment) < 0)
                {
                    return currentSegment;
                }

                completedSegments.Remove(segmentAlreadyCompleted);
            }
            completedSegments.Add(currentSegment);

            return currentSegment;
        }

        private void CheckSegmentsValidity()
        {
            CanShowRouteSegments = GetSegmentsAbilityToShow();
        }

        private void OnRealityLevelChange()
        {
            CheckSegmentsValidity();
        }

        private void OnRouteDistanceModified(RouteDistanceModifiedData data)
        {
            CheckSegmentsValidity();
        }

        // Abort every segment that it's near (with ready or active state)
        private void TerminateReadyOrActiveSegments()
        {
            // Each call cancels an active state and then unsets a ready state. Both do nothing for
            // segments in neither state.
            segments.ForEach(TryTerminateSegment);
            nextSegmentIdSetAsReady = null;
            OnSegmentAbort?.Invoke();
        }

        private void TryTerminateSegment(RouteSegment segment)
        {
            HandleSegmentCanceled(segment);
            UnsetSegmentReady(segment);
        }

        /// <param name="segmentId"> If not specified, applies to all riders.</param>
        /// <param name="removalCondition">
        /// If we need extra condition to allow removal (e.g. too far from main rider). 
        /// If not specified, all satisfy the condition.
        /// </param>
        private void TryTerminateRiders(string segmentId = null, Func<SegmentRider, bool> removalCondition = null)
        {
            foreach (var rider in training.SegmentRiders.Values)
            {
                if (segmentId != null && rider.SegmentId != segmentId)
                {
                    continue;
                }

                if (removalCondition == null)
                {
                    rider.Terminate();
                }
                else if (removalCondition(rider))
                {
                    rider.Terminate();
                }
            }
        }
        private void RemoveTerminatedSegmentRiders()
        {
            var segmentRidersDictionary = training.SegmentRiders;
            if (segmentRidersDictionary.Count == 0)
            {
                return;
            }

            // The ids are collected first so the dictionary is not modified while it is being
            // enumerated.
            var shouldTerminateIdList = segmentRidersDictionary.Values
                .Where(r => r.ShouldBeTerminated)
                .Select(r => r.Id)
                .ToList();

            foreach (var id in shouldTerminateIdList)
            {
                training.RemoveSegmentRider(id);
            }
        }
        void IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage message)
        {
            if (message?.Data == null) return;
            // If showing turns off, the next Update tears down ready and active segments.
            areRouteSegmentsEnabled = message.Data.RouteSegmentsEnabled;
            CanShowRouteSegments = GetSegmentsAbilityToShow();
        }

        void IHandle<UserBannedMessage>.Handle(UserBannedMessage message)
        {
            // Only a ban of the main rider, carrying a non-empty id, turns segments off.
            if (message == null || string.IsNullOrEmpty(message.FirebaseUid) || !message.IsMainRider)
            {
                return;
            }
            // When this feature flag is set, bans leave segments untouched.
            if (featureFlagManager.GetBool(FeatureFlag.DisableAnticheatSupport,false))
                return;

            // Stays off until a later remote settings message sets the flag again.
            areRouteSegmentsEnabled = false;
            CanShowRouteSegments = GetSegmentsAbilityToShow();
        }
    }
}
