/*
 * Holds one rider's time on a segment next to their personal record and the best time. Two results
 * are equal when their SegmentId matches, whatever their times are, and results sort by time with
 * NaN times, which mark invalid results, placed last.
 */
using System;
using Sydenor.Backend.User;

namespace Sydenor.UI.Training.LiveSegment {
    public class LiveSegmentResult : IEquatable<LiveSegmentResult>, IComparable<LiveSegmentResult> {
        public long SegmentId { get; set; }
        public string Name { get; set; }
        public double LengthMeters { get; set; }
        public int AscentMeters { get; set; }
        public double AverageGrade { get; set; }
        public double Time { get; set; }
        
        public double TimePr { get; set; }
        public double TimeBest { get; set; }

        public UserGender RiderGender { get; set; }
        
        /// <summary>
        /// If TimePr or TimeBest is NaN the comparison is false, so a missing reference time never
        /// counts as beaten.
        /// </summary>
        public bool OvercomePr => Time - TimePr < 0;
        public bool OvercomeBest => Time - TimeBest < 0;
        public bool IsValid => !double.IsNaN(Time);

        public bool Equals(LiveSegmentResult other) {
            if (ReferenceEquals(null, other)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return SegmentId == other.SegmentId;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            return obj.GetType() == GetType() && Equals((LiveSegmentResult)obj);
        }

        /// <summary>
        /// Hashes only SegmentId so that it agrees with Equals.
        /// </summary>
        public override int GetHashCode() {
            return SegmentId.GetHashCode();
        }

        public int CompareTo(LiveSegmentResult other) {
            // A null other is treated like a NaN time, so valid results come before both.
            if (double.IsNaN(Time) && (other == null || double.IsNaN(other.Time))) {
                return 0;
            }
            if (double.IsNaN(Time)) {
                return 1;
            }
            if (other == null || double.IsNaN(other.Time)) {
                return -1;
            }

            return Time.CompareTo(other.Time);
        }
    }
}
