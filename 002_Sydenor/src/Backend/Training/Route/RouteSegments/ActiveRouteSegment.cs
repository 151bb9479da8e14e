/*
 * Tracks the segment the main rider is currently on. The constructor snapshots the training's
 * total time and the rider's climb. Each property then derives elapsed time, remaining distance,
 * progress and remaining climb live from those baselines, the rider's current state and the
 * segment's fixed data.
 */
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training.Route.RouteSegments
{
    public class ActiveRouteSegment
    {
        private readonly RouteRider mainRider;
        private readonly RouteTraining training;
        /// <summary>
        /// Baselines taken at construction, so elapsed time and climb count only from the moment
        /// this object is created.
        /// </summary>
        private readonly double initialTime;
        private readonly double initialClimb;

        public string SegmentId => Segment.Id;
        public ArApp.Bff.Model.Response.RouteSegmentType SegmentType => Segment.Type;
        public string ClimbCategory => Segment.ClimbCategory;
        public string SegmentName => Segment.Name;
        public double SegmentTime => training.TotalTime - initialTime;
        /// <summary>
        /// Fraction covered, derived from the remaining distance. For a 2000 m segment ending at
        /// 5000 m with the rider at lap distance 4000 m, this is 1 - 1000/2000 = 0.5.
        /// </summary>
        public double SegmentProgress => 1d - RemainingDistance / Segment.DistanceMeters;
        public double RemainingDistance => Segment.EndPointDistanceMeters - mainRider.LapDistance;
        public double RemainingClimb => Segment.ElevationMeters - (mainRider.Climb - initialClimb);

        private RouteSegment Segment { get; }

        public ActiveRouteSegment(RouteSegment segment, RouteTraining training)
        {
            this.Segment = segment;
            this.mainRider = training.MainRider;
            this.training = training;
            this.initialTime = training.TotalTime;
            this.initialClimb = mainRider.Climb;
        }
    }
}
