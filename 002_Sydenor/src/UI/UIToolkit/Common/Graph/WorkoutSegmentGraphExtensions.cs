using System;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.UI.UIToolkit.Common.Graph
{
    /// <summary>Heights (W) at which workout graphs draw an interval.</summary>
    public static class WorkoutSegmentGraphExtensions
    {
        /// <summary>
        /// A free-ride or slope interval has no power target; it is drawn at half the FTP on the
        /// flat, 5 % of the FTP higher per percent of slope, between a quarter and 1.5 times the FTP.
        /// </summary>
        public static float FreeSlopeAsWatts(this WorkoutSegment segment, float ftp) =>
            ftp * Math.Clamp(0.5f + segment.FreeRideSegmentSlopePercent / 20f, 0.25f, 1.5f);

        /// <summary>The highest power the interval is drawn at: a ramp's higher end, else its target.</summary>
        public static float MaxVisualValueInWatts(this WorkoutSegment segment, float ftp, float weight)
        {
            if (segment.IntervalType == IntervalType.FreeRide)
            {
                return segment.FreeSlopeAsWatts(ftp);
            }
            var value = segment.IntervalType == IntervalType.Ramp
                ? Math.Max(segment.PrimaryStartValue, segment.PrimaryEndValue)
                : segment.PrimaryValue;
            var watts = segment.PrimaryType.ConvertWorkoutUnitsToWatts(value, weight, ftp);
            return double.IsNaN(watts) ? segment.FreeSlopeAsWatts(ftp) : (float)watts;
        }

        /// <summary>The same height in the interval's own unit (W, W/kg or % FTP).</summary>
        public static float MaxVisualValueInWorkoutUnits(this WorkoutSegment segment, float ftp, float weight) =>
            segment.PrimaryType.ConvertWattsToWorkoutUnits(segment.MaxVisualValueInWatts(ftp, weight), weight, ftp);
    }
}
