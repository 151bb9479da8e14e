/*
 * Runs a single-route ride and adds virtual, segment, Strava and one ETA rider on top of the
 * riders in BaseRouteTraining. Each gets an id, is set up for multiple laps when the ride has more
 * than one, and is registered through AddRider. UpdateRiders ticks the base riders first, then
 * these. Teleport jumps of the main rider are logged through RouteDistanceModifiedAction,
 * subscribed in the constructor and removed on dispose. Trainer resistance follows the route slope
 * at the main rider's distance, and analytics add route, virtual-rider, pace-partner and reality
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.Utils;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Device;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using Newtonsoft.Json;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Route.RouteSegments;
using PeldaRia.Trajectories;
using MPCommon.Messages;
using Sydenor.UI.Training.LiveSegment;

namespace Sydenor.Backend.Training
{
    public class RouteTraining: BaseRouteTraining<RouteRider>, IMultiplayerTraining<RouteRider>
    {
        /// <summary>
        /// The slope handed to the resistance controller, with a zero drafting factor, while the
        /// ride is not running.
        /// </summary>
        private const double PauseTargetSlope = 0.005;

        /// <summary>
        /// Set to 1 in the constructor; values above 1 make each rider added later call
        /// SetMultiLap.
        /// </summary>
        private int lapCount;

        public List<ActivityTeleportUsageData> TeleportUsageData { get; private set; }

        public List<RouteSegmentResult> SegmentResults { get; private set; }

        public bool HasAnyModifications => MainRider.RealityLevelModified || MainRider.RouteDistanceModified;

        public bool DraftingEnabled { get; set; }

        /// <summary>
        /// True when the main rider's distance was modified or at least one jump was recorded.
        /// </summary>
        public bool HasAnyTeleportUsage => MainRider.RouteDistanceModified || (TeleportUsageData != null && TeleportUsageData.Count > 0 );

        public RouteTraining(RouteRider rider, Guid trainingSessionId, RouteDetail route, ActivityTrainingType trainingType) : base(route, rider, trainingSessionId, trainingType)
        {
            lapCount = 1;
            // This subscription is removed in DoDisposeManaged, so a disposed training stops
            // recording jumps.
            rider.RouteDistanceModifiedAction += AddTeleportUsage;
        }

        public int? CurrentCareerLevelIndex => CareerSession?.CurrentLevelIndex;

        public double RealityLevel
        {
            get => MainRider.RealityLevel;
            set => MainRider.RealityLevel = value;
        }
        
        public bool IsBanned { get; set; } = false; 

        /// <summary>
        /// Records each jump with elapsed and moving times and the distances before and after. The
        /// list is created on the first jump, so TeleportUsageData stays null when there were none.
        /// </summary>
        private void AddTeleportUsage(RouteDistanceModifiedData data)
        {
            if (data == null)
                return;
            var usageData = new ActivityTeleportUsageData
            {
                ElapsedTimeSecondsFromStart = TotalTime,
                MovingTimeSecondsFromStart = MovingTime,
                BeforeJumpDistanceMeters = data.OldDistance,
                AfterJumpDistanceMeters = data.NewDistance
            };
            TeleportUsageData ??= new List<ActivityTeleportUsageData>();
            TeleportUsageData.Add(usageData);
        }
        
        protected override void DoDisposeManaged()
        {
            base.DoDisposeManaged();
            
            if (MainRider != null)
                MainRider.RouteDistanceModifiedAction -= AddTeleportUsage;
        }

        public TrainerType GetTrainerType() => this.DeviceSet.ToTrainerType();

        public virtual MpRideMode GetRideMode() => MpRideMode.Free;

        private readonly Dictionary<int, VirtualRider> virtualRiders = new Dictionary<int, VirtualRider>();
        private readonly Dictionary<int, SegmentRider> segmentRiders = new Dictionary<int, SegmentRider>();

        /// <summary>
        /// Applies only to riders already registered; the Add methods apply it themselves to riders
        /// added later when lapCount is above 1.
        /// </summary>
        protected void SetMultiLap(int lapCount)
        {
            this.lapCount = lapCount;
            foreach (var rider in AllRiders)
            {
                rider.SetMultiLap(lapCount, RouteData.RouteOverview.LapDistanceMeters);
            }
        }

        public IReadOnlyDictionary<int, VirtualRider> VirtualRiders => virtualRiders;
        public bool DistanceChanged { get; set; }

        public void AddVirtualRider(VirtualRider rider)
        {
            rider.Id = GenerateRiderId();
            if (lapCount > 1)
                rider.SetMultiLap(lapCount, RouteData.RouteOverview.LapDistanceMeters);
            virtualRiders.Add(rider.Id, rider!);
            AddRider(rider);
        }

        /// <summary>
        /// Multi-lap is set before the base method gives the rider its id and registers it.
        /// </summary>
        public override void AddGhostRider(GhostRider rider)
        {
            if (lapCount > 1)
                rider.SetMultiLap(lapCount, RouteData.RouteOverview.LapDistanceMeters);
            base.AddGhostRider(rider);
        }

        public override void AddTestRider(TestRider rider)
        {
            if (lapCount > 1)
                rider.SetMultiLap(lapCount, RouteData.RouteOverview.LapDistanceMeters);
            base.AddTestRider(rider);
        }

        /// <summary>
        /// Multi-lap is set after the base call, on the rider passed in, whether or not the base
        /// call accepted it or ignored it as a duplicate uid.
        /// </summary>
        public override void AddNetRider(NetRider rider)
        {
            base.AddNetRider(rider);
            if (lapCount > 1)
                rider.SetMultiLap(lapCount, RouteData.RouteOverview.LapDistanceMeters);
        }

        public IReadOnlyDictionary<int, SegmentRider> SegmentRiders => segmentRiders;

        public void AddSegmentRider(SegmentRider rider)
        {
            // A null rider is ignored, so no id is consumed.
            if (rider == null)
                return;

            rider.Id = GenerateRiderId();
            if (lapCount > 1)
                rider.SetMultiLap(lapCount, RouteData.RouteOverview.LapDistanceMeters);
            segmentRiders.Add(rider.Id, rider!);
            AddRider(rider);
        }

        public void UpdateSegmentResult(IReadOnlyList<RouteSegmentResult> completedSegments)
        {
            // A null list keeps the previous results; otherwise the list is copied, so later
            // changes to the caller's list are not seen.
            if (completedSegments == null)
                return;

            SegmentResults = completedSegments.ToList();
        }

        public void RemoveSegmentRider(int riderId)
        {
            segmentRiders.Remove(riderId);
            RemoveRider(riderId);
        }

        private readonly Dictionary<int, StravaRider> stravaRiders = new Dictionary<int, StravaRider>();
        /// <summary>
        /// Keyed by the exact split distance, so setting a result for the same distance again
        /// overwrites the earlier time.
        /// </summary>
        private readonly Dictionary<double, double> splitTimes = new Dictionary<double, double>();
        private EtaRider etaRider;

        public IReadOnlyDictionary<int, StravaRider> StravaRiders => stravaRiders;

        /// <summary>
        /// The live segment passes of this ride, kept by the live segments controller.
        /// </summary>
        public List<LiveSegmentPass> LiveSegmentPasses { get; set; }

        public void AddStravaRider(StravaRider rider)
        {
            rider.Id = GenerateRiderId();
            if (lapCount > 1)
                rider.SetMultiLap(lapCount, RouteData.RouteOverview.LapDistanceMeters);
            stravaRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        public void RemoveStravaRider(int riderId)
        {
            stravaRiders.Remove(riderId);
            RemoveRider(riderId);
        }

        /// <summary>
        /// The ride has one ETA rider; a new one replaces the one before.
        /// </summary>
        public void SetEtaRider(EtaRider rider)
        {
            // The previous ETA rider is removed from the base riders before the new one is stored.
            // A null argument fails at rider.Id after that removal.
            if (etaRider != null)
                RemoveRider(etaRider.Id);
            etaRider = rider;
            rider.Id = GenerateRiderId();
            AddRider(rider);
        }

        /// <summary>
        /// Keeps the training time (s) at which the rider passed the split at distanceMeters.
        /// </summary>
        public void SetSplitResult(double distanceMeters, double time) => splitTimes[distanceMeters] = time;

        protected override void UpdateRiders(double trainingTime, double clockTime)
        {
            // Base riders update first, then the riders this class owns, with the ETA rider last
            // when one is set.
            base.UpdateRiders(trainingTime, clockTime);

            foreach (var rider in virtualRiders.Values)
            {
                rider.Update(trainingTime, clockTime);
            }

            foreach (var rider in segmentRiders.Values)
            {
                rider.Update(trainingTime, clockTime);
            }

            foreach (var rider in stravaRiders.Values)
            {
                rider.Update(trainingTime, clockTime);
            }

            etaRider?.Update(trainingTime, clockTime);
        }

        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            // Example: a slope of 0.06 with RealityLevel 0.5 gives 0.03; downhill and flat slopes
            // are passed unscaled.
            double slope = Route.GetSlope(MainRider.RouteDistance);
            if (slope > 0)
                slope *= RealityLevel;

            // When not running, the computed slope is discarded and the fixed pause slope is sent
            // instead.
            if (!IsRunning)
            {
                return controller.SetTargetSlope(MainRider.PhysicalModel, PauseTargetSlope, 0);
            }

            // With no drafting controller the factor is 0, and with no ride reality the reduction
            // coefficient is 1.
            var factor = MainRider.DraftingController?.FactorForResistanceControl ?? 0;
            var reductionCoefficient = MainRider.RideReality?.ForceReductionCoefficient ?? 1;
            return controller.SetTargetSlope(MainRider.PhysicalModel, slope, factor, reductionCoefficient);
        }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var analytics = base.GetAnalyticsData();
            analytics.RouteId = RouteId;
            // Counts only virtual riders of type AnotherPerson; personal-best riders instead set
            // PersonalBestEnabled below.
            analytics.VirtualRiderCount = VirtualRiders?.Count(vp => vp.Value.RiderType == VirtualRiderType.AnotherPerson) ?? 0;
            analytics.PacePartnerSettings = new AnalyticPacePartnerSettings
            {
                PaceRidersPower = PacePartnerRiders?.Select(pp => (decimal)pp.Value.OriginalWkg).ToArray()
            };
            analytics.RealityLevel = RealityLevel;
            analytics.PersonalBestEnabled = VirtualRiders?.Values.Any(r => r.RiderType ==
                                                                           VirtualRiderType.MyPersonalBest) ??
                                            false;
            return analytics;
        }
    }
}
