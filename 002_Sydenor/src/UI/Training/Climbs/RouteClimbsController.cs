/*
 * Tracks the main rider's lap distance against the route's climbs and turns it into UI callbacks
 * for approaching, started, periodic update and ended. The owner must call Update repeatedly.
 * Update compares LapDistance with each climb's start and end points and keeps the active and
 * approaching climb in fields. Callbacks are throttled with Unity's Time.time. Per-climb elevation
 * and grade profiles are built once in the constructor into climbSamples, a list kept
 * index-aligned with climbs, which GetRemainingData and CalculateEta read by climb index. A
 * teleport of the main rider ends any climb and re-runs Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.RouteClimbs.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.UI.Training.Climbs
{
    public class RouteClimbsController : EventAggregatorSubscriber
    {
        /// <summary>
        /// Distance before a climb's start point within which the climb counts as approaching; e.g.
        /// a climb starting at 1000 is approaching from just above 850 up to 1000.
        /// </summary>
        private const int ClimbApproachDistance = 150;

        /// <summary>
        /// Both intervals are seconds of Time.time. UpdateInterval throttles approach and in-climb
        /// callbacks through one shared timestamp, and EtaUpdateInterval limits how often
        /// CalculateEta runs during a climb.
        /// </summary>
        private const float UpdateInterval = 0.2f;
        private const float EtaUpdateInterval = 3f;
        
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly RouteTraining training;
        private readonly List<RouteClimb> climbs;
        /// <summary>
        /// Holds one entry per climb, in the same order as climbs; an entry is null when its
        /// profile could not be built. The list stays null when the constructor quits early.
        /// </summary>
        private readonly List<ClimbSamples> climbSamples;
        
        public Action<RouteClimb, float> OnClimbApproaching { get; set; }
        public Action<RouteClimb, ClimbRemainingData> OnClimbStarted { get; set; }
        public Action<RouteClimb, ClimbRemainingData> OnClimbUpdate { get; set; }
        public Action<bool, float, float> OnClimbEnded { get; set; }

        /// <summary>
        /// Falls back to an empty list when the controller was built with a null climb list.
        /// </summary>
        public IReadOnlyList<RouteClimb> Climbs => climbs ?? new List<RouteClimb>();

        public RouteClimb ActiveClimb => activeClimb;
        public RouteClimb ApproachingClimb => approachingClimb;

        private RouteClimb approachingClimb;
        private RouteClimb activeClimb;

        /// <summary>
        /// NaN until the first climb starts; both are set together when a climb becomes active and
        /// keep their values after it ends.
        /// </summary>
        private double activeClimbStartTime = Double.NaN;
        private double activeClimbStartDistance = Double.NaN;
        
        /// <summary>
        /// Last value from CalculateEta (null while it is withheld), reused by in-climb updates
        /// between ETA refreshes.
        /// </summary>
        private float? lastEtaValue;

        private float lastUpdateTime;
        private float lastEtaUpdateTime;

        public RouteClimbsController(RouteTraining training, List<RouteClimb> climbs, IEventAggregator eventAggregator = null, IRouteManager routeManager = null)
            : base(eventAggregator, true)
        {
            this.training = training;
            this.climbs = climbs;
            this.messenger = eventAggregator ?? IoC.Get<IEventAggregator>();
            
            // With no climbs, climbSamples stays null and no teleport handler is attached; Update
            // returns early in the same case, so neither is used.
            if (climbs == null || climbs.Count == 0) // Fast quit
            {
                return;
            }
            
            // Cache climb data for ETA calculations
            var geometry = new List<RouteGeometryPointData>(training.RouteData.Geometry);
            // Built from a new List of the route geometry because ClimbSamples searches it with
            // List.FindIndex.
            climbSamples = BuildClimbSamples(climbs, geometry);
            
            // Jumps in route distance go to OnMainRiderTeleported, which ends any climb without
            // completion data instead of letting Update treat it as a normal exit.
            training.MainRider.RouteDistanceModifiedAction += OnMainRiderTeleported;
        }

        public void Update()
        {
            if (climbs == null || climbs.Count == 0)
            {
                return;
            }
            
            // The training might have left the laps (with actual inf total lap distance this is very unlikely), but just in case
            float distance = (float)training.MainRider.LapDistance;
            
            // Still on climb
            if (activeClimb != null && distance >= activeClimb.StartPointDistanceMeters && distance < activeClimb.EndPointDistanceMeters)
            {
                UpdateCurrentClimbData(ActiveClimb, training);
                return;
            }

            // Takes the first climb in list order whose start-inclusive, end-exclusive range holds
            // the distance, so a rider exactly at an end point is off that climb.
            RouteClimb newClimb = climbs.FirstOrDefault(c => distance >= c.StartPointDistanceMeters && distance < c.EndPointDistanceMeters);
            
            if (activeClimb == null && newClimb == null)
            {
                // We do not have active climb nor new climb, so check if we are about to start new climb
                // NOTE: We explicitly give bigger range for lower distances, just to make sure we don't skip anything that is too close to low distance randomly
                // NOTE: This unlikely case happens during the player struggle with StartPositionDistance (with enabled rubberband)
                // To prevent that we must lookup climb from the past, instead of waiting few seconds
                var nextInPast = climbs.LastOrDefault(c => distance < c.StartPointDistanceMeters && distance > c.StartPointDistanceMeters - ClimbApproachDistance);
                
                // LastOrDefault picks the last matching climb in list order if several start
                // within range. approachingClimb is set only here, so when nothing is in range it
                // keeps its previous value until a climb starts or ends.
                if (nextInPast != null)
                {
                    approachingClimb = nextInPast;
                    UpdateApproachingSegment(nextInPast, training);
                }
                return;
            }
            
            // No climb now, but climb was active
            if (activeClimb != null)
            {
                (bool isCompleted, float eTimeValue, float averagePower) = GetClimbCompletionData();
                // When adjacent climbs meet, leaving one and entering the next both happen in this
                // single call: the end callback fires first, then the start callback below.
                OnClimbEnded?.Invoke(isCompleted, eTimeValue, averagePower);
                activeClimb = null;
                approachingClimb = null;
            } 
            
            if (newClimb != null)
            {
                activeClimb = newClimb;
                
                // Records the rider's actual time and distance at detection rather than the
                // climb's start point. GetClimbCompletionData uses that distance to tell a climb
                // joined midway from one ridden from its start, and CalculateEta measures progress
                // from it.
                activeClimbStartTime = training.Time;
                activeClimbStartDistance = training.MainRider.LapDistance;
                approachingClimb = null;
                
                // The ETA refresh is requested at once, but CalculateEta returns null for the
                // first 20 seconds, so the start callback normally carries a null Eta.
                OnClimbStarted?.Invoke(activeClimb, GetRemainingData(newClimb, training, true));
            }
        }

        /// <summary>
        /// Returns true, the elapsed training time and the average power per kilogram. A start
        /// detected more than 2 m past the climb's start point yields (false, NaN, NaN) instead.
        /// </summary>
        private (bool isCompleted, float eTimeValue, float averagePower) GetClimbCompletionData()
        {
            // This is the case where we start the climb from the middle of the route, in that case we don't want to show completion data
            if (activeClimbStartDistance > activeClimb.StartPointDistanceMeters + 2)
            {
                return (false, Single.NaN, Single.NaN);
            }
            
            // Raw values
            float elapsedTimeSec = (float)(training.Time - activeClimbStartTime);
            // Takes as many of the newest power samples as there are elapsed seconds, rounded up
            // (41.2 takes 42), and drops non-positive values. The rest are averaged and divided by
            // weight: samples 200, 0, 250 average 225, and a weight of 75 gives 3.0. With no
            // positive samples the result is 0.
            double[] powerValues = training.MainRider
                .GetSamplesBuffer(SydenorAttribute.Power)
                .Samples
                .TakeLast(Mathf.CeilToInt(elapsedTimeSec))
                .Where(x => x > 0)
                .ToArray();
                
            // Parsed values
            float averagePower = (float)((powerValues.Length == 0 ? 0 : powerValues.Average()) / training.MainRider.Weight);

            return (true, elapsedTimeSec, averagePower);
        }

        /// <summary>
        /// Fires OnClimbEnded(false, NaN, NaN) on every teleport, even when no climb was active,
        /// then clears both climbs. The following Update may at once start or announce a climb at
        /// the new position.
        /// </summary>
        private void OnMainRiderTeleported(RouteDistanceModifiedData teleportData)
        {
            OnClimbEnded?.Invoke(false, Single.NaN, Single.NaN);
            activeClimb = null;
            approachingClimb = null;
            
            // Update the climbs, if some climb is on this position
            Update();
        }

        private void UpdateCurrentClimbData(RouteClimb climb, RouteTraining training)
        {
            // Shares lastUpdateTime with UpdateApproachingSegment, so at most one callback of
            // either kind goes out per 0.2 s.
            if (Time.time - lastUpdateTime < RouteClimbsController.UpdateInterval)
            {
                return;
            }

            lastUpdateTime = Time.time;

            // When false, GetRemainingData reuses lastEtaValue, so the ETA changes at most every 3
            // s while the other fields refresh every 0.2 s.
            var shouldRefreshEta = Time.time - lastEtaUpdateTime >= RouteClimbsController.EtaUpdateInterval;
            if (shouldRefreshEta)
            {
                lastEtaUpdateTime = Time.time;
            }
            
            OnClimbUpdate?.Invoke(climb, GetRemainingData(climb, training, shouldRefreshEta));
        }

        private void UpdateApproachingSegment(RouteClimb climb, RouteTraining training)
        {
            if (Time.time - lastUpdateTime < RouteClimbsController.UpdateInterval)
            {
                return;
            }
            
            lastUpdateTime = Time.time;

            // LapDistance is compared with lap-based climb points here, as in Update.
            float distanceTo = (float)(climb.StartPointDistanceMeters - training.MainRider.LapDistance);

            // Averages the last 10 speed samples, skipping NaN and non-positive values; with none
            // left, the ETA is float.MaxValue. Example: 120 m to go at an average of 8 gives 15.
            var speedValues = training.MainRider
                .GetSamplesBuffer(SydenorAttribute.Speed)
                .Samples
                .TakeLast(10)
                .Where(x => !Double.IsNaN(x) && x > 0)
                .ToList();

            float averageSpeed = speedValues.Count > 0
                ? (float)speedValues.Average()
                : 0f;

            float eta = averageSpeed > 0
                ? distanceTo / averageSpeed
                : Single.MaxValue;

            OnClimbApproaching?.Invoke(climb, eta);
        }

        private ClimbRemainingData GetRemainingData(RouteClimb climb, RouteTraining training, bool updateEta)
        {
            // The index is valid in climbSamples because BuildClimbSamples adds exactly one entry
            // per climb, in order. A null entry makes the remaining elevation and grade fall back
            // to 0.
            int climbIndex = climbs.IndexOf(climb);
            ClimbSamples samples = climbSamples[climbIndex];
            
            float currentDistance = (float)training.MainRider.LapDistance;
            float distanceDone = (float)(currentDistance - climb.StartPointDistanceMeters);
            float remainingDistance = (float)(climb.EndPointDistanceMeters - currentDistance);
            
            // InverseLerp clamps to 0..1. Example: a climb from 1000 to 2000 at distance 1250
            // gives progress 0.25, distanceDone 250 and remainingDistance 750.
            float progress = Mathf.InverseLerp((float)climb.StartPointDistanceMeters, (float)climb.EndPointDistanceMeters, currentDistance);

            (float remainingElevation, float remainingAverageGrade) = samples?.GetRemainingData(currentDistance) ?? (0f, 0f);
            
            if (updateEta)
            {
                lastEtaValue = CalculateEta(climb, training);
            }

            return new ClimbRemainingData(
                progress,
                distanceDone,
                remainingDistance,
                remainingElevation,
                remainingAverageGrade,
                lastEtaValue
            );
        }

        /// <summary>
        /// Estimates the time to the climb's end from a speed model scaled by FTP per kilogram and
        /// corrected by how fast the rider has climbed so far. Returns 0 within 1 m of the end and
        /// null during the first 20 s.
        /// </summary>
        private float? CalculateEta(RouteClimb climb, RouteTraining training)
        {
            int climbIndex = climbs.IndexOf(climb);
            ClimbSamples samples = climbSamples[climbIndex];
            
            float currentDistance = (float)training.MainRider.LapDistance;
            float distanceToEnd = (float)(climb.EndPointDistanceMeters - currentDistance);
            var (currentRemainingElevation, currentClimbGrade) = samples?.GetRemainingData(currentDistance) ?? (0f, 0f);
            
            float distanceSinceStart = (float)(currentDistance - activeClimbStartDistance);
            float timeSinceStart = (float)(training.Time - activeClimbStartTime);
            
            if (distanceToEnd < 1f)
            {
                return 0f;
            }
            
            // Riding on "base speed" will result in big fluctuations on ETA - we need to wait for go past inertia and only then show ETA
            if (timeSinceStart < 20f)
            {
                return null;
            }
            
            // --- Start speed calculation ---
            double ftp = training.MainRider.Ftp;
            double weight = training.MainRider.Weight;
            float ftpPerKg = (float)(ftp / weight);
            // climbFactor is 1 at 2.67 FTP per kilogram; e.g. FTP 267 and weight 100 give exactly
            // 1.
            float climbFactor = ftpPerKg / 2.67f;
            
            // Models speed on the rest of the climb as 5 minus 0.28 per percent of remaining
            // average grade, times climbFactor, never below 1.5. A grade of 5 with factor 1 gives
            // 3.6.
            float startSpeed = Mathf.Max(1.5f, (5.0f - currentClimbGrade*0.28f) * climbFactor); 
            
            // Remaining gain at the start position minus remaining gain now is the elevation
            // already climbed; divided by the distance ridden, it is the average grade behind the
            // rider, in percent.
            float startElevation = samples?.GetRemainingData((float)activeClimbStartDistance).remainingElevation ?? 0;
            float distanceFromStart = currentDistance - (float)activeClimbStartDistance;
            float elevationGainedSinceStart = startElevation - currentRemainingElevation;
            var travelGradeChunk =  distanceFromStart > 0 ? elevationGainedSinceStart / distanceFromStart * 100 : 0;
            
            // Applies the same model to the ridden grade, giving the speed the model expected so
            // far.
            float travelSpeed = Mathf.Max(1.5f, (5.0f - travelGradeChunk * 0.28f) * climbFactor);
            
            // Actual average speed since start divided by the expected speed shows how the rider
            // compares with the model, clamped to 0.5..2. Example: 720 m in 200 s is 3.6 against
            // an expected 3.6, a factor of 1; with 1800 m left and startSpeed 3.6, the ETA is 500.
            float speedQualityFactor = distanceSinceStart / timeSinceStart/travelSpeed;
            speedQualityFactor = Mathf.Clamp(speedQualityFactor, 0.5f, 2f);

            float estimatedSpeed = startSpeed * speedQualityFactor;
            
            return distanceToEnd / estimatedSpeed;
        }

        /// <summary>
        /// A climb whose profile fails is logged and gets a null placeholder, which keeps indices
        /// aligned with climbs for the IndexOf lookups.
        /// </summary>
        private List<ClimbSamples> BuildClimbSamples(List<RouteClimb> climbList, List<RouteGeometryPointData> geometry)
        {
            var outList = new List<ClimbSamples>();
            if (climbList == null || geometry == null)
            {
                return outList;
            }

            for (int i = 0; i < climbList.Count; i++)
            {
                var climb = climbList[i];
                try
                {
                    var samples = new ClimbSamples(climb, geometry);
                    outList.Add(samples);
                }
                catch (Exception)
                {
                    Log.Error("Failed to build climb samples for climb {ClimbName}", climb.Name);
                    outList.Add(null);
                }
            }

            return outList;
        }

        /// <summary>
        /// Elevation profile of one climb: the geometry points from the first at or after its start
        /// to the first at or after its end, each paired with the positive gain and average grade
        /// left from that point to the end.
        /// </summary>
        private class ClimbSamples
        {
            private readonly List<RouteGeometryPointData> relevantGeometry;
            private readonly List<(float remainingElevation, float remainingAverageGrade)> remainingValues;

            public ClimbSamples(RouteClimb climb, List<RouteGeometryPointData> geometry)
            {
                // FindIndex takes the first match, so geometry must be in increasing Distance
                // order. A start or end beyond the last point, or an end resolving to the same or
                // an earlier index, throws, and BuildClimbSamples stores null.
                int indexStart = geometry.FindIndex(g => g.Distance >= climb.StartPointDistanceMeters);
                int indexEnd = geometry.FindIndex(g => g.Distance >= climb.EndPointDistanceMeters);

                if (indexStart == -1 || indexEnd == -1 || indexEnd <= indexStart)
                {
                    throw new ArgumentException("Climb geometry points could not be determined.");
                }
                
                this.relevantGeometry = geometry.Skip(indexStart).Take(indexEnd - indexStart + 1).ToList();
                this.remainingValues = Enumerable.Range(0, this.relevantGeometry.Count)
                    .Select(x => (0f, 0f))
                    .ToList();
                
                float totalDistance = 0f;
                float totalElevation = 0f;
                
                // Walks backward, adding all distance but only positive altitude changes, so
                // descents never reduce remaining elevation. Entry i-1 holds the totals from point
                // i-1 to the end, and the last entry stays (0, 0). Example: points at 0, 100 and
                // 200 with altitudes 10, 15 and 13 give (0, 0) at index 1 and (5, 2.5) at index 0.
                for (int i = this.relevantGeometry.Count - 1; i > 0; i--)
                {
                    var pointNext = this.relevantGeometry[i];
                    var pointPrev = this.relevantGeometry[i - 1];

                    float segmentDistance = (float)(pointNext.Distance - pointPrev.Distance);
                    float segmentElevationGain = (float)(pointNext.Altitude - pointPrev.Altitude);

                    totalDistance += segmentDistance;
                    if (segmentElevationGain > 0)
                    {
                        totalElevation += segmentElevationGain;
                    }

                    float averageGrade = totalDistance > 0 ? (totalElevation / totalDistance * 100.0f) : 0f;

                    this.remainingValues[i-1] = (totalElevation, averageGrade);
                }
            }
            
            /// <summary>
            /// Returns the entry of the point just before the first point beyond the distance.
            /// Distances before the first point give entry 0, and distances at or past the last
            /// point give the final (0, 0).
            /// </summary>
            public (float remainingElevation, float remainingAverageGrade) GetRemainingData(float distance)
            {
                for (int i = 1; i < relevantGeometry.Count; i++)
                {
                    if (relevantGeometry[i].Distance > distance)
                    {
                        return remainingValues[i-1];
                    }
                }

                return remainingValues.Last();
            }
        }

        /// <summary>
        /// Immutable snapshot handed to OnClimbStarted and OnClimbUpdate; Eta is null while
        /// CalculateEta withholds it.
        /// </summary>
        public readonly struct ClimbRemainingData
        {
            public readonly float Progress;
            public readonly float DistanceDone;
            public readonly float RemainingDistance;
            public readonly float RemainingElevation;
            public readonly float RemainingAverageGrade;
            public readonly float? Eta;

            public ClimbRemainingData(float progress, float distanceDone, float remainingDistance, float remainingElevation, float remainingAverageGrade, float? eta)
            {
                Progress = progress;
                DistanceDone = distanceDone;
                RemainingDistance = remainingDistance;
                RemainingElevation = remainingElevation;
                RemainingAverageGrade = remainingAverageGrade;
                Eta = eta;
            }
        }
    }
}
