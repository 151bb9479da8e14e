/*
 * Classifies the main ride-stat indicator kinds and maps each onto the general indicator type used
 * elsewhere in training stats.
 */
namespace Sydenor.Backend.Training.Customization
{
    public static class TrainingStatsMainIndicatorTypeExtensions
    {
        /// <summary>
        /// True only for the three 3-second-average kinds: power, power per weight and FTP.
        /// </summary>
        public static bool Is3SecAvg(this TrainingStatsMainIndicatorType type) =>
            type is TrainingStatsMainIndicatorType.Power3SecAvg
                or TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg
                or TrainingStatsMainIndicatorType.Ftp3SecAvg;

        /// <summary>
        /// Power-based indicators tint their icon with the current power zone colour.
        /// </summary>
        public static bool HasColoredIcon(this TrainingStatsMainIndicatorType type) =>
            type is TrainingStatsMainIndicatorType.Power or TrainingStatsMainIndicatorType.Power3SecAvg
                or TrainingStatsMainIndicatorType.PowerPerWeight or TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg
                or TrainingStatsMainIndicatorType.Ftp or TrainingStatsMainIndicatorType.Ftp3SecAvg;

        /// <summary>
        /// Totals (energy, distance, elevation) have no average beside them.
        /// </summary>
        public static bool HasAvgValue(this TrainingStatsMainIndicatorType type) =>
            type is not (TrainingStatsMainIndicatorType.Calories or TrainingStatsMainIndicatorType.KJ
                or TrainingStatsMainIndicatorType.Distance or TrainingStatsMainIndicatorType.Elevation);

        /// <summary>
        /// Plain power and its 3-second average keep separate base types. PowerPerWeight and Ftp
        /// fold both their forms into one base type, so PowerPerWeight3SecAvg maps to
        /// PowerPerWeight. Elevation maps to Climb, Calories to BurnedKcal and KJ to Energy. Any
        /// unlisted value gives None.
        /// </summary>
        public static TrainingStatsIndicatorType ToBaseIndicatorType(this TrainingStatsMainIndicatorType type) => type switch
        {
            TrainingStatsMainIndicatorType.Power => TrainingStatsIndicatorType.Power,
            TrainingStatsMainIndicatorType.Power3SecAvg => TrainingStatsIndicatorType.Power3SecAvg,
            TrainingStatsMainIndicatorType.PowerPerWeight or TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg => TrainingStatsIndicatorType.PowerPerWeight,
            TrainingStatsMainIndicatorType.Ftp or TrainingStatsMainIndicatorType.Ftp3SecAvg => TrainingStatsIndicatorType.Ftp,
            TrainingStatsMainIndicatorType.HeartRate => TrainingStatsIndicatorType.HeartRate,
            TrainingStatsMainIndicatorType.Cadence => TrainingStatsIndicatorType.Cadence,
            TrainingStatsMainIndicatorType.Speed => TrainingStatsIndicatorType.Speed,
            TrainingStatsMainIndicatorType.Distance => TrainingStatsIndicatorType.Distance,
            TrainingStatsMainIndicatorType.Elevation => TrainingStatsIndicatorType.Climb,
            TrainingStatsMainIndicatorType.Calories => TrainingStatsIndicatorType.BurnedKcal,
            TrainingStatsMainIndicatorType.KJ => TrainingStatsIndicatorType.Energy,
            _ => TrainingStatsIndicatorType.None
        };
    }
}
