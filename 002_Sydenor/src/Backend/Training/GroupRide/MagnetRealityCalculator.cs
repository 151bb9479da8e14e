using System;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Maths.Spline;

namespace Sydenor.Backend.Training.GroupRide
{
    /// <summary>
    /// The magnet of a group ride keeps the riders with the leader: from the time gap to the leader
    /// the force reduction spline gives how much the rider's resistance is eased (behind) or
    /// raised (ahead). Beyond the spline's last gap the help stays at its last value.
    /// </summary>
    public class MagnetRealityCalculator
    {
        // Below this speed (m/s) a distance gap is turned into time as if riding at it.
        private const double MinGapSpeed = 5;

        private readonly string riderFirebaseUid;
        private readonly string leaderFirebaseUid;
        private readonly IRouteRider fixedLeader;
        private readonly IRouteRiderProvider riders;
        private readonly LinearSpline forceReductionSpline;

        public MagnetRealityCalculator(string riderFirebaseUid, IRouteRider leader, IRouteRiderProvider riders, double eventTimestamp, LinearSpline forceReductionSpline)
            : this(riderFirebaseUid, leader?.FirebaseUid, riders, eventTimestamp, forceReductionSpline)
        {
            fixedLeader = leader;
        }

        public MagnetRealityCalculator(string riderFirebaseUid, string leaderFirebaseUid, IRouteRiderProvider riders, double eventTimestamp, LinearSpline forceReductionSpline)
        {
            this.riderFirebaseUid = riderFirebaseUid;
            this.leaderFirebaseUid = leaderFirebaseUid;
            this.riders = riders;
            EventTimestamp = eventTimestamp;
            this.forceReductionSpline = forceReductionSpline ?? GetDefaultForceReductionSpline();
        }

        /// <summary>The event's start on the training's clock.</summary>
        public double EventTimestamp { get; }

        /// <summary>The largest gap (s) behind the leader that the magnet still eases more.</summary>
        public double MaxMagnetTimeGap => forceReductionSpline.Count == 0 ? 0 : forceReductionSpline.XAt(forceReductionSpline.Count - 1);

        /// <summary>
        /// Behind the leader the forces ease from none at 2 s to half at 30 s; ahead of the leader
        /// they grow to one and a half at 10 s.
        /// </summary>
        public static LinearSpline GetDefaultForceReductionSpline()
        {
            var spline = new LinearSpline();
            spline.AddPoint(-10, 1.5);
            spline.AddPoint(0, 1);
            spline.AddPoint(2, 1);
            spline.AddPoint(30, 0.5);
            return spline;
        }

        /// <summary>
        /// With either rider missing the magnet lets go (no gap, forces unchanged).
        /// </summary>
        public GroupRideReality ComputeRideReality()
        {
            var rider = riders?.GetRider(riderFirebaseUid);
            var leader = fixedLeader ?? (leaderFirebaseUid == null ? null : riders?.GetRider(leaderFirebaseUid));
            if (rider == null || leader == null || ReferenceEquals(rider, leader))
                return GroupRideReality.CreateDefault();

            var gap = GetTimeGap(leader.RouteDistance - rider.RouteDistance, Math.Max(leader.Speed, rider.Speed));
            return new GroupRideReality(gap, forceReductionSpline.Y(gap));
        }

        public static double GetTimeGap(double distanceGap, double speed) => distanceGap / Math.Max(speed, MinGapSpeed);
    }
}
