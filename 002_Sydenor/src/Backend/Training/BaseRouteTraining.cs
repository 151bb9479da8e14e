/*
 * Runs the route-specific rider bookkeeping on top of the base training and reports ride progress
 * for recommendations. Ghost, pace-partner, test, tutorial and networked riders each live in their
 * own collection. Each gets a fresh id from GenerateRiderId and is registered with AddRider, and
 * removal undoes both steps. Each tick, UpdateRiders runs the base update, then the networked
 * riders, then the other kinds. While networked riders update, speed updates are staggered by a
 * rolling counter, and priority riders near the main rider are tracked as fly-by entries. Update
 * then reports route progress at most once per 30 seconds and only when a new tenth of the route
 * is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Common.Enums;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.Training
{
    public abstract class BaseRouteTraining<TMainRider>: BaseTraining<TMainRider, IRouteRider>, IAnalyticTraining
        where TMainRider: BaseRouteRider
    {
        /// <summary>
        /// The fly-by window runs from 50 m behind to 200 m ahead of the main rider's route
        /// distance. Ticks whose time delta is 1 s or more are ignored.
        /// </summary>
        const double FlyByMinDistanceOffsetInMeters = 50;
        const double FlyByMaxDistanceOffsetInMeters = 200;
        const double FlyByMaxAllowedDeltaTimeInSeconds = 1;

        /// <summary>
        /// Keyed by the id that AddGhostRider assigns, so removal by id reaches the same entry that
        /// AddRider registered.
        /// </summary>
        private readonly Dictionary<int, GhostRider> ghostRiders = new();
        private readonly Dictionary<int, PacePartnerRider> pacePartnerRiders = new();

        private readonly Dictionary<int, TestRider> testRiders = new();
        /// <summary>
        /// Tutorial riders sit in a list rather than a dictionary; here they are only added and
        /// updated each tick.
        /// </summary>
        private readonly List<TutorialRider> tutorialRiders = new();

        private readonly Dictionary<int, NetRider> netRiders = new();

        /// <summary>
        /// A second index over the same NetRider objects as netRiders, keyed by FirebaseUid. Add
        /// and remove change both dictionaries together.
        /// </summary>
        private readonly Dictionary<string, NetRider> netRiderByFirebaseUid = new();
        /// <summary>
        /// One entry per FirebaseUid; it is created at a rider's first fly-by and only updated
        /// after that.
        /// </summary>
        private readonly Dictionary<string, FlyByRiderInfo> flyByRiders = new();
        /// <summary>
        /// Starting at double.MinValue makes the first delta enormous, so UpdateFlyByRider skips
        /// the first tick.
        /// </summary>
        private double lastUpdateFlyByRidersTime = double.MinValue;

        private readonly RecommendationManager recommendationManager;

        protected BaseRouteTraining(RouteDetail routeData, TMainRider rider, Guid trainingSessionId, ActivityTrainingType trainingType) : base(rider, trainingSessionId, trainingType)
        {
            // Resolved once from the Caliburn.Micro IoC container and used only by
            // SendViewPortionIfNeeded.
            recommendationManager = IoC.Get<RecommendationManager>();
            RouteData = routeData;
        }

        public RouteDetail RouteData { get; }

        public int RouteId => RouteData.Id;

        public global::PeldaRia.Trajectories.Trajectory Route => MainRider.Route;

        public IReadOnlyDictionary<int, GhostRider> GhostRiders => ghostRiders;

        public IEnumerable<FlyByRiderInfo> FlyByRiders => flyByRiders.Values;

        public IReadOnlyDictionary<int, PacePartnerRider> PacePartnerRiders => pacePartnerRiders;

        public override void Update()
        {
            base.Update();
            // Runs after the base update, so Time and the main rider's distance are already
            // current for this tick.
            SendViewPortionIfNeeded();
        }

        /// <summary>
        /// Virtual so that a subclass can prepare the rider before it gets an id. Any id the rider
        /// already had is overwritten.
        /// </summary>
        public virtual void AddGhostRider(GhostRider rider)
        {
            rider.Id = GenerateRiderId();
            ghostRiders.Add(rider.Id, rider!);
            AddRider(rider);
        }

        public void AddTutorialRider(TutorialRider rider)
        {
            rider.Id = GenerateRiderId();
            tutorialRiders.Add(rider!);
            AddRider(rider);
        }

        public virtual void AddPacePartnerRider(PacePartnerRider rider)
        {
            rider.Id = GenerateRiderId();
            pacePartnerRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        /// <summary>
        /// Removes the rider from the typed dictionary and from the base rider set; an unknown id
        /// is a no-op for the dictionary.
        /// </summary>
        public void RemoveGhostRider(int riderId)
        {
            ghostRiders.Remove(riderId);
            RemoveRider(riderId);
        }
        public void RemovePacePartnerRider(int riderId)
        {
            pacePartnerRiders.Remove(riderId);
            RemoveRider(riderId);
        }

        public virtual void AddTestRider(TestRider rider)
        {
            rider.Id = GenerateRiderId();
            testRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        public void RemoveTestRider(int riderId)
        {
            testRiders.Remove(riderId);
            RemoveRider(riderId);
        }

        /// <summary>
        /// A rolling tick counter that is added to each rider's id to decide which networked riders
        /// update speed on a given tick.
        /// </summary>
        private int netCounter;
        protected NetRider? GetNetRiderByFirebaseUid(string firebaseUid)
        {
            return netRiderByFirebaseUid.GetValueOrDefault(firebaseUid);
        }

        public virtual void AddNetRider(NetRider rider)
        {
            // A rider whose FirebaseUid is already registered is ignored entirely: it gets no new
            // id and is not added again.
            if (netRiderByFirebaseUid.ContainsKey(rider.FirebaseUid))
                return;
            rider.Id = GenerateRiderId();
            netRiders.Add(rider.Id, rider);
            netRiderByFirebaseUid.Add(rider.FirebaseUid, rider);
            AddRider(rider);
        }

        public void RemoveNetRider(NetRider rider)
        {
            netRiders.Remove(rider.Id);
            netRiderByFirebaseUid.Remove(rider.FirebaseUid);
            RemoveRider(rider.Id);
        }

        public void RemoveNetRider(string firebaseUid)
        {
            // An unknown uid returns null here, and the method then does nothing.
            var rider = GetNetRiderByFirebaseUid(firebaseUid);

            if (rider == null)
                return;

            RemoveNetRider(rider);
        }

        public void RemoveAllNetRiders()
        {
            // The uids are copied into a list first, because RemoveNetRider changes netRiders and
            // a dictionary cannot change while its Values are being enumerated.
            netRiders.Values.Select(r => r.FirebaseUid).ToList().ForEach(RemoveNetRider);
        }

        protected override void UpdateRiders(double trainingTime, double clockTime)
        {
            base.UpdateRiders(trainingTime, clockTime);

            // Networked riders update before the other kinds, and fly-by state is refreshed during
            // that pass.
            UpdateNetRiders(trainingTime, clockTime);

            foreach (var rider in ghostRiders.Values)
            {
                rider.Update(trainingTime, clockTime);
            }

            foreach (var rider in pacePartnerRiders.Values)
            {
                rider.Update(trainingTime, clockTime);
            }

            foreach (var rider in testRiders.Values)
            {
                rider.Update(trainingTime, clockTime);
            }

            foreach (var rider in tutorialRiders)
            {
                rider.Update(trainingTime, clockTime);
            }
        }

        private void UpdateNetRiders(double trainingTime, double clockTime)
        {
            var currentMainRouteDistance = MainRider.RouteDistance;
            var minFlyByDistance = currentMainRouteDistance - FlyByMinDistanceOffsetInMeters;
            var maxFlyByDistance = currentMainRouteDistance + FlyByMaxDistanceOffsetInMeters;

            // The delta is computed once per tick and shared by every priority rider checked
            // below.
            var flyByUpdateTime = trainingTime - lastUpdateFlyByRidersTime;
            lastUpdateFlyByRidersTime = trainingTime;

            const int normalUpdateFrequency = 20;
            const int priorityUpdateFrequency = 10;
            
            foreach (var rider in netRiders.Values)
            {
                // Example: rider id 7 at netCounter 13 gives 20, so both a normal rider (every 20
                // ticks) and a priority rider (every 10) update speed this tick. At netCounter 16
                // the value is 23, so neither does. Adding the id spreads riders over different
                // ticks.
                var value = netCounter + rider.Id;
                rider.ShouldUpdateSpeed = rider.IsPriorityRider
                    ? value % priorityUpdateFrequency == 0
                    : value % normalUpdateFrequency == 0;
                
                rider.Update(trainingTime, clockTime);

                // Only priority riders are candidates for fly-by tracking.
                if (rider.IsPriorityRider)
                {
                    UpdateFlyByRider(rider, flyByUpdateTime, minFlyByDistance, maxFlyByDistance);
                }
            }
            
            netCounter++;
            
            // Wrapping at half of int.MaxValue keeps netCounter plus the rider id from overflowing
            // while ids stay below that size.
            if (netCounter == int.MaxValue/2)
                netCounter = 0;
        }

        protected virtual void UpdateFlyByRider(NetRider netRider, double updateTime, double minFlyByDistance, double maxFlyByDistance)
        {
            // Rejects deltas outside (0, 1) s, including the first tick after construction.
            if (updateTime >= FlyByMaxAllowedDeltaTimeInSeconds || updateTime <= 0)
                return;

            // Example: with the main rider at 1000 m the window is 950 to 1200 m, so a rider at
            // 940 m is skipped and one at 1100 m is tracked.
            if (netRider.RouteDistance < minFlyByDistance || netRider.RouteDistance > maxFlyByDistance)
                return;
            
            if (!flyByRiders.TryGetValue(netRider.FirebaseUid, out var riderInfo))
            {
                riderInfo = new FlyByRiderInfo(netRider);
                flyByRiders[netRider.FirebaseUid] = riderInfo;
            }
            // The same entry is updated on each qualifying tick with the elapsed delta and the
            // rider's current career level.
            riderInfo.Update(updateTime, netRider.CareerLevelIndex);
        }

        public virtual MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            // Null-coalescing gives 0 for route length, distance and ghost count when a source is
            // missing.
            var analyticsData = new MainTrainingActivityAnalyticsData
            {
                AnalyticActivityId = TrainingSessionId,
                UserRider = MainRider,
                Time = Time,
                TotalPauseTime = TotalPauseTime,
                RouteLength = Route?.Length ?? 0,
                Distance = MainRider?.GetCurrentValue(SydenorAttribute.Distance) ?? 0,
                GhostRiderCount = GhostRiders?.Count ?? 0,
                TrainingType = AnalyticTrainingType,
            };
            return analyticsData;
        }

        //=============================== Recombee ==============================
        const double MinimalDurationForViewPortionInteractionInSeconds = 30;
        /// <summary>
        /// The minimum number of seconds between two progress reports.
        /// </summary>
        const int PortionSendMinGap = 30; //seconds

        /// <summary>
        /// Progress is reported in tenths: a send happens only when the portion reaches a higher
        /// 0.1 bucket than the last value sent.
        /// </summary>
        const double PortionMilestone = 0.1;

        /// <summary>
        /// Starts at 0, which is bucket 0, so the first report needs a portion of at least 0.1.
        /// </summary>
        double lastPortionSend;
        /// <summary>
        /// Starts at 0, so with the 30 s gap the first report can happen only once (int)Time
        /// reaches 31.
        /// </summary>
        int lastPortionSendTime;

        private void SendViewPortionIfNeeded()
        {
            if (Time < MinimalDurationForViewPortionInteractionInSeconds)
                return;

            if (TrainingSessionId == Guid.Empty)
                return;

            // The EventTraining arm has to come before the RouteTraining arm, because
            // EventTraining derives from RouteTraining and would otherwise be matched as a route.
            EntityType? entityType = this switch
            {
                EventTraining _ => null, // not supported for now
                RouteTraining _ => EntityType.Route,
                WorkoutTraining _ => EntityType.Workout,
                _ => null
            };
            if (!entityType.HasValue)
                return;

            int? trainingId = this switch
            {
                EventTraining _ => null, // not supported for now
                RouteTraining rt => rt.RouteId,
                WorkoutTraining wt => wt.Workout.Id,
                _ => null
            };
            if (!trainingId.HasValue)
                return;

            // Example: after a send at 100 s, a tick at (int)Time 130 gives 100 >= 100 and
            // returns, while 131 is allowed.
            if (lastPortionSendTime >= (int)Time - PortionSendMinGap)
                return;

            // Example: Portion 0.347 rounds to 0.35, which is bucket 3; if the last send was 0.21
            // (bucket 2), this tick sends. Values above 1 clamp to 1, which is bucket 10.
            var currentPortion = Math.Round(Math.Clamp(Portion, 0, 1), 2);

            var portionMilestoneIndex = (int)(currentPortion / PortionMilestone);

            var lastPortionMilestoneIndex = (int)(lastPortionSend / PortionMilestone);

            if (portionMilestoneIndex <= lastPortionMilestoneIndex)
                return;

            // Time and portion are stored before the call, so the gap and bucket checks on the
            // next tick already see this send.
            lastPortionSendTime = (int)Time;
            lastPortionSend = currentPortion;
            recommendationManager
                .AddViewPortionInteraction(trainingId.Value.GetRecombeeItemId(entityType.Value),
                                          currentPortion,
                                          TrainingSessionId.ToString()
                )
                .AsyncCall();
        }

        /// <summary>
        /// The fraction of the route ridden so far. For example, 12 km of a 40 km route gives 0.3.
        /// It is virtual so that a subclass can measure progress another way.
        /// </summary>
        protected virtual double Portion => MainRider.ActivityDistance/RouteData.RouteOverview.DistanceMeters;
    }
}
