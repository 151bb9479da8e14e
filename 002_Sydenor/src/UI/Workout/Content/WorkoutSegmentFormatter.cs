/*
 * Builds display formatters for one workout segment. The primary and secondary values are shown in
 * the unit of their segment type. The primary value, or its start-to-end range, is also converted
 * to watts using the ftp and weight given at construction. Each property creates a new formatter
 * on every access.
 */
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using BffModel = ArApp.Bff.Model.Response;

namespace Sydenor.UI.Workout.Content
{
    public class WorkoutSegmentFormatter
    {
        private readonly int ftp;
        private readonly float weight;

        /// <summary>
        /// Fallback instance for a segment of 100 in FTP units, with ftp 1 and weight 1.
        /// </summary>
        public static readonly WorkoutSegmentFormatter Default = new WorkoutSegmentFormatter(
            new WorkoutSegment(new BffModel.WorkoutSegment { PrimaryType = BffModel.SegmentType.Ftp, PrimaryValue = 100.0f }), 1, 1.0f);
        public WorkoutSegment Segment { get; }

        public WorkoutSegmentFormatter(WorkoutSegment segment, int ftp, float weight)
        {
            Segment = segment;
            this.ftp = ftp;
            this.weight = weight;
        }

        public ApiBaseFormatter Primary => GetFormatter(PrimaryValue, Segment.PrimaryType);
        public ApiBaseFormatter Secondary => GetFormatter(SecondaryValue, Segment.SecondaryType);
        /// <summary>
        /// Converts the primary value from the segment's own unit to watts, whatever that unit is.
        /// </summary>
        public ApiBaseFormatter PrimaryToPower => new Power(Segment.PrimaryType.ConvertWorkoutUnitsToWatts(PrimaryValue, weight, ftp));
        /// <summary>
        /// The two ends are converted separately and passed in start-then-end order.
        /// </summary>
        public ApiBaseFormatter PrimaryRangeToPower =>
            new PowerRange(
                Segment.PrimaryType.ConvertWorkoutUnitsToWatts(Segment.PrimaryStartValue, weight, ftp),
                Segment.PrimaryType.ConvertWorkoutUnitsToWatts(Segment.PrimaryEndValue, weight, ftp)
            );

        public ApiBaseFormatter Duration => new Duration(Segment.Duration);

        private float PrimaryValue => Segment.PrimaryValue;
        private float SecondaryValue => Segment.GetSecondaryValue();

        /// <summary>
        /// Any other segment type gets a Placeholder formatter.
        /// </summary>
        private static ApiBaseFormatter GetFormatter(float value, SegmentType segmentType) =>
            segmentType switch
            {
                SegmentType.Power => new Power(value),
                SegmentType.PowerWeight => new PowerWkg(value),
                SegmentType.Ftp => new Ftp(value),
                SegmentType.Slope => new Slope(value),
                SegmentType.Cadence => new Cadence(value),
                _ => new Placeholder()
            };
    }
}
