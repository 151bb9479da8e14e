using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.User.Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public static class WorkoutPlotUtils
    {
        /// <summary>
        /// One run of chart columns whose interpolated values fall in the same power zone.
        /// </summary>
        public class SubsegmentData
        {
            public int StartX { get; }
            public int EndX { get; }
            public Color Color { get; }
            public float StartValue { get; }
            public float EndValue { get; }
            public SubsegmentData(int startX, int endX, Color color, float startValue, float endValue)
            {
                StartX = startX;
                EndX = endX;
                Color = color;
                StartValue = startValue;
                EndValue = endValue;
            }
        }

        /// <summary>
        /// Splits the pixel columns [startX, endX) into runs of one zone colour; returns an empty
        /// list when there is no segment or no zones.
        /// </summary>
        public static List<SubsegmentData> GetSubsegments(this WorkoutSegment segment, float ftp, float weight, int startX, int endX)
        {
            // Zones are sorted by threshold so the first zone at or above a value is its zone.
            var zones = FtpZoneInfo.GetAllUserPowerZoneItems()?.Select(item => new FtpZoneInfo(item)).OrderBy(zone => zone.Threshold).ToList();
            if (segment == null || zones == null || zones.Count == 0)
            {
                return new List<SubsegmentData>();
            }

            var subsegments = new List<SubsegmentData>();
            var subsegmentStartX = startX;
            var subsegmentStartValue = segment.PrimaryStartValue;
            var segmentWidth = endX - startX;

            FtpZoneInfo currentZone = null;
            var maxZone = zones.Last();

            for (var x = startX; x < endX; x++)
            {
                // Maps the first column to t=0 and the last to t=1, e.g. width 5 gives t of 0,
                // 0.25, 0.5, 0.75, 1; width 1 avoids dividing by zero.
                var t = (x - startX) / (float)(segmentWidth == 1 ? 1 : segmentWidth - 1);
                var value = Mathf.Lerp(segment.PrimaryStartValue, segment.PrimaryEndValue, t);

                if (currentZone == null)
                {
                    // Values above every threshold belong to the highest zone.
                    currentZone = zones.FirstOrDefault(zone => value <= zone.Threshold) ?? maxZone;
                }

                var newZone = zones.FirstOrDefault(zone => value <= zone.Threshold) ?? maxZone;
                if (newZone != currentZone)
                {
                    // The finished run ends at the column where the new zone starts, so
                    // neighbouring runs share that column as a boundary.
                    subsegments.Add(new SubsegmentData(subsegmentStartX, x, currentZone.Color, subsegmentStartValue, value));

                    currentZone = newZone;
                    subsegmentStartX = x;
                    subsegmentStartValue = value;
                }

                // The last column closes the current run at endX; when startX >= endX the loop
                // never runs and no runs are returned.
                if (x + 1 == endX)
                {
                    subsegments.Add(new SubsegmentData(subsegmentStartX, x + 1, currentZone.Color, subsegmentStartValue, value));
                }
            }

            return subsegments;
        }

    }
}
