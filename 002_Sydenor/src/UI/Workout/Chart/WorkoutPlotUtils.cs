/*
 * Draws a workout segment's power profile into a Texture2D and colours each pixel column by the
 * user's power zone. GetSubsegments splits the segment's columns into runs that share one zone.
 * DrawRampSegmentGradient paints those runs as fading filled columns through FillColumn, and
 * DrawSegmentLine paints them as a band under a line. DrawConstantSegment fills a single colour
 * with no zones. The texture changes only through SetPixel and SetPixels32, so the caller must
 * call Apply before the changes show.
 */
using Sydenor.Backend.Workout;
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
        /// One run of adjacent columns in the same zone, with StartX inclusive and EndX exclusive.
        /// The values are at its first column and at the column that closes it, which is the next
        /// run's first column or, for the final run, the last column.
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
        /// Walks each column in [startX, endX), interpolates the primary value and converts it to a
        /// whole percent of ftp. It picks the first zone whose threshold is at least that percent,
        /// or the highest zone when the percent is above every threshold, and starts a new run
        /// whenever the zone changes. For example, 5 columns at 50, 60, 70, 80 and 90 percent with
        /// thresholds 55, 75 and 120 give runs [0,1), [1,3) and [3,5). The result is empty for a
        /// null segment, for no zones, or when endX ≤ startX.
        /// </summary>
        public static List<SubsegmentData> GetSubsegments(this WorkoutSegment segment, float ftp, float weight, int startX, int endX)
        {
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
                // t is 0 at startX and exactly 1 at endX-1. A one-column segment uses divisor 1 so
                // it does not divide by zero, which gives t = 0.
                var t = (x - startX) / (float)(segmentWidth == 1 ? 1 : segmentWidth - 1);
                var value = Mathf.Lerp(segment.PrimaryStartValue, segment.PrimaryEndValue, t);
                // Thresholds are whole percent of FTP, so the value is converted as in GetSegmentZone.
                var percentage = Mathf.RoundToInt(segment.PrimaryType.ConvertWorkoutUnitsToWatts(value, weight, ftp) / ftp * 100f);

                if (currentZone == null)
                {
                    currentZone = zones.FirstOrDefault(zone => percentage <= zone.Threshold) ?? maxZone;
                }

                var newZone = zones.FirstOrDefault(zone => percentage <= zone.Threshold) ?? maxZone;
                if (newZone != currentZone)
                {
                    // Closes the previous run at x, exclusive. Its EndValue is this column's
                    // value, so adjacent runs share their boundary value.
                    subsegments.Add(new SubsegmentData(subsegmentStartX, x, currentZone.Color, subsegmentStartValue, value));

                    currentZone = newZone;
                    subsegmentStartX = x;
                    subsegmentStartValue = value;
                }

                if (x + 1 == endX)
                {
                    subsegments.Add(new SubsegmentData(subsegmentStartX, x + 1, currentZone.Color, subsegmentStartValue, value));
                }
            }

            return subsegments;
        }

        /// <summary>
        /// Makes every pixel transparent.
        /// </summary>
        public static void ClearTexture(Texture2D texture)
        {
            texture.SetPixels32(new Color32[texture.width * texture.height]);
        }

        /// <summary>
        /// Fills the columns [startX, endX) from the bottom up to topY in one colour, fading from
        /// transparent at the bottom to maxAlpha at the top; the top capThickness rows are opaque.
        /// </summary>
        public static void DrawConstantSegment(Texture2D texture, Color color, int startX, int endX, int topY,
            byte maxAlpha, int capThickness)
        {
            for (var x = startX; x < endX; x++)
            {
                FillColumn(texture, x, topY, color, maxAlpha, capThickness);
            }
        }

        /// <summary>
        /// Fills a ramp's columns [startX, endX): each column rises to its interpolated value, the
        /// higher end reaching topY, in the colour of the power zone that value falls in.
        /// </summary>
        public static void DrawRampSegmentGradient(Texture2D texture, WorkoutSegment segment, float ftp, float weight,
            int startX, int endX, int topY, byte maxAlpha)
        {
            // The larger end, floored at 1, maps to topY, and the floor keeps the division safe
            // when both ends are 0 or below. With ends 150 and 300 and topY 200, a column at 150
            // fills 100 rows.
            var maxValue = Mathf.Max(segment.PrimaryStartValue, segment.PrimaryEndValue, 1);
            foreach (var subsegment in segment.GetSubsegments(ftp, weight, startX, endX))
            {
                var width = subsegment.EndX - subsegment.StartX;
                for (var x = subsegment.StartX; x < subsegment.EndX; x++)
                {
                    var t = width <= 1 ? 0 : (x - subsegment.StartX) / (float)(width - 1);
                    var value = Mathf.Lerp(subsegment.StartValue, subsegment.EndValue, t);
                    FillColumn(texture, x, Mathf.RoundToInt(value / maxValue * topY), subsegment.Color, maxAlpha, 0);
                }
            }
        }

        /// <summary>
        /// Draws the line from (startX, startY) to (endX, endY), thickness pixels thick below it, in
        /// the colour of the power zone under each column.
        /// </summary>
        public static void DrawSegmentLine(Texture2D texture, WorkoutSegment segment, float ftp, float weight,
            int startX, int startY, int endX, int endY, int thickness)
        {
            var width = endX - startX;
            foreach (var subsegment in segment.GetSubsegments(ftp, weight, startX, endX))
            {
                for (var x = subsegment.StartX; x < subsegment.EndX; x++)
                {
                    // t spans the whole segment rather than the run, so the line stays continuous
                    // across zone changes and only its colour switches.
                    var t = width <= 1 ? 0 : (x - startX) / (float)(width - 1);
                    var y = Mathf.RoundToInt(Mathf.Lerp(startY, endY, t));
                    // Paints rows y-thickness to y-1, clamped at row 0, so the band sits just
                    // below the line. When y is 0 or below, nothing is drawn.
                    for (var row = Mathf.Max(0, y - thickness); row < y; row++)
                    {
                        texture.SetPixel(x, row, subsegment.Color);
                    }
                }
            }
        }

        /// <summary>
        /// Clamps topY to the texture height and paints rows 0 to top-1, with alpha
        /// maxAlpha/255*(y+1)/top. Rows in the top capThickness get alpha 1, and the colour's own
        /// alpha multiplies both. With top 100, maxAlpha 255 and cap 2, row 0 gets 0.01 and row 97
        /// gets 0.98. Rows 98 and 99 get 1.
        /// </summary>
        private static void FillColumn(Texture2D texture, int x, int topY, Color color, byte maxAlpha, int capThickness)
        {
            var top = Mathf.Min(topY, texture.height);
            for (var y = 0; y < top; y++)
            {
                var alpha = y >= top - capThickness ? 1f : maxAlpha / 255f * (y + 1) / top;
                texture.SetPixel(x, y, new Color(color.r, color.g, color.b, color.a * alpha));
            }
        }
    }
}
