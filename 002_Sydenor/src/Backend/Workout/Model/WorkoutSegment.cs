/*
 * Describes one workout interval: its duration, interval and phase kinds, a primary target with
 * start and end values, a secondary range, a test flag and a free-ride slope. Segments come either
 * from the response contract or from the field-by-field constructor. Duration, slope and the
 * target values can change afterwards. DeepCopy keeps Id, so copies stay linked to their original,
 * while Equals ignores Id and compares every other field, with floats matched within a small
 * tolerance.
 */
using System;
using Sydenor.Backend.Common.Interfaces;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutSegment : IEquatable<WorkoutSegment>
    {
        /// <summary>
        /// WorkoutOverview's time lookups add up these durations, so changing one shifts where
        /// every later interval starts.
        /// </summary>
        public float Duration { get; set; }
        public IntervalType IntervalType { get; }
        public PhaseType PhaseType { get; }
        public SegmentType PrimaryType { get; }
        public float PrimaryValue { get; private set; }
        public float PrimaryStartValue { get; private set; }
        public float PrimaryEndValue { get; private set; }
        public SegmentType SecondaryType { get; }
        public float SecondaryMin { get; private set; }
        public float SecondaryMax { get; private set; }
        public bool IsTestSegment { get; }
        
        /// <summary>
        /// This can be set directly at any time, unlike the target values, which change only
        /// through the Set methods.
        /// </summary>
        public float FreeRideSegmentSlopePercent { get; set; }

        /// <summary>
        /// Kept by DeepCopy, so the pieces of one interval in a modified workout share it.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public WorkoutSegment(ArApp.Bff.Model.Response.WorkoutSegment container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(
                    nameof(container),
                    "WorkoutSegment cannot be created because container is null."
                );
            }

            Duration = container.Duration;
            // The enums are cast straight from the contract's numeric values, so the contract
            // enums and the local enums must keep matching numbering.
            IntervalType = (IntervalType)container.PrimaryIntervalType;
            PhaseType = (PhaseType)container.PrimaryPhaseType;
            PrimaryType = (SegmentType)container.PrimaryType;
            PrimaryValue = container.PrimaryValue;
            PrimaryStartValue = (float)container.PrimaryStart;
            PrimaryEndValue = (float)container.PrimaryEnd;
            SecondaryType = (SegmentType)container.SecondaryType;
            SecondaryMin = container.SecondaryMin;
            SecondaryMax = container.SecondaryMax;
            IsTestSegment = container.IsTestSegment;
            FreeRideSegmentSlopePercent = (float)container.FreeRideSegmentSlopePercent;
        }

        public WorkoutSegment(float duration, IntervalType intervalType, PhaseType phaseType, SegmentType primaryType,
            float primaryValue, float primaryStartValue, float primaryEndValue, SegmentType secondaryType, float secondaryMin,
            float secondaryMax, bool isTestSegment, float freeRideSegmentSlopePercent)
        {
            // Builds a segment from explicit values, and the property initializer gives it a fresh
            // Id.
            Duration = duration;
            IntervalType = intervalType;
            PhaseType = phaseType;
            PrimaryType = primaryType;
            PrimaryValue = primaryValue;
            PrimaryStartValue = primaryStartValue;
            PrimaryEndValue = primaryEndValue;
            SecondaryType = secondaryType;
            SecondaryMin = secondaryMin;
            SecondaryMax = secondaryMax;
            IsTestSegment = isTestSegment;
            FreeRideSegmentSlopePercent = freeRideSegmentSlopePercent;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="source">Object for copy.</param>
        private WorkoutSegment(WorkoutSegment source)
        {
            // Field initializers run before the constructor body, so this overwrites the fresh
            // Guid with the source's Id.
            Id = source.Id;
            Duration = source.Duration;
            IntervalType = source.IntervalType;
            PhaseType = source.PhaseType;
            PrimaryType = source.PrimaryType;
            PrimaryValue = source.PrimaryValue;
            PrimaryStartValue = source.PrimaryStartValue;
            PrimaryEndValue = source.PrimaryEndValue;
            SecondaryType = source.SecondaryType;
            SecondaryMin = source.SecondaryMin;
            SecondaryMax = source.SecondaryMax;
            IsTestSegment = source.IsTestSegment;
            FreeRideSegmentSlopePercent = source.FreeRideSegmentSlopePercent;
        }

        public WorkoutSegment DeepCopy()
        {
            return new WorkoutSegment(this);
        }

        /// <summary>
        /// The setters change only target values; the enum kinds and the test flag stay fixed after
        /// construction, which keeps GetHashCode stable.
        /// </summary>
        public void SetPrimaryValue(float value)
        {
            PrimaryValue = value;
        }

        public void SetSecondaryValue(float min, float max)
        {
            SecondaryMin = min;
            SecondaryMax = max;
        }

        public void SetPrimaryStartEndValue(float startValue, float endValue)
        {
            PrimaryStartValue = startValue;
            PrimaryEndValue = endValue;
        }

        /// <summary>
        /// The middle of the secondary range, e.g. a cadence of 80-90 gives 85.
        /// </summary>
        public float GetSecondaryValue() => (SecondaryMin + SecondaryMax) / 2f;

        /// <summary>
        /// A skip leaves the passed intervals with no duration (see WorkoutEffortController).
        /// </summary>
        public bool IsSkipped() => Duration <= 0;

        public bool Equals(WorkoutSegment other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Floats match when they differ by less than 0.0001, so durations 60.00005 and 60 are
            // equal. Id is not compared, so separately built segments with the same values are
            // equal.
            return Math.Abs(Duration - other.Duration) < 0.0001f
                   && IntervalType == other.IntervalType
                   && PhaseType == other.PhaseType
                   && PrimaryType == other.PrimaryType
                   && Math.Abs(PrimaryValue - other.PrimaryValue) < 0.0001f
                   && Math.Abs(PrimaryStartValue - other.PrimaryStartValue) < 0.0001f 
                   && Math.Abs(PrimaryEndValue - other.PrimaryEndValue) < 0.0001f
                   && SecondaryType == other.SecondaryType
                   && Math.Abs(SecondaryMin - other.SecondaryMin) < 0.0001f
                   && Math.Abs(SecondaryMax - other.SecondaryMax) < 0.0001f
                   && IsTestSegment == other.IsTestSegment
                   && Math.Abs(FreeRideSegmentSlopePercent - other.FreeRideSegmentSlopePercent) < 0.0001f;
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

            // The class is not sealed, so requiring the exact runtime type keeps a derived segment
            // from equalling a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((WorkoutSegment)obj);
        }

        public override int GetHashCode()
        {
            // Only the get-only enum and flag fields are hashed. Under the tolerant float
            // comparison, near-equal values could hash differently, and these fields cannot change
            // while the segment sits in a set or dictionary.
            return HashCode.Combine(IntervalType, PhaseType, PrimaryType, SecondaryType, IsTestSegment);
        }
    }
}
