using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout.Model;
using UnityEngine;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// Workout targets come in watts, W/kg or percent of FTP (100 is the FTP); the trainer and the
    /// charts work in watts. Other units (slope, cadence) are no power: NaN.
    /// </summary>
    public static class WorkoutExtensions
    {
        public static float ConvertWorkoutUnitsToWatts(this SegmentType type, double value, double weight, double ftp) => type switch
        {
            SegmentType.Power => (float)value,
            SegmentType.PowerWeight => (float)(value * weight),
            SegmentType.Ftp => (float)(value / 100d * ftp),
            _ => float.NaN
        };

        public static float ConvertWattsToWorkoutUnits(this SegmentType type, double watts, double weight, double ftp) => type switch
        {
            SegmentType.Power => (float)watts,
            SegmentType.PowerWeight => weight > 0 ? (float)(watts / weight) : float.NaN,
            SegmentType.Ftp => ftp > 0 ? (float)(watts / ftp * 100d) : float.NaN,
            _ => float.NaN
        };

        public static UnitFormatter GetUnitFormatter(this SegmentType type) => type switch
        {
            SegmentType.Power => Units.WattsFormatter,
            SegmentType.PowerWeight => Units.WattKgFormatter,
            SegmentType.Ftp => Units.FtpFormatter,
            SegmentType.Slope => Units.SlopeFormatter,
            SegmentType.Cadence => Units.CadenceFormatter,
            _ => new UnitFormatter(global::PeldaRia.Utils.Units.Unit.One, 0)
        };

        /// <summary>
        /// The colour of the rider's power zone that holds the segment's target; a free-ride
        /// segment takes the zone of 0, and a target in no zone is white.
        /// </summary>
        public static Color GetColor(this WorkoutSegment segment, double ftp, double weight) =>
            FtpZoneInfo.GetSegmentZone(segment.IntervalType == IntervalType.FreeRide ? 0 : segment.PrimaryValue, (float)ftp, weight, segment.PrimaryType)?.Color ?? Color.white;
    }
}
