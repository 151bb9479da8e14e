/*
 * Represents one row of the laps table: a title, a duration, a distance and average power, heart
 * rate and cadence. One constructor computes the averages from a window of the activity
 * timeseries, using the lap's moving-time offsets as sample indices. The other takes precomputed
 * totals. A NaN average marks a metric with no data, and the Has* properties report it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryLapViewModel
    {
        public string Title { get; }
        public TimeSpan Duration { get; }
        public double DistanceInMeters { get; }
        public double AvgPower { get; }
        public double AvgHeartRate { get; }
        public double AvgCadence { get; }
        public bool HasAvgPower => !double.IsNaN(AvgPower);
        public bool HasAvgHeartRate => !double.IsNaN(AvgHeartRate);
        public bool HasAvgCadence => !double.IsNaN(AvgCadence);
        public FtpZoneInfo WorkoutSegmentZone { get; }

        /// <summary>
        /// This constructor treats each timeseries index as one second of moving time and averages
        /// the samples inside the lap's window.
        /// </summary>
        public ActivitySummaryLapViewModel(Lap lap, IReadOnlyDictionary<SydenorAttribute, IReadOnlyList<double>> timeseries, FtpZoneInfo ftpZoneInfo = null)
        {
            Title = lap.Name;
            Duration = TimeSpan.FromSeconds(lap.ElapsedTime);
            DistanceInMeters = lap.Distance;

            // Offsets are rounded away from zero, so 12.5 s maps to index 13 and 12.4 s to index
            // 12.
            var startIndex = (int)Math.Round(lap.StartOffsetMovingTime, MidpointRounding.AwayFromZero);
            var endIndex = (int)Math.Round(lap.EndOffsetMovingTime, MidpointRounding.AwayFromZero);
            AvgPower = GetWindowAverage(SydenorAttribute.Power, timeseries, startIndex, endIndex);
            // Heart rate and cadence drop zero samples before averaging, while power keeps them,
            // so coasting lowers the power average.
            AvgHeartRate = GetWindowAverage(SydenorAttribute.HeartRate, timeseries, startIndex, endIndex, true);
            AvgCadence = GetWindowAverage(SydenorAttribute.Cadence, timeseries, startIndex, endIndex, true);
            WorkoutSegmentZone = ftpZoneInfo;
        }

        /// <summary>
        /// This constructor is used for the summary row. It takes ready-made averages and never
        /// sets a workout zone.
        /// </summary>
        public ActivitySummaryLapViewModel(string title, double duration, double distance, double avgPower, double avgHeartRate, double avgCadence)
        {
            Title = title;
            Duration = TimeSpan.FromSeconds(duration);
            DistanceInMeters = distance;
            AvgPower = avgPower;
            AvgHeartRate = avgHeartRate;
            AvgCadence = avgCadence;
        }

        private static double GetWindowAverage(SydenorAttribute attr, IReadOnlyDictionary<SydenorAttribute, IReadOnlyList<double>> timeseries, int startIndex, int endIndex, bool excludeZeros = false)
        {
            if (!timeseries.TryGetValue(attr, out var attrTimeseries))
            {
                return double.NaN;
            }

            if (attrTimeseries is null || attrTimeseries.Count == 0)
            {
                return double.NaN;
            }

            // The window includes both ends. Example: start 10 and end 20 on 100 samples take 11
            // values, indices 10 to 20. An end of 120 takes the remaining 90 values from index 10
            // on. NaN samples are dropped.
            var collection = attrTimeseries.Skip(startIndex).Take(endIndex >= attrTimeseries.Count ? attrTimeseries.Count - startIndex : endIndex - startIndex + 1).Where(value => !double.IsNaN(value));
            if (excludeZeros)
            {
                collection = collection.Where(value => value > 0);
            }

            // An empty window averages to 0, not NaN, so NaN only arises when the attribute is
            // absent or its series is empty.
            return collection.DefaultIfEmpty(0).Average();
        }
    }
}
