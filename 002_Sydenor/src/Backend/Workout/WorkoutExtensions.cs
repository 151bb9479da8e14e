using Sydenor.Backend.Workout.Model;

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
    }
}
