/*
 * Builds the laps table of an activity summary: a summary row from the activity's totals and
 * stats, plus one row per lap. A trailing lap is added when the recorded laps stop short of the
 * ride's end. FTP test activities are capped at a fixed number of laps. With a workout, rows are
 * paired with workout intervals to show the training zone of each segment.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryLapsViewModel
    {
        private const int MaxLapsToShow = 100;

        public ActivitySummaryLapViewModel Summary { get; }
        public IReadOnlyList<ActivitySummaryLapViewModel> Laps { get; }

        public ActivitySummaryLapsViewModel(ITrainingActivity activity, WorkoutDetail workout = null)
        {
            // The copy lets a trailing lap be appended without changing the activity's own lap
            // sequence.
            var laps = activity.Laps.ToList();
            var timeseriesStats = activity.TimeseriesStats;

            // At least one lap is required, because Last throws on an empty sequence.
            var lastLap = laps.Last();
            // The summary row uses whole-activity averages from the stats, not a timeseries
            // window.
            Summary = new ActivitySummaryLapViewModel(I18n.Get("ActivitySummaryLapsSummaryTitle"),
                                                      activity.ElapsedTimeInSeconds,
                                                      activity.ElapsedDistanceInMeters,
                                                      timeseriesStats.TryGetValue(SydenorAttribute.Power, out var powerStats) ? powerStats.Avg : double.NaN,
                                                      timeseriesStats.TryGetValue(SydenorAttribute.HeartRate, out var heartRateStats) ? heartRateStats.Avg : double.NaN,
                                                      timeseriesStats.TryGetValue(SydenorAttribute.Cadence, out var cadenceStats) ? cadenceStats.Avg : double.NaN);

            // A trailing lap is added only when both distance and time differ by more than 0.1.
            // Example: 10,250 m against a last lap ending at 10,000 m, and 1,800 s against 1,700
            // s, add "Lap N+1" covering the remainder. A distance gap alone adds nothing.
            var difference = activity.ElapsedDistanceInMeters - lastLap.EndDistance;
            if (global::System.Math.Abs(difference) > 0.1f && global::System.Math.Abs(activity.ElapsedTimeInSeconds - lastLap.EndOffsetElapsedTime) > 0.1f)
            {
                laps.Add(new Training.Lap($"Lap {laps.Count + 1}", lastLap.EndOffsetMovingTime, lastLap.EndOffsetElapsedTime, activity.MovingTimeInSeconds, activity.ElapsedTimeInSeconds, lastLap.EndDistance, activity.ElapsedDistanceInMeters));
            }

            IEnumerable<Training.Lap> limitedLaps = laps;
            // Only FTP test activities are limited to MaxLapsToShow. All other types show every
            // lap.
            switch (activity.ActivityType)
            {
                case ActivityTrainingType.WorkoutFtpTest:
                    limitedLaps = laps.Take(MaxLapsToShow);
                    break;
            }

            var limitedLapsList = limitedLaps.ToList();
            var userWeight = activity.UserSnapshot.WeightInKg;
            var userFtp = (float)activity.UserSnapshot.Ftp;
            // With a workout, lap index i is matched to workout interval i; laps beyond the last
            // interval get no zone.
            Laps = workout == null ? SetLapsForRouteRide(limitedLapsList, activity) : SetLapsForWorkoutRide(limitedLapsList, activity, workout, userWeight, userFtp);
        }

        private static List<ActivitySummaryLapViewModel> SetLapsForRouteRide(IEnumerable<Training.Lap> laps, ITrainingActivity activity)
        {
            return laps.Select(lap => new ActivitySummaryLapViewModel(lap, activity.Timeseries)).ToList();
        }

        private static List<ActivitySummaryLapViewModel> SetLapsForWorkoutRide(IEnumerable<Training.Lap> laps, ITrainingActivity activity, WorkoutDetail workout, double weight, float ftp)
        {
            return laps.Select((lap, index) =>
            {
                if (index >= workout.Intervals.Count())
                {
                    return new ActivitySummaryLapViewModel(lap, activity.Timeseries);
                }

                var workoutSegment = workout.Intervals[index];
                // Ramp intervals get no zone. Other intervals derive a zone from the interval's
                // primary value and type, the user's FTP and weight.
                var segmentZone = workoutSegment.IntervalType == IntervalType.Ramp ? null : FtpZoneInfo.GetSegmentZone(workoutSegment.PrimaryValue, ftp, weight, workoutSegment.PrimaryType);
                return new ActivitySummaryLapViewModel(lap, activity.Timeseries, segmentZone);
            }).ToList();
        }
    }
}
