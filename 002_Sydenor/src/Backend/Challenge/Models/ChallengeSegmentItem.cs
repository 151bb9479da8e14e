/*
 * Converts a raw or contract segment into a display segment. Each constructor sets the type,
 * finish flag, unit and target, then clamps the value. It then runs every TryParse step, and each
 * step acts only when the segment type matches. The Distance step rewrites Value, TargetValue and
 * Unit into formatted metric figures. GetProgress and GetProgressParts read those rewritten
 * fields.
 */
using System;
using System.Globalization;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Challenge.Models
{
    public class ChallengeSegmentItem
    {
        /// <summary>
        /// Units matched against Unit in GetProgressParts to choose distance or climb formatting.
        /// </summary>
        public const string Kilometers = "km";
        public const string Meters = "m";

        public ChallengeSegmentItem(ChallengeSegment segment)
        {
            if (segment is null)
            {
                throw new ArgumentNullException("ChallengeSegmentItem cannot be created because segment is null.");
            }

            this.Finished = segment.Completed;
            this.SegmentType = segment.Type;
            this.Unit = segment.Unit;
            this.TargetValue = segment.Target.GetValueOrDefault();
            // Value is clamped to [0, TargetValue]: 1500 against 1000 gives 1000, −3 gives 0, and
            // a null target gives 0. A negative target makes Math.Clamp throw ArgumentException.
            this.Value = Math.Clamp(segment.Value.GetValueOrDefault(), 0, this.TargetValue);

            // The calls must follow the assignments above, since each step checks SegmentType and
            // the Distance and Time steps clamp against TargetValue.
            this.TryParseRoute(segment.RouteId);
            this.TryParseWorkout(segment.WorkoutId);
            this.TryParseDistance(segment.Value);
            this.TryParseTime(segment.Value);
            this.TryParseAttribute(segment.Id);
        }

        public ChallengeSegmentItem(ChallengeContractSegmentItemData segment)
        {
            if (segment is null)
            {
                throw new ArgumentNullException("ChallengeSegmentItem cannot be created because segment is null.");
            }

            // Unknown contract segment types fall back to Attribute.
            ChallengeSegmentType segmentType = this.ConvertToSegmentType(segment);
            this.Finished = segment.IsCompleted;
            this.SegmentType = segmentType;
            this.Unit = segment.Unit;
            this.TargetValue = segment.Target.GetValueOrDefault();
            this.Value = Math.Clamp(segment.Value.GetValueOrDefault(), 0, this.TargetValue);

            // In this overload, RouteId and WorkoutId come from Target and AttributeId comes from
            // Value.
            this.TryParseRoute(segment.Target);
            this.TryParseWorkout(segment.Target);
            this.TryParseDistance(segment.Value);
            this.TryParseTime(segment.Value);
            this.TryParseAttribute(segment.Value);
        }

        private void TryParseRoute(int? routeId)
        {
            if (this.SegmentType != ChallengeSegmentType.Route)
            {
                return;
            }

            this.RouteId = routeId.GetValueOrDefault();
        }

        private void TryParseWorkout(int? workoutId)
        {
            if (this.SegmentType != ChallengeSegmentType.Workout)
            {
                return;
            }
            this.WorkoutId = workoutId.GetValueOrDefault();
        }

        /// <summary>
        /// The achieved distance is clamped, then both it and the target are formatted in metric.
        /// Each part is parsed back with commas turned into dots under the invariant culture. A
        /// failed parse leaves 0.
        /// </summary>
        private void TryParseDistance(int? segmentValue)
        {
            if (this.SegmentType != ChallengeSegmentType.Distance)
            {
                return;
            }
            this.DistanceAchieved = Math.Clamp(segmentValue.GetValueOrDefault(), 0, this.TargetValue);
            var formattedValueParts = Units.FormatDistanceParts(this.DistanceAchieved, UnitSystem.Metric, null);
            var formattedTargetParts = Units.FormatDistanceParts(this.TargetValue, UnitSystem.Metric, null);
            double.TryParse(formattedValueParts[0].Replace(',', '.'), NumberStyles.Any,
                CultureInfo.InvariantCulture, out double value);
            // If the achieved part is "800" in "m" while the target part is "5" in "km", then 800
            // becomes 0.8, so both numbers share the target's unit.
            if (formattedValueParts[1] == "m" && formattedTargetParts[1] == Kilometers)
            {
                value /= 1000;
            }
            this.DistanceAchieved = value;
            // Value now holds the formatted number, such as 0.8, instead of the raw one.
            this.Value = this.DistanceAchieved;
            double.TryParse(formattedTargetParts[0].Replace(',', '.'), NumberStyles.Any,
                CultureInfo.InvariantCulture, out double distance);
            this.TargetValue = distance;
            // Unit becomes the target's formatted unit, which decides the branch taken in
            // GetProgressParts.
            this.Unit = formattedTargetParts[1];
        }

        private void TryParseTime(int? segmentValue)
        {
            if (this.SegmentType != ChallengeSegmentType.Time)
            {
                return;
            }
            // Time keeps the raw number, clamped to [0, TargetValue].
            this.TimeAchieved = Math.Clamp(segmentValue.GetValueOrDefault(), 0, this.TargetValue);
        }

        private void TryParseAttribute(int? segmentId)
        {
            if (this.SegmentType != ChallengeSegmentType.Attribute)
            {
                return;
            }

            this.AttributeId = segmentId.GetValueOrDefault();
        }

        /// <summary>
        /// SingleDistance is mapped, but no TryParse step handles it, so only the shared fields are
        /// set for it.
        /// </summary>
        private ChallengeSegmentType ConvertToSegmentType(ChallengeContractSegmentItemData segment)
        {
            return segment.ContractSegmentType switch
            {
                ChallengeContractSegmentType.Attribute => ChallengeSegmentType.Attribute,
                ChallengeContractSegmentType.Time => ChallengeSegmentType.Time,
                ChallengeContractSegmentType.Route => ChallengeSegmentType.Route,
                ChallengeContractSegmentType.SingleDistance => ChallengeSegmentType.SingleDistance,
                ChallengeContractSegmentType.Distance => ChallengeSegmentType.Distance,
                ChallengeContractSegmentType.Workout => ChallengeSegmentType.Workout,
                _ => ChallengeSegmentType.Attribute,
            };
        }

        public ChallengeSegmentType SegmentType { get; private set; }

        public int RouteId { get; private set; }

        public int WorkoutId { get; private set; }

        public bool Finished { get; private set; }

        public int AttributeId { get; private set; }

        public string Unit { get; private set; }

        public double TargetValue { get; private set; }

        public double TimeAchieved { get; private set; }

        public double DistanceAchieved { get; private set; }

        public double Value { get; private set; }

        /// <summary>
        /// Only these three types have a progress formula in GetProgress.
        /// </summary>
        public bool IsProgressable() =>
            SegmentType is ChallengeSegmentType.Distance or ChallengeSegmentType.Time or
                ChallengeSegmentType.Attribute;

        /// <summary>
        /// Progress is the achieved amount over the target: 2.5 of 5 gives 0.5. Because of clamping
        /// it stays within 0 to 1 for a positive target. A zero target gives NaN. Other types
        /// return 0.
        /// </summary>
        public float GetProgress()
        {
            switch (SegmentType)
            {
                case ChallengeSegmentType.Distance:
                    return (float)(DistanceAchieved / TargetValue);

                case ChallengeSegmentType.Time:
                    return (float)(TimeAchieved / TargetValue);

                case ChallengeSegmentType.Attribute:
                    return (float)(Value / TargetValue);

                default:
                    return 0.0f;
            }
        }

        /// <summary>
        /// Checks run in order: a "km" unit, then an "m" unit, then the Time type, then plain
        /// numbers. A Time segment whose Unit is "km" or "m" therefore takes a distance branch.
        /// </summary>
        public (string TargetValue, string Value, string Unit) GetProgressParts(UnitSystem unitSystem)
        {
            if (Kilometers.Equals(Unit))
            {
                // Values are scaled back to meters for the formatter, so a target of 5 km is
                // passed as 5000.
                var formatedDistance = Units.FormatDistanceParts(unitSystem, TargetValue * 1000, Value * 1000);
                return (formatedDistance[0], formatedDistance[1], formatedDistance[2]);
            }

            if (Meters.Equals(Unit))
            {
                var formatedDistance = Units.FormatClimbParts(unitSystem, TargetValue, Value);
                return (formatedDistance[0], formatedDistance[1], formatedDistance[2]);
            }

            if (this.SegmentType == ChallengeSegmentType.Time)
            {
                var timeValue = TimeFormatter.Format(this.Value, TimeFormat.Style10);
                var targetValue = TimeFormatter.Format(this.TargetValue, TimeFormat.Style10);
                // Time figures carry their own format, so the unit slot is a single space.
                return (targetValue, timeValue, " ");
            }

            // Plain numbers use the current culture's ToString.
            return (TargetValue.ToString(), Value.ToString(), Unit);
        }
    }
}
