/*
 * Holds one workout's summary data built from the response contract: identity, type, score, coins,
 * tags, partner, recommended route and the ordered list of intervals. Time lookups walk that list
 * and add up each segment's Duration in turn, so a time maps to the segment running at that
 * moment. Those lookups first require at least one interval and throw otherwise. DeepCopy and the
 * protected copy constructor give a copy whose intervals can be changed without touching the
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.Common.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutOverview : IWithId, IWithRecommendationId, IEquatable<WorkoutOverview>
    {
        /// <summary>
        /// Id.
        /// </summary>
        public int Id { get; }

        public string RecommendationId { get; }

        /// <summary>
        /// Name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Workout type.
        /// </summary>
        public WorkoutType WorkoutType { get; }

        /// <summary>
        /// Training stress score.
        /// </summary>
        public int Tss { get; }

        /// <summary>
        /// Coins for completion.
        /// </summary>
        public int CoinsForCompletion { get; }

        /// <summary>
        /// Total workout duration.
        /// </summary>
        public float Duration { get; }

        /// <summary>
        /// Collection of workout tags.
        /// </summary>
        public IReadOnlyList<WorkoutTagViewModel> Tags { get; }

        /// <summary>
        /// Partner view model.
        /// </summary>
        public PartnerContractData Partner { get; }

        /// <summary>
        /// Collection of workout intervals.
        /// </summary>
        public List<WorkoutSegment> Intervals { get; }

        /// <summary>
        /// Recommended route overview.
        /// </summary>
        public RouteOverview RecommendedRouteOverview { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">Workout contract data.</param>
        public WorkoutOverview(WorkoutContractData container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container), "WorkoutOverview cannot be created because container is null.");

            Id = container.Id;
            Name = container.Name;
            WorkoutType = (WorkoutType)container.WorkoutType;
            Tss = container.Tss;
            
            // The route overview is optional, and a missing one stays null rather than falling
            // back to a default.
            RecommendedRouteOverview = container.RecommendedRouteOverview == null ? null : new RouteOverview(container.RecommendedRouteOverview);
            
            CoinsForCompletion = container.CoinsForCompletion;
            Duration = (float)container.Duration;
            Tags = container.Tags?.Select(tag => new WorkoutTagViewModel(tag.Slug, tag.Name)).ToList();
            Intervals = container.Intervals?.Select(s => new WorkoutSegment(s)).ToList();
            // Only the first partner is kept, and a null or empty partner list leaves Partner
            // null.
            Partner = container.Partners?.FirstOrDefault();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="source">Source object.</param>
        protected WorkoutOverview(WorkoutOverview source)
        {
            Id = source.Id;
            RecommendationId = source.RecommendationId;
            Name = source.Name;
            WorkoutType = source.WorkoutType;
            Tss = source.Tss;
            RecommendedRouteOverview = source.RecommendedRouteOverview;
            CoinsForCompletion = source.CoinsForCompletion;
            Duration = source.Duration;
            Tags = source.Tags;
            // Each segment is copied so that later changes to the copy leave the source intact,
            // and null entries stay null. Tags, the route overview and the partner are shared by
            // reference.
            Intervals = source.Intervals != null
                ? new List<WorkoutSegment>(
                    source.Intervals.Select(s => s?.DeepCopy())
                )
                : null;
            Partner = source.Partner;
        }

        public WorkoutOverview DeepCopy()
        {
            return new WorkoutOverview(this);
        }
        
        /// <summary>
        /// Both the 20-minute test and the ramp test count as FTP tests, and IsRampTest tells the
        /// two apart.
        /// </summary>
        public bool IsFtpTest => WorkoutType is WorkoutType.FtpTest20Minutes or WorkoutType.RampTest;
        
        public bool IsRampTest => WorkoutType is WorkoutType.RampTest;

        public SegmentType WorkoutSegmentsType
        {
            get
            {
                // The first interval's primary type stands for the whole workout, with no check
                // that later intervals share it.
                if(!Intervals.IsNullOrEmpty())
                    return Intervals[0].PrimaryType;
                return SegmentType.None;
            }
        }

        public WorkoutSegment GetInterval(double time)
        {
            // For a non-empty list GetIntervalIndex returns only valid indices, so this indexing
            // cannot fail once its check passes.
            var index = GetIntervalIndex(time);
            return Intervals[index];
        }

        public int GetIntervalIndex(double time)
        {
            CheckWorkout();
            
            if (time < 0)
                return 0;
            
            var segmentEndTime = 0f;
            for (var i = 0; i < Intervals.Count; i++)
            {
                var segment = Intervals[i];
                segmentEndTime += segment.Duration;
                // A time equal to a segment's end belongs to that segment, not the next. With
                // durations 60, 120 and 30, time 60 gives index 0 and time 90 gives index 1 (end
                // 180). A zero-length segment that follows another is never chosen at their shared
                // boundary.
                if (segmentEndTime >= time)
                    return i;
            }
            
            // Times past the total fall through to here; with durations 60, 120 and 30, time 300
            // is past 210 and gives index 2.
            return Intervals.Count - 1;
        }
        
        public WorkoutSegment GetMaximumInterval(Func<WorkoutSegment, float> valueFunc)
        {
            // Delegates to the list extension with the given metric, for example s =>
            // s.PrimaryValue. Unlike the time lookups, it does not run CheckWorkout first.
            return Intervals.GetMaximumSegment(valueFunc);
        }
        
        public WorkoutSegment GetMinimumInterval(Func<WorkoutSegment, float> valueFunc)
        {
            return Intervals.GetMinimumSegment(valueFunc);
        }

        public bool Equals(WorkoutOverview other)
        {
            if (other == null) 
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The recommended route overview and the partner are left out, so two overviews that
            // differ only there are equal. Duration is compared exactly.
            return Id == other.Id
                   && RecommendationId == other.RecommendationId
                   && Name == other.Name
                   && WorkoutType == other.WorkoutType
                   && Tss == other.Tss
                   && CoinsForCompletion == other.CoinsForCompletion
                   && Duration == other.Duration
                   && Tags.NullableSequenceEqual(other.Tags)
                   && Intervals.NullableSequenceEqual(other.Intervals);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) 
                return false;
            if (ReferenceEquals(this, obj)) 
                return true;
            // Requiring the same runtime type stops a WorkoutDetail from equalling a plain
            // WorkoutOverview through object.Equals, although the typed Equals above compares only
            // these base fields.
            if (obj.GetType() != GetType())
                return false;
            
            return Equals((WorkoutOverview)obj);
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(Id);
            hashCode.Add(RecommendationId);
            hashCode.Add(Name);
            hashCode.Add(WorkoutType);
            hashCode.Add(Tss);
            hashCode.Add(CoinsForCompletion);
            hashCode.Add(Duration);
            // Tags and Intervals contribute only their counts, so two equal overviews with
            // separate lists hash alike.
            hashCode.Add(Tags?.Count);
            hashCode.Add(Intervals?.Count);
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// This shared guard throws ArgumentException when the interval list is null or empty.
        /// </summary>
        private void CheckWorkout()
        {
            if (Intervals == null || Intervals.Count == 0)
                throw new ArgumentException("Workout must contain at least one segment.");
        }

        private double GetSegmentStartTime(int index)
        {
            CheckWorkout();
            
            if (index < 0 || index >= Intervals.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            
            // Sums the durations before index: with durations 60, 120 and 30, index 2 starts at
            // 180.
            var t0 = 0f;
            for (var i = 0; i < index; i++)
            {
                var segment = Intervals[i];
                t0 += segment.Duration;
            }
            return t0;
        }
    }
}
