/*
 * Tracks one rider's live run through a segment: the time is counted from the rider's training
 * time when the object is built, and the distance and climb left come from the rider's current lap
 * distance and the route's climb values.
 */
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.UI.Training.LiveSegment {
    public class ActiveLiveSegment {
        private readonly IRouteRider mainRider;
        private readonly double startTime;

        public TrainingLiveSegment Segment { get; private set; }
        public string SegmentName => Segment.Data.Name;
        public double SegmentTime => mainRider.TrainingTime - startTime;

        /// <summary>
        /// For example, with a segment Length of 1000 m, an EndDistance of 5000 m and a LapDistance
        /// of 4750 m, RemainingDistance is 250 m and progress is 1 - 250/1000 = 0.75.
        /// </summary>
        public double SegmentProgress => 1 - RemainingDistance / Segment.Length;
        public double RemainingDistance => Segment.EndDistance - mainRider.LapDistance;
        /// <summary>
        /// The route's rises (m) from the rider to the segment's end.
        /// </summary>
        public double RemainingClimb => mainRider.Route.GetClimb(Segment.EndDistance) - mainRider.Route.GetClimb(mainRider.LapDistance);

        public ActiveLiveSegment(TrainingLiveSegment segment, IRouteRider rider) {
            Segment = segment;
            mainRider = rider;
            startTime = rider.TrainingTime;
        }
    }
}
