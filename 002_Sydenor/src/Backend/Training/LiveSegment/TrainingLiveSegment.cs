/*
 * Places a live segment on the training's distance axis and classifies distances against it.
 * Equality and hashing follow only the segment id in Data.
 */
using System;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.Backend.Training.LiveSegment
{
    public class TrainingLiveSegment
    {
        public LiveSegmentItem Data { get; set; }

        public double StartDistance { get; set; }

        public double EndDistance { get; set; }

        /// <summary>
        /// Length comes from Data, not from EndDistance minus StartDistance.
        /// </summary>
        public double Length => Data.Length;

        public bool Contains(double distance) =>
            GetPosition(distance) == 0;
        
        
        /// <summary>
        /// Returns -1 at or before StartDistance, 1 at or past EndDistance, and 0 strictly between.
        /// With start 100 and end 200, the values 100, 150 and 200 give -1, 0 and 1, so Contains
        /// excludes both ends.
        /// </summary>
        public int GetPosition(double distance)
        {
            if (distance <= StartDistance)
            {
                return -1;
            }

            if (distance >= EndDistance)
            {
                return 1;
            }

            return 0;
        }
        
        
        
        protected bool Equals(TrainingLiveSegment other)
        {
            // Two instances whose Data are both null compare equal, which matches the hash of 0
            // for them.
            return object.Equals(Data?.SegmentId, other.Data?.SegmentId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((TrainingLiveSegment) obj);
        }

        public override int GetHashCode()
        {
            return Data?.SegmentId.GetHashCode() ?? 0;
        }
    }
}
