/*
 * Replays a recorded segment effort as a rider on the route, taking KOM, QOM or PR times according
 * to the effort type. The constructor smooths the effort's segment points into a time-to-distance
 * spline and, when distances never decrease, a distance-to-time spline. While ControlledBySegment
 * is set, each update reads speed and distance from the spline at TotalTime minus
 * TotalTimeAtSegmentStart, both set by the caller; otherwise only a random speed is set. After the
 * segment end the rider coasts to the route end with zero power.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Trajectories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Riders
{
    public class StravaRider : SydenorRider, IRouteRider, IRider
    {
        /// <summary>
        /// Default weight that pulls interior distances halfway toward the straight start-to-end
        /// line.
        /// </summary>
        private const double SmoothingParameter = 0.5;
        /// <summary>
        /// Default minimum spacing in seconds between kept points, and between the last kept point
        /// and the end.
        /// </summary>
        private const int SmoothingPointsGap = 3;

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        private static readonly Random Rand = new Random();

        private int lapCount;
        private double lapLength;

        private readonly LiveSegmentEffort effort;
        private readonly double segmentStartDistance;
        private readonly double segmentLength;
        /// <summary>
        /// Set by Terminate; once set, UpdateCurrentValues does nothing.
        /// </summary>
        private bool shouldBeTerminated;

        public LinearSpline TimeDistanceSpline { get; private set; }
        public LinearSpline DistanceTimeSpline { get; private set; }
        public long SegmentId { get; }
        public bool ControlledBySegment { get; set; }
        public double TotalTimeAtSegmentStart { get; set; }
        public double CurrentSegmentDistance { get; private set; }
        public double CurrentSegmentTime { get; private set; }
        public double RealRiderInitialGap { get; private set; }
        public double RouteDistance { get; set; }
        public double FinishTime { get; private set; }
        public double Cadence { get; private set; }
        public double TotalTime { get; set; }

        /// <summary>
        /// True within 0.1 m of the segment length, beyond the route length, or at the route end.
        /// </summary>
        public bool IsAtSegmentFinish
        {
            get => Math.Abs(CurrentSegmentDistance - segmentLength) < 0.1 || CurrentSegmentDistance > Route.Length || IsAtFinish;
        }

        public bool IsAtFinish => RouteDistance >= Route.Length;

        public bool IsBraking => false;

        public bool ShouldBeTerminated => shouldBeTerminated;

        public int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public Trajectory Route { get; private set; }

        public Route.IRouteMaxSpeed RouteMaxSpeed { get; private set; }

        /// <summary>
        /// Reduced to a per-lap distance only after SetMultiLap with more than one lap.
        /// </summary>
        public double LapDistance
        {
            get
            {
                if (lapCount > 1)
                {
                    return MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength);
                }
                return RouteDistance;
            }
        }

        public EffortType EffortType => effort.Type;
        public override string NameLong => Username;
        /// <summary>
        /// Upper-case effort type, for example KOM for EffortType.Kom.
        /// </summary>
        public override string NameShort => effort.Type.ToString().ToUpper();
        public UserAvatarSetup AvatarSetup { get; }
        public bool HiddenInRiderListViews { get; set; } = true;

        public StravaRider(
            Settings.StravaRiderSettings settings,
            int smoothingPointsGap = SmoothingPointsGap,
            double smoothingParam = SmoothingParameter) : base(settings)
        {

            Route = settings.Route;

            var segment = settings.Segment;
            var startDistance = segment.StartDistance;
            SegmentId = settings.Segment.Data.SegmentId;
            segmentStartDistance = startDistance;
            segmentLength = settings.Segment.Length;
            RouteDistance = settings.SpawnDistance;
            RealRiderInitialGap = settings.RealRiderDistanceGap;
            // Must be set before SmoothSegmentPoints, whose GetEffortTime reads effort.Type.
            effort = settings.Effort;

            SmoothSegmentPoints(settings.Segment.Data.Points, smoothingPointsGap, smoothingParam);
            Username = effort.Name;
            Gender = settings.Gender;
            AvatarUrl = settings.AvatarUrl;
            UserColor = settings.UserColor;
            lapCount = 1;
            lapLength = settings.Route.Length;
            FinishTime = double.MaxValue;
            Weight = settings.Weight;

            // randomize cadence to make every rider unique
            Cadence = Rand.Next(70, 90);

            AvatarSetup = settings.AvatarSetup;
        }

        public void Terminate()
        {
            shouldBeTerminated = true;
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return attribute == SydenorAttribute.Distance ||
                attribute == SydenorAttribute.Speed ||
                attribute == SydenorAttribute.Cadence;
        }

        /// <summary>
        /// Power is reported as a constant 1, and any attribute other than the four listed as NaN.
        /// </summary>
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Speed:
                    return Speed;
                case SydenorAttribute.Distance:
                    return RouteDistance;
                case SydenorAttribute.Cadence:
                    return Cadence;
                case SydenorAttribute.Power:
                    return 1;
                default:
                    return double.NaN;

            }
        }

        public double GetDistance(double time)
        {
            return TimeDistanceSpline.Y(time);
        }

        /// <summary>
        /// Average speed over the spline segment ending at the clamped index; points (10 s, 80 m)
        /// and (20 s, 150 m) give 7 m/s. Two points with the same time and distance give NaN, which
        /// UpdateBySegment ignores.
        /// </summary>
        public double GetSpeed(double time)
        {
            var index = VTMath.Clamp(TimeDistanceSpline.Index(time), 1, TimeDistanceSpline.Count - 1);
            var spaceDifference = TimeDistanceSpline.YAt(index) - TimeDistanceSpline.YAt(index - 1);
            var timeDifference = TimeDistanceSpline.XAt(index) - TimeDistanceSpline.XAt(index - 1);

            return spaceDifference / timeDifference;
        }

        /// <summary>
        /// Seconds this effort needs, from its current segment time, to reach distanceGap metres
        /// beyond its current segment distance; a current time of 30 s and a spline time of 33 s
        /// give 3 s. Requires DistanceTimeSpline, which SmoothSegmentPoints leaves null when it
        /// rejected the spline.
        /// </summary>
        public double GetTimeGap(double distanceGap)
        {
            double backpackerDistance = CurrentSegmentDistance + distanceGap;
            return DistanceTimeSpline.Y(backpackerDistance) - CurrentSegmentTime;
        }

        public void BackToStart()
        {
            // NOOP
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        public void SetDistance(double distance) => RouteDistance = distance;

        /// <summary>
        /// Steps of 0 s or of 1 s or more are skipped, such as a paused frame or a 1.2 s hitch; the
        /// caller passes deltaTime here.
        /// </summary>
        protected static bool ShouldUpdateCurrentValues(double deltaTrainingTime)
        {
            return deltaTrainingTime > 0.0 && deltaTrainingTime < 1.0;
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            if (!ShouldUpdateCurrentValues(deltaTime) || ShouldBeTerminated)
            {
                return;
            }

            if (IsAtSegmentFinish)
            {
                UpdateInFinish(deltaTime);
                return;
            }

            if (ControlledBySegment)
            {
                UpdateBySegment();
            }
            else
            {
                // Without segment control only Speed changes, to a random value in [1, 2) m/s;
                // RouteDistance stays wherever SetDistance or the caller put it.
                Speed = deltaTrainingTime > 0.0 ? Rand.NextDouble() + 1.0 : 0.0;
            }
        }

        /// <summary>
        /// Speed is read at the segment time from the previous update, before CurrentSegmentTime
        /// advances; a NaN result keeps the previous speed.
        /// </summary>
        private void UpdateBySegment()
        {
            var speed = GetSpeed(CurrentSegmentTime);
            if (!double.IsNaN(speed))
            {
                Speed = speed;
            }

            CurrentSegmentTime = TotalTime - TotalTimeAtSegmentStart;

            var distance = GetDistance(CurrentSegmentTime);
            RouteDistance = segmentStartDistance + distance;
            CurrentSegmentDistance = distance;
        }

        /// <summary>
        /// Coasts with zero power: the physical model updates speed on the local slope, cadence
        /// drops to 0, and the position stops at the route length.
        /// </summary>
        private void UpdateInFinish(double deltaTime)
        {
            Cadence = 0;

            var slope = Route.GetSlope(RouteDistance);
            Speed = PhysicalModel.CalculateSpeed(Speed, 0, slope, 0.0, deltaTime);
            var walkDistance = Speed * deltaTime;
            RouteDistance = Math.Min(RouteDistance + walkDistance, Route.Length);
        }

        /// <summary>
        /// Fits a straight line from the first to the last point and moves each kept interior
        /// point's distance toward it by smoothingCoeff. Points within gap seconds of the previous
        /// kept point, or of the end, are dropped. At least one point is needed.
        /// </summary>
        internal void SmoothSegmentPoints(List<LiveSegmentPoint> points, int gap, double smoothingCoeff)
        {
            if (gap < 0)
            {
                Log.Warn("The {Name} should be positive number!", nameof(gap));
                gap = 0;
            }

            double startTime = GetEffortTime(points[0]).TotalSeconds;
            double startDistance = points[0].DistanceMeter;

            double endTime = GetEffortTime(points[points.Count - 1]).TotalSeconds;
            double endDistance = points[points.Count - 1].DistanceMeter;

            var smoothedDist = new LinearSpline();
            smoothedDist.AddPoint(startTime, startDistance);
            smoothedDist.AddPoint(endTime, endDistance);

            var canCreateDistanceSpline = true;
            var smoothedTime = new LinearSpline();
            var smoothedSpline = new LinearSpline();
            smoothedTime.AddPoint(startTime, startDistance);
            smoothedSpline.AddPoint(startDistance, startTime);

            double previousTime = startTime;
            double previousDistance = startDistance;

            for (int i = 1; i < points.Count - 1; i++)
            {
                var point = points[i];

                double time = GetEffortTime(point).TotalSeconds;

                // Example: start (0 s, 0 m), end (100 s, 1000 m), and a point at 40 s at 350 m.
                // With 0.5 the line gives 400 m, so the kept distance is 375 m.
                if (time - previousTime >= gap && endTime - time >= gap)
                {
                    var adjustedDistance = VTMath.Lerp(point.DistanceMeter, smoothedDist.Y(time), smoothingCoeff);
                    smoothedTime.AddPoint(time, adjustedDistance);

                    if (canCreateDistanceSpline)
                    {
                        canCreateDistanceSpline = TryAddToDistanceTimeSpline(smoothedSpline, time, adjustedDistance, previousTime, previousDistance);
                    }

                    previousTime = time;
                    previousDistance = adjustedDistance;
                }
            }

            smoothedTime.AddPoint(endTime, endDistance);

            // This check alone decides whether DistanceTimeSpline is kept, and the end point is
            // added to it only when the check passes.
            canCreateDistanceSpline = TryAddToDistanceTimeSpline(smoothedSpline, endTime, endDistance, previousTime, previousDistance);

            TimeDistanceSpline = smoothedTime;
            DistanceTimeSpline = canCreateDistanceSpline ? smoothedSpline : null;
        }

        /// <summary>
        /// Returns true without adding when time goes backwards, which drops the point but keeps
        /// the spline usable. Returns false when distance decreases, since a distance would then
        /// map to more than one time. Otherwise adds the point with distance as x and time as y.
        /// </summary>
        internal static bool TryAddToDistanceTimeSpline(LinearSpline spline, double time, double distance, double previousTime, double previousDistance)
        {
            if (time < previousTime)
            {
                return true;
            }

            if (distance < previousDistance)
            {
                return false;
            }

            spline.AddPoint(distance, time);
            return true;
        }

        /// <summary>
        /// Picks the time column matching the effort type; any other type throws
        /// NotImplementedException, which makes construction fail.
        /// </summary>
        private TimeSpan GetEffortTime(LiveSegmentPoint point)
        {
            switch (effort.Type)
            {
                case EffortType.Kom:
                    return point.KomTime;
                case EffortType.Qom:
                    return point.QomTime;
                case EffortType.Pr:
                    return point.PrTime;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
