/*
 * Runs live segment racing along a route training: segment geometry is mapped onto route
 * distances, then each frame Update compares the main rider's lap distance with the previous one
 * and moves every segment through ready, started, finished and terminating states. Within 150 m of
 * a segment start, Strava riders built from the segment's PR and KOM or QOM efforts are spawned
 * and pulled toward the main rider, then put under segment control at the start line. Ready riders
 * are kept in readySegmentsRiders and running segments in activeSegments, with activeSegmentsOrder
 * holding their start order; each start and finish is recorded as a pass in a list handed to the
 * training. A forward teleport, a reality level below 1 or moving back out of a segment terminates
 * it, and a remote settings message decides whether segments are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Training.LiveSegment.Messages;
using PeldaRia.GeoMaths;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Training.LiveSegment
{
    // ReSharper disable once InconsistentNaming
    public class LiveSegmentsController : EventAggregatorSubscriber,
        IHandle<UserSettingsRemoteChangedMessage>
    {
        /// <summary>
        /// Lead distance in metres before a segment start at which its riders are created;
        /// HandleSegmentReady also divides by it to shrink the riders' gap to the main rider.
        /// </summary>
        private const int SegmentReadySetDistance = 150;
        /// <summary>
        /// Spawn offsets passed to the factory, the first for the PR rider and the second for the
        /// KOM or QOM rider.
        /// </summary>
        private const int SpawnDistanceBehindRiderPr = 15;
        private const int SpawnDistanceBehindRiderKom = 30;

        /// <summary>
        /// A rider still marked as at its segment finish is removed once it is this far ahead of
        /// the main rider, see UpdateExistingStravaRiders.
        /// </summary>
        private const int TerminationDistanceBeforeMainRider = 100;
        /// <summary>
        /// After a finish, that segment's riders are removed once they fall this far behind the
        /// main rider, see HandleSegmentTerminating.
        /// </summary>
        private const int TerminationDistanceBehindMainRider = 15;

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly IUserSettingsManager userSettingsManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly RouteTraining training;
        private readonly List<TrainingLiveSegment> segments;
        /// <summary>
        /// Segments whose start the main rider has crossed and that are not yet finished or
        /// canceled, keyed by segment ID.
        /// </summary>
        private readonly Dictionary<long, ActiveLiveSegment> activeSegments;
        /// <summary>
        /// Start order of the active segment IDs; FirstActiveSegment and the rider list filtering
        /// read the first entry here rather than relying on dictionary order.
        /// </summary>
        private readonly List<long> activeSegmentsOrder;
        /// <summary>
        /// Results kept by AddCompletedSegment, including canceled segments whose Time is NaN.
        /// </summary>
        private readonly List<LiveSegmentResult> completedSegments;
        /// <summary>
        /// Riders spawned for a segment that is approaching but not yet started; the presence of a
        /// key is what marks a segment as ready. A list may hold null entries when the factory
        /// returns no rider.
        /// </summary>
        private readonly Dictionary<long, List<StravaRider>> readySegmentsRiders;

        /// <summary>
        /// Start and finish records of segment passes; the list is given to the training in the
        /// constructor.
        /// </summary>
        private readonly List<LiveSegmentPass> passedSegments;

        /// <summary>
        /// When set, segment effort times are rescaled from the main rider's power before the
        /// riders are created.
        /// </summary>
        private readonly bool scalableSegments;
        /// <summary>
        /// Main rider lap distance from the previous Update, starting at zero; Update compares it
        /// with the current distance to detect transitions.
        /// </summary>
        private double lastDistance;
        /// <summary>
        /// ID of the segment whose approach notification is still pending, with 0 meaning none. It
        /// is cleared when the notification is sent, when a segment starts and when segments are
        /// terminated.
        /// </summary>
        private long introductionNotificiationSegment;

        public System.Action<TrainingLiveSegment> SegmentStarted { get; set; }
        public System.Action<TrainingLiveSegment, LiveSegmentResult> SegmentFinished { get; set; }
        public event System.Action<TrainingLiveSegment> OnApproachingSegment;
        public event System.Action<ActiveLiveSegment> OnSegmentStarted;

        public LiveSegmentConnectionType ConnectionType { get; private set; }

        // != null only if list.Count > 0
        public IReadOnlyList<TrainingLiveSegment> Segments => segments.Count > 0 ? segments : null;

        public IReadOnlyList<LiveSegmentResult> CompletedSegments => completedSegments;

        /// <summary>
        /// Returns the earliest started segment that is still active, or null when none is active.
        /// </summary>
        public ActiveLiveSegment FirstActiveSegment
        {
            get
            {
                if (activeSegmentsOrder.Count == 0)
                {
                    return null;
                }

                long firstSegmentId = activeSegmentsOrder.First();
                return activeSegments[firstSegmentId];
            }
        }

        /// <summary>
        /// Re-evaluated on every remote settings message, so it can change in the middle of a ride.
        /// </summary>
        public bool LiveSegmentsEnabled { get; private set; }

        // ReSharper disable once InconsistentNaming
        private static bool Debug => AppConfig.DebugLog.DebugLiveSegments && Log.IsDebugEnabled;

        /// <summary>
        /// Builds the route-mapped segments and subscribes to the main rider's distance and reality
        /// level events, which OnDestroy removes again. A missing settings manager or event
        /// aggregator is resolved from IoC.
        /// </summary>
        public LiveSegmentsController(RouteTraining training, RouteLiveSegments liveSegments,
            IUserSettingsManager userSettingsManager = null, IEventAggregator eventAggregator = null) : base(
            eventAggregator, true)
        {
            this.training = training;
            segments = new List<TrainingLiveSegment>();
            activeSegments = new Dictionary<long, ActiveLiveSegment>();
            activeSegmentsOrder = new List<long>();
            completedSegments = new List<LiveSegmentResult>();
            passedSegments = new List<LiveSegmentPass>();
            ConnectionType = liveSegments.ConnectionType;

            readySegmentsRiders = new Dictionary<long, List<StravaRider>>();

            scalableSegments = liveSegments.ScalableSegments;

            messenger = eventAggregator != null ? eventAggregator : IoC.Get<IEventAggregator>();
            this.userSettingsManager = userSettingsManager != null
                ? userSettingsManager
                : IoC.Get<IUserSettingsManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();

            // A null segment list leaves segments empty, so Segments returns null.
            InitLiveSegments(liveSegments?.Segments);

            training.MainRider.RouteDistanceModifiedAction += OnPinTeleport;
            training.MainRider.RealityLevelModifiedAction += OnRealityLevelChange;

            training.LiveSegmentPasses = passedSegments;

            LiveSegmentsEnabled = IsLiveSegmentsEnabled(this.userSettingsManager.GetRemoteSettings());
        }

        /// <summary>
        /// A reality level of 1.0 or more is valid; anything lower marks a new pass invalid and
        /// terminates ready or running segments.
        /// </summary>
        public static bool IsRealityLevelValid(double value) => value >= 1.0;

        /// <summary>
        /// Checks if live segments can be enabled based on the current user settings.
        /// Please note that this result can in fact change even during one pass session !!!
        /// </summary>
        /// <param name="settings">user settings</param>
        /// <returns>true if live segments can be enabled</returns>
        public static bool IsLiveSegmentsEnabled(UserSettingsDataRemote settings) =>
            settings.LiveSegmentsEnabled && IsRealityLevelValid(settings.RealityLevel);

        /// <summary>
        /// Per-frame step: GetPosition is evaluated for the previous and the current lap distance,
        /// a negative value being handled as before the segment, 0 as inside and 1 as after, and
        /// each transition triggers one handler. Several handlers may run for one segment in a
        /// single call, in the order shown.
        /// </summary>
        public void Update()
        {
            double mainRiderDistance = training.MainRider.LapDistance;
            // Absolute value, so a backward move also counts as movement.
            double lapDistanceDelta = Math.Abs(mainRiderDistance - lastDistance);
            foreach (TrainingLiveSegment segment in segments)
            {
                int currentPosition = segment.GetPosition(mainRiderDistance);
                int oldPosition = segment.GetPosition(lastDistance);

                // IMPORTANT: On first two frames lapDistanceDelta may be zero!
                if (lapDistanceDelta > 0.0 &&
                    oldPosition < 0 && currentPosition < 0 && ShouldSegmentSetReady(segment, mainRiderDistance))
                {
                    // Both positions are before the segment and the start is at most 150 m ahead,
                    // e.g. start 1000 and rider at 860 gives 140, so riders are spawned;
                    // ShouldSegmentSetReady refuses a segment that is already ready.
                    SetSegmentReady(segment, training.MainRider);
                }

                if (IsSegmentReady(segment))
                {
                    // Runs on every call while the segment is ready, including the call that set
                    // it ready, to place riders, send the approach notification or terminate the
                    // segment.
                    HandleSegmentReady(segment, training.MainRider);
                }

                if (oldPosition < 0 && currentPosition == 0)
                {
                    // Entering the segment from before it starts the segment, but it only becomes
                    // active if it was set ready beforehand.
                    HandleSegmentStart(segment, training.MainRider);
                }

                if (oldPosition == 0 && currentPosition == 1)
                {
                    // Leaving the segment forward finishes it.
                    HandleSegmentFinish(segment);
                }

                if (oldPosition == 1 && currentPosition == 1)
                {
                    // Already past the end, so this segment's riders keep being removed as they
                    // drop behind.
                    HandleSegmentTerminating(segment);
                }

                if (oldPosition >= 0 && currentPosition < 0)
                {
                    // Moving from inside or after the segment back to before it cancels the
                    // segment and removes its ready riders.
                    TryTerminateSegment(segment);
                }
            }

            // Stored only after all segments are checked, so every segment compares against the
            // same previous distance.
            lastDistance = mainRiderDistance;

            // Terminate flags are set first and the flagged riders are removed afterwards in the
            // same call.
            UpdateExistingStravaRiders();
            RemoveTerminatedStravaRiders();
        }

        /// <summary>
        /// Detaches the handlers added in the constructor; without it the main rider keeps calling
        /// into this controller.
        /// </summary>
        public void OnDestroy()
        {
            training.MainRider.RouteDistanceModifiedAction -= OnPinTeleport;
            training.MainRider.RealityLevelModifiedAction -= OnRealityLevelChange;
        }

        /// <summary>
        /// Maps each item to start and end route distances, skipping items that cannot be placed,
        /// then keeps only non-overlapping ones. A null list leaves the current segments untouched.
        /// </summary>
        private void InitLiveSegments(List<LiveSegmentItem> liveSegments)
        {
            if (liveSegments == null)
            {
                return;
            }

            segments.Clear();
            var uncheckedSegments = new List<TrainingLiveSegment>();
            foreach (LiveSegmentItem item in liveSegments)
            {
                if (!TryGetLiveSegmentEndPoints(item, training.Route, out double startDistance, out double endDistance))
                {
                    continue;
                }

                var segment = new TrainingLiveSegment()
                {
                    Data = item,
                    StartDistance = startDistance,
                    EndDistance = endDistance,
                };

                uncheckedSegments.Add(segment);
            }

            SetNonOverlappingSegments(uncheckedSegments);
        }

        /// <summary>
        /// Sorts by start and keeps a segment only if it starts after the last kept end; for
        /// [0,500], [400,900] and [600,1000] the second is dropped and the third kept, because it
        /// is compared with 500, not 900. A segment starting exactly at the previous end is dropped
        /// too.
        /// </summary>
        private void SetNonOverlappingSegments(List<TrainingLiveSegment> uncheckedSegments)
        {
            uncheckedSegments.Sort((x, y) => x.StartDistance.CompareTo(y.StartDistance));
            double prevEndDistance = double.MinValue;
            foreach (TrainingLiveSegment segment in uncheckedSegments)
            {
                if (segment.StartDistance <= prevEndDistance)
                {
                    continue;
                }

                segments.Add(segment);
                prevEndDistance = segment.EndDistance;
            }
        }

        /// <summary>
        /// The -1 makes riders of all segments eligible: a rider flagged at its segment finish is
        /// terminated once it is 100 m ahead, e.g. a rider at 1250 with the main rider at 1100
        /// gives 1150 &gt;= 1100.
        /// </summary>
        private void UpdateExistingStravaRiders()
        {
            // This will force to remove all leftover riders
            TryTerminateRiders(-1,
                (rider) => rider.IsAtSegmentFinish &&
                           (rider.LapDistance - TerminationDistanceBeforeMainRider) >=
                           training.MainRider.LapDistance);

            if (activeSegments.Count == 0)
            {
                return;
            }

            // Only riders of the earliest active segment appear in rider lists, and none appear
            // while live segments are disabled.
            long firstSegmentId = activeSegmentsOrder[0];
            training.StravaRiders.Values.ForEach(r => r.HiddenInRiderListViews =
                !LiveSegmentsEnabled || r.SegmentId != firstSegmentId);

            // Every Strava rider, not only those of the first active segment, gets the training's
            // total time.
            training.StravaRiders.Values.ForEach(r => r.TotalTime = training.TotalTime);
        }

        /// <summary>
        /// Ready means riders were created and the segment has not yet started or been unset.
        /// </summary>
        private bool IsSegmentReady(TrainingLiveSegment segment)
        {
            return readySegmentsRiders.TryGetValue(segment.Data.SegmentId,
                out List<StravaRider> _);
        }

        private bool ShouldSegmentSetReady(TrainingLiveSegment segment, double mainRiderDistance)
        {
            if (IsSegmentReady(segment))
            {
                return false;
            }

            // Positive while the start is ahead; a rider already past the start also gives a value
            // under 150, which is why Update only calls this while both positions are before the
            // segment.
            return (segment.StartDistance - mainRiderDistance) <= SegmentReadySetDistance;
        }

        /// <summary>
        /// Marks the segment for the approach notification, optionally rescales its effort times
        /// and then creates the riders, so scaling happens before CreateRiders reads the segment.
        /// Dictionary.Add would throw for an ID already present, which ShouldSegmentSetReady
        /// prevents.
        /// </summary>
        private void SetSegmentReady(TrainingLiveSegment segment, IRouteRider realRider)
        {
            long segmentId = segment.Data.SegmentId;
            introductionNotificiationSegment = segmentId;

            if (scalableSegments)
            {
                ScaleCustomSegments(segment, realRider.Gender);
            }

            List<StravaRider> riders = CreateRiders(segment);
            readySegmentsRiders.Add(segmentId, riders);
            Log.Info("[SLS] Segment (ID: {SegmentId}) has been set as ready", segmentId);
        }

        /// <summary>
        /// Terminates the segment's riders and drops its ready entry; does nothing if the segment
        /// is not ready.
        /// </summary>
        private void UnsetSegmentReady(TrainingLiveSegment segment)
        {
            long segmentId = segment.Data.SegmentId;
            if (!readySegmentsRiders.ContainsKey(segmentId))
            {
                return;
            }

            TryTerminateRiders(segmentId);
            readySegmentsRiders.Remove(segmentId);
            Log.Info("[SLS] Segment (ID: {SegmentId}) has been unset as ready, cause: rider's unexpected behaviour",
                segmentId);
        }

        private void HandleSegmentReady(TrainingLiveSegment segment, IRouteRider realRider)
        {
            if (!readySegmentsRiders.TryGetValue(segment.Data.SegmentId,
                out List<StravaRider> riders))
            {
                return;
            }

            // Clamped at 0, so a rider at or past the start gives 0 rather than a negative gap.
            double distanceDelta = Math.Max(0.0, segment.StartDistance - realRider.LapDistance);
            if (distanceDelta > SegmentReadySetDistance)
            {
                // More than 150 m before the start means the rider went back after the segment
                // became ready, so the segment is torn down.
                TryTerminateSegment(segment);
                return;
            }

            if (LiveSegmentsEnabled && introductionNotificiationSegment != 0 &&
                segment.Data.SegmentId == introductionNotificiationSegment &&
                distanceDelta < SegmentReadySetDistance && distanceDelta > 0.0)
            {
                // Sent once per ready segment, only while strictly between 150 m before the start
                // and the start itself and only when live segments are enabled; clearing the ID
                // below prevents repeats.
                messenger.PublishOnUIThread(new LiveSegmentReadyMessage(segment.Data));
                OnApproachingSegment?.Invoke(segment);
                introductionNotificiationSegment = 0;
            }

            foreach (StravaRider rider in riders)
            {
                // CreateRiders may store null entries.
                if (rider == null)
                {
                    continue;
                }

                // The gap shrinks in proportion to the remaining distance: with 75 m to go the
                // scale is 0.5, so a rider with an initial gap of 30 is placed 15 m behind, and at
                // the start line it reaches the main rider's distance.
                double deltaScale = distanceDelta / SegmentReadySetDistance;
                rider.SetDistance(realRider.LapDistance - rider.RealRiderInitialGap * deltaScale);
            }
        }

        /// <summary>
        /// A pass is recorded first, even for a segment that was never set ready; an invalid
        /// reality level aborts by terminating the segment.
        /// </summary>
        private void HandleSegmentStart(TrainingLiveSegment segment, IRouteRider realRider)
        {
            if (!HandleSegmentPassOnSegmentStart(segment))
            {
                TryTerminateSegment(segment);
                return;
            }

            long segmentId = segment.Data.SegmentId;
            if (activeSegments.ContainsKey(segmentId))
            {
                return;
            }

            // Without ready riders, e.g. after arriving by a teleport, the segment does not become
            // active.
            if (!readySegmentsRiders.TryGetValue(segmentId, out List<StravaRider> riders))
            {
                return;
            }

            // Created with the real rider at the start; the segment time used on finish is read
            // from this object.
            activeSegments[segmentId] = new ActiveLiveSegment(segment, realRider);
            activeSegmentsOrder.Add(segmentId);
            introductionNotificiationSegment = 0;

            foreach (StravaRider rider in riders)
            {
                if (rider == null || rider.SegmentId != segmentId)
                {
                    continue;
                }

                // Riders record the training time at the start and switch to segment control;
                // ready-phase placement stops because the ready entry is removed below.
                rider.TotalTimeAtSegmentStart = training.TotalTime;
                rider.ControlledBySegment = true;
                rider.HiddenInRiderListViews = false;
            }

            SegmentStarted?.Invoke(segment);
            OnSegmentStarted?.Invoke(activeSegments[segmentId]);
            // Removed last; the riders stay in the training and are terminated later by finish or
            // cancel handling.
            readySegmentsRiders.Remove(segmentId);
            Log.Info("[SLS] Segment (ID: {SegmentId}) has been started", segmentId);
        }

        private void HandleSegmentFinish(TrainingLiveSegment segment)
        {
            // The pass is closed even when the segment is not active, e.g. when it started with an
            // invalid reality level.
            HandleSegmentPassOnSegmentFinish(segment);

            if (activeSegments.Count == 0)
            {
                return;
            }

            long segmentId = segment.Data.SegmentId;
            if (!activeSegments.TryGetValue(segmentId,
                out ActiveLiveSegment activeSegment))
            {
                return;
            }

            // Riders of the finished segment leave the rider lists but keep riding until
            // HandleSegmentTerminating or UpdateExistingStravaRiders removes them.
            foreach (StravaRider rider in training.StravaRiders.Values)
            {
                if (rider.SegmentId == segmentId)
                {
                    rider.HiddenInRiderListViews = true;
                }
            }

            // The time comes from the active segment; the result is stored, reported to
            // subscribers and published to the UI before the active entry is dropped.
            LiveSegmentResult result = CompleteSegment(segment, activeSegment.SegmentTime, training.MainRider.Gender);
            Log.Info("[SLS] Segment (ID: {SegmentId}) has been finished successfully", segmentId);
            SegmentFinished?.Invoke(segment, result);

            messenger.PublishOnUIThread(new LiveSegmentFinishedMessage(result));

            activeSegments.Remove(segmentId);
            activeSegmentsOrder.Remove(segmentId);
        }

        /// <summary>
        /// Records a result with NaN time, terminates the riders at once and drops the active
        /// entry; does nothing for a segment that is not active.
        /// </summary>
        private void HandleSegmentCanceled(TrainingLiveSegment segment)
        {
            if (activeSegments.Count == 0)
            {
                return;
            }

            long segmentId = segment.Data.SegmentId;
            if (!activeSegments.ContainsKey(segmentId))
            {
                return;
            }

            CompleteSegment(segment, Double.NaN, training.MainRider.Gender);
            TryTerminateRiders(segmentId);
            activeSegments.Remove(segmentId);
            activeSegmentsOrder.Remove(segmentId);
            Log.Info("[SLS] Segment (ID: {SegmentId}) has been canceled, cause: rider's unexpected behaviour",
                segmentId);
        }

        /// <summary>
        /// Called on every update while the rider is past the end: riders of this segment at least
        /// 15 m behind are terminated, e.g. a main rider at 2000 removes riders at 1985 or less.
        /// </summary>
        private void HandleSegmentTerminating(TrainingLiveSegment segment)
        {
            TryTerminateRiders(segment.Data.SegmentId,
                (rider) => (training.MainRider.LapDistance - TerminationDistanceBehindMainRider) >=
                           rider.LapDistance);
        }

        /// <summary>
        /// Best and PR times stay NaN unless an effort of the matching type exists with a non-zero
        /// time; the best effort is KOM for a male rider and QOM for any other gender.
        /// </summary>
        private LiveSegmentResult CompleteSegment(TrainingLiveSegment segment, double time, UserGender gender)
        {
            var result = new LiveSegmentResult()
            {
                SegmentId = segment.Data.SegmentId,
                Name = segment.Data.Name,
                LengthMeters = segment.Length,
                AscentMeters = segment.Data.Ascent,
                AverageGrade = segment.Data.AverageGrade,
                Time = time,
                TimeBest = Double.NaN,
                TimePr = Double.NaN,
                RiderGender = gender
            };

            EffortType segmentEffort = gender == UserGender.Male ? EffortType.Kom : EffortType.Qom;
            LiveSegmentEffort komQom = segment.Data.Efforts.Find(e => e.Type == segmentEffort);
            if (komQom != null && komQom.Time != TimeSpan.Zero)
            {
                result.TimeBest = komQom.Time.TotalSeconds;
            }

            LiveSegmentEffort pr = segment.Data.Efforts.Find(e => e.Type == EffortType.Pr);
            if (pr != null && pr.Time != TimeSpan.Zero)
            {
                result.TimePr = pr.Time.TotalSeconds;
            }

            AddCompletedSegment(result);
            return result;
        }

        /// <summary>
        /// Contains uses the result type's own equality. When it matches, the stored entry with the
        /// same segment ID is kept if it compares lower than the new result; otherwise it is
        /// replaced.
        /// </summary>
        private void AddCompletedSegment(LiveSegmentResult result)
        {
            if (completedSegments.Contains(result))
            {
                var sameResult = completedSegments.Single(r => r.SegmentId == result.SegmentId);
                if (sameResult.CompareTo(result) < 0)
                {
                    return;
                }

                completedSegments.Remove(result);
            }

            completedSegments.Add(result);
        }

        /// <summary>
        /// Every start creates a new pass with the current training time; the return value tells
        /// HandleSegmentStart whether the segment may run.
        /// </summary>
        private bool HandleSegmentPassOnSegmentStart(TrainingLiveSegment segment)
        {
            var pass = new LiveSegmentPass()
            {
                SegmentId = segment.Data.SegmentId,
                StartTrainingTime = training.MainRider.TrainingTime,
                IsInvalid = !IsRealityLevelValid(training.MainRider.RealityLevel)
            };

            passedSegments.Add(pass);
            Log.Info("[SLS] Pass started - segment ID: {SegmentId}, valid: {IsValid}", pass.SegmentId, !pass.IsInvalid);

            if (Debug)
            {
                Log.Debug(
                    "[SLS] Pass started - segment ID: {SegmentId}, pass index: {PassedSegmentsCount}, start time: {StartTrainingTime}, valid: {IsValid}",
                    pass.SegmentId, passedSegments.Count - 1, pass.StartTrainingTime, !pass.IsInvalid);
            }

            return !pass.IsInvalid;
        }

        private void HandleSegmentPassOnSegmentFinish(TrainingLiveSegment segment)
        {
            // Takes the newest uncompleted pass for this segment, so an earlier pass of the same
            // segment is not overwritten; if none is found nothing is recorded.
            LiveSegmentPass pass =
                passedSegments.FindLast(s => s.SegmentId == segment.Data.SegmentId && !s.IsCompleted);
            if (pass == null)
            {
                return;
            }

            pass.FinishTrainingTime = training.MainRider.TrainingTime;
            Log.Info("[SLS] Pass finished - segment ID: {SegmentId} - valid: {IsValid}", pass.SegmentId,
                !pass.IsInvalid);

            if (Debug)
            {
                Log.Debug(
                    "[SLS] Pass finished - segment ID: {SegmentId}, pass index: {PassedSegmentsIndex}, finish time: {FinishTrainingTime}, valid: {IsValid}",
                    pass.SegmentId, passedSegments.IndexOf(pass), pass.FinishTrainingTime, !pass.IsInvalid);
            }
        }

        /// <summary>
        /// Passes offset 15 for the PR rider and 30 for the KOM or QOM rider to the factory. Only
        /// non-null riders are added to the training, but the returned list keeps nulls in place,
        /// which is why callers skip null entries.
        /// </summary>
        private List<StravaRider> CreateRiders(TrainingLiveSegment segment)
        {
            StravaRider pr = StravaRidersFactory.CreatePr(training.MainRider, segment,
                SpawnDistanceBehindRiderPr, assetInstanceManager);

            StravaRider qom;
            if (training.MainRider.Gender == UserGender.Male)
            {
                qom = StravaRidersFactory.CreateKom(training.MainRider, segment,
                    SpawnDistanceBehindRiderKom, assetInstanceManager);
            }
            else
            {
                qom = StravaRidersFactory.CreateQom(training.MainRider, segment,
                    SpawnDistanceBehindRiderKom, assetInstanceManager);
            }

            if (pr != null)
            {
                training.AddStravaRider(pr);
            }

            if (qom != null)
            {
                training.AddStravaRider(qom);
            }

            return new List<StravaRider>() { qom, pr };
        }

        private void OnRealityLevelChange()
        {
            // Only a drop below the valid level terminates segments; raising the level does
            // nothing here.
            if (!IsRealityLevelValid(training.MainRider.RealityLevel))
            {
                TerminateReadyOrActiveSegments();
            }
        }

        private void OnPinTeleport(RouteDistanceModifiedData data)
        {
            // Only forward jumps terminate segments; a jump back or to the same distance is left
            // to Update's transition checks.
            if (data.NewDistance <= data.OldDistance)
            {
                return;
            }

            TerminateReadyOrActiveSegments();
        }

        /// <summary>
        /// Calls TryTerminateSegment for every segment; it has no effect on segments that are
        /// neither ready, active nor holding an open pass.
        /// </summary>
        private void TerminateReadyOrActiveSegments()
        {
            segments.ForEach(s => TryTerminateSegment(s));
            introductionNotificiationSegment = 0;
        }

        /// <summary>
        /// Rewrites the segment data in place from the PR times. Each point's PR time is multiplied
        /// by a power-based scale, and its KOM and QOM times become the original PR time times 0.7
        /// for a male rider or 0.8 otherwise. The efforts are then rebuilt to one PR effort with
        /// the largest scaled point time and one best effort with the largest KOM time. Without a
        /// PR effort nothing changes.
        /// </summary>
        private void ScaleCustomSegments(TrainingLiveSegment trainingSegment, UserGender gender)
        {
            LiveSegmentItem segment = trainingSegment.Data;
            var prEffort = segment.Efforts.FirstOrDefault(e => e.Type == EffortType.Pr);
            if (prEffort == null)
            {
                Log.Error("The PR effort of segment {SegmentId} is missing! " +
                          "The segment scaling is not possible", segment.SegmentId);

                return;
            }

            double komQomScale = gender == UserGender.Male ? 0.7 : 0.8;
            double prScale = 1.0;
            // With no power buffer or a NaN average the PR scale stays 1.0, so only the KOM and
            // QOM times change.
            double userPower = training.MainRider.PowerBuffer?.Average ?? double.NaN;
            if (!double.IsNaN(userPower))
            {
                prScale = GetCustomSegmentsScale(userPower / training.MainRider.Weight);
            }

            foreach (LiveSegmentPoint point in segment.Points)
            {
                double originalPrTimeSec = point.PrTime.TotalSeconds;

                point.PrTime = TimeSpan.FromSeconds(originalPrTimeSec * prScale);

                // Example: an original PR time of 100 s at a point gives 70 s KOM and QOM times
                // for a male rider, while the PR time becomes 100 s times prScale.
                TimeSpan komQomTime = TimeSpan.FromSeconds(originalPrTimeSec * komQomScale);
                point.KomTime = komQomTime;
                point.QomTime = komQomTime;
            }

            segment.Efforts.RemoveAll(e => e.Type != EffortType.Pr);
            prEffort.Time = segment.Points.Max(p => p.PrTime);
            segment.Efforts.Add(new LiveSegmentEffort()
            {
                Name = "Best",
                Date = DateTimeUtils.Now,
                Type = gender == UserGender.Male ? EffortType.Kom : EffortType.Qom,
                Time = segment.Points.Max(p => p.KomTime)
            });
        }

        /// <summary>
        /// Maps watts per kilogram to a PR time factor in two pieces split at 2.7 W/kg; both
        /// branches pass the pair 2.7 and 0.9, so the pieces join at that threshold.
        /// </summary>
        private static double GetCustomSegmentsScale(double userWKg)
        {
            const double minWattsPerKg = 2.7;
            const double maxWattsPerKg = 5.5;

            return userWKg < minWattsPerKg
                ? VTMath.Lerp(0.5, 1.75, minWattsPerKg, 0.9, userWKg)
                : VTMath.Lerp(minWattsPerKg, 0.9, maxWattsPerKg, 0.6, userWKg);
        }

        /// <summary>
        /// Cancels the segment if active, removes it from ready and invalidates its open passes;
        /// each step has no effect when it does not apply, so this can be called for any segment.
        /// </summary>
        private void TryTerminateSegment(TrainingLiveSegment segment)
        {
            HandleSegmentCanceled(segment);
            UnsetSegmentReady(segment);

            passedSegments.Where(p => p.SegmentId == segment.Data.SegmentId).ForEach(p => TryInvalidateSegmentPass(p));
        }

        private void TryInvalidateSegmentPass(LiveSegmentPass pass)
        {
            // Completed or already invalid passes keep their state.
            if (pass.IsCompleted || pass.IsInvalid)
            {
                return;
            }

            pass.IsInvalid = true;
            if (Debug)
            {
                Log.Debug(
                    "[SLS] Segment pass (ID: {SegmentId}, index: {PassedSegmentsIndex}) has been invalidated, cause: rider's unexpected behaviour",
                    pass.SegmentId, passedSegments.IndexOf(pass));
            }
        }

        /// <summary>
        /// A segment ID of -1 selects riders of every segment; a null condition terminates each
        /// selected rider.
        /// </summary>
        private void TryTerminateRiders(long segmentId = -1,
            Func<StravaRider, bool> removalCondition = null)
        {
            foreach (StravaRider rider in training.StravaRiders.Values)
            {
                if (segmentId != -1 && rider.SegmentId != segmentId)
                {
                    continue;
                }

                if (removalCondition == null)
                {
                    rider.Terminate();
                }
                else
                {
                    if (removalCondition(rider))
                    {
                        rider.Terminate();
                    }
                }
            }
        }

        private void RemoveTerminatedStravaRiders()
        {
            IReadOnlyDictionary<int, StravaRider> stravaRiders = training.StravaRiders;
            if (stravaRiders.Count == 0)
            {
                return;
            }

            // IDs are collected first so the rider collection is not changed while it is being
            // enumerated.
            List<int> idsToRemove = stravaRiders.Values
                .Where(r => r.ShouldBeTerminated)
                .Select((r) => r.Id).ToList();

            foreach (int riderId in idsToRemove)
            {
                training.RemoveStravaRider(riderId);
            }
        }

        /// <summary>
        /// Places a geographic segment on the route: both end points are projected, the projection
        /// whose counterpart fits better is kept, the other end is set exactly one segment length
        /// away, and the pair is shifted to fit between 0 and the route length. Returns false when
        /// the segment is longer than the route or a projection fails.
        /// </summary>
        private bool TryGetLiveSegmentEndPoints(LiveSegmentItem liveSegment, Trajectory trajectory, out
            double startDistance,
            out double endDistance)
        {
            startDistance = Double.NaN;
            endDistance = Double.NaN;

            double routeLength = trajectory.Length;
            double targetLength = liveSegment.Length;

            // That finding's associated segments are too long compared with the route
            if (targetLength > routeLength)
            {
                Log.Warn("Live segment {SegmentId} is longer than route {RouteId}", liveSegment.SegmentId,
                    training.RouteId);
                return false;
            }

            // Find closest points in route to live segment's SP and FP and get distance between them
            double d1 = trajectory.FindClosestPoint(liveSegment.Start.Latitude, liveSegment.Start.Longitude,
                out double e1);
            double d2 = trajectory.FindClosestPoint(liveSegment.End.Latitude, liveSegment.End.Longitude, out double e2);

            // A NaN route distance from FindClosestPoint means that end could not be placed; the
            // error values e1 and e2 are only logged.
            if (double.IsNaN(d1) || double.IsNaN(d2))
            {
                Log.Warn("Unable to transform end points of live segment {SegmentId} into the route {RouteId} space",
                    liveSegment.SegmentId,
                    training.RouteId);
                return false;
            }

            if (Debug)
            {
                Log.Debug("Live segment {SegmentId} with length: {TargetLength} after transform:",
                    liveSegment.SegmentId, targetLength);
                Log.Debug("length: {Delta}, d1: {D1}, d2: {D2}, e1: {Error1}, e2: {Error2}", d2 - d1, d1, d2, e1, e2);
            }

            // Cut the segment distant endpoint to a limit of target length
            GeoPoint geoPointClosestStart = trajectory.GetPoint(d2 - targetLength);
            // Candidate start derived from the projected end, and candidate end derived from the
            // projected start.
            GeoPoint geoPointClosestEnd = trajectory.GetPoint(d1 + targetLength);

            double distanceFromStart =
                GetGeoPointsNearestDistance(liveSegment.Start.Latitude, liveSegment.Start.Longitude,
                    geoPointClosestStart.lat, geoPointClosestStart.lon);

            double distanceFromEnd =
                GetGeoPointsNearestDistance(liveSegment.End.Latitude, liveSegment.End.Longitude,
                    geoPointClosestEnd.lat, geoPointClosestEnd.lon);

            // If the start candidate lies farther from the real start than the end candidate from
            // the real end, the projected start is kept and the end moved; otherwise the projected
            // end is kept. Either way d2 - d1 equals the segment length.
            if (distanceFromStart > distanceFromEnd)
            {
                d2 = d1 + targetLength;
            }
            else
            {
                d1 = d2 - targetLength;
            }

            // whether the start distance is within the route or start with zero distance place
            if (d1 < 0)
            {
                // Shifted to begin at the route start, e.g. a d1 of -50 with length 800 becomes 0
                // to 800.
                d1 = 0;
                d2 = targetLength;
                if (d2 > routeLength)
                {
                    Log.Warn("Live segment {SegmentId} is longer than route {RouteId} after length correction",
                        liveSegment.SegmentId, training.RouteId);
                    return false;
                }
            }

            if (d2 > routeLength)
            {
                // Shifted back to end at the route end, e.g. route 5000, length 800 and d2 of 5300
                // give 4200 to 5000.
                d1 = routeLength - targetLength;
                d2 = routeLength;
                if (d1 < 0)
                {
                    Log.Warn("Live segment {SegmentId} is longer than route {RouteId} after length correction",
                        liveSegment.SegmentId, training.RouteId);
                    return false;
                }
            }

            if (Debug)
            {
                Log.Debug("Live segment {SegmentId} with length: {TargetLength} after correction:",
                    liveSegment.SegmentId, targetLength);
                Log.Debug("length: {Delta}, d1: {D1}, d2: {D2}", d2 - d1, d1, d2);
            }

            startDistance = d1;
            endDistance = d2;

            return true;
        }


        /// <summary>
        /// Straight-line distance between the two points placed on a sphere of the WGS84 average
        /// radius of curvature; it is only used to compare which candidate lies closer.
        /// </summary>
        private static double GetGeoPointsNearestDistance(double lat1, double lon1, double lat2, double lon2)
        {
            Vector3d ep1Point = ConvertToCartesian(lat1, lon1);
            Vector3d ep2Point = ConvertToCartesian(lat2, lon2);

            return Vector3d.Distance(ep1Point, ep2Point);
        }

        private static Vector3d ConvertToCartesian(double lat, double lon)
        {
            // Degrees to radians for the spherical to Cartesian conversion.
            double latRad = lat * (Math.PI / 180.0);
            double lonRad = lon * (Math.PI / 180.0);
            double r = Sphere.AverageRadiusOfCurvatureWGS84;

            Transformation.SphericalToCartesian(latRad, lonRad, r, out double ex1, out double ey1,
                out double ez1);

            return new Vector3d(ex1, ey1, ez1);
        }
        
        /// <summary>
        /// A message without data is ignored; otherwise the flag is recomputed from the new
        /// settings, which also changes rider list visibility and whether approach notifications
        /// are sent.
        /// </summary>
        void IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage message)
        {
            if (message?.Data == null)
            {
                return;
            }
            
            LiveSegmentsEnabled = IsLiveSegmentsEnabled(message.Data);
        }
    }
}
