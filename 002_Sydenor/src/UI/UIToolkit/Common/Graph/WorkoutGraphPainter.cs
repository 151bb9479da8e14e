using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.UIToolkit.Common.Graph;
using Sydenor.UI.UIToolkit.Training.WorkoutProgress;
using Sydenor.UI.Workout.Chart;
using UnityEngine;
using UnityEngine.UIElements;
using Color = UnityEngine.Color;

namespace Sydenor.UI.UIToolkit.Common.Graph
{
public static class WorkoutGraphPainter
{

    /// <summary>
    /// Draws the workout profile using the provided mesh generation context and returns a function to calculate the Y coordinate for a given time.
    /// </summary>
    /// <param name="mgc">The mesh generation context used for drawing the workout profile.</param>
    /// <param name="workout">The workout overview containing the intervals and duration.</param>
    /// <param name="weight">The weight per watt for calculating the Y coordinate.</param>
    /// <param name="ftp">The functional threshold power for calculating the Y coordinate.</param>
    /// <returns>A function that takes a time value and returns the corresponding Y coordinate.</returns>
    public static Func<float, Vector2> DrawWorkoutProfile(
        MeshGenerationContext mgc,
        WorkoutOverview workout,
        float weight,
        float ftp)
    {
        var workoutMaxPower = workout.Intervals.Max(x => x.MaxVisualValueInWatts(ftp, weight));
        return DrawWorkoutProfile(mgc, workout, weight, ftp, workoutMaxPower);
    }

    /// <summary>
    /// Draws the workout profile using the provided mesh generation context and returns a function to calculate the Y coordinate for a given time.
    /// </summary>
    /// <param name="mgc">The mesh generation context used for drawing the workout profile.</param>
    /// <param name="workout">The workout overview containing the intervals and duration.</param>
    /// <param name="weight">The weight per watt for calculating the Y coordinate.</param>
    /// <param name="ftp">The functional threshold power for calculating the Y coordinate.</param>
    /// <param name="workoutMaxPower">If you want to draw ratio-scalded segments you need to provide max power value for all segments (you can get via "workout.Intervals.Max(x => x.MaxVisualValueInWatts(ftp, weight))")</param>
    /// <returns>A function that takes a time value and returns the corresponding Y coordinate.</returns>
    public static Func<float, Vector2> DrawWorkoutProfile(
        MeshGenerationContext mgc,
        WorkoutOverview workout,
        float weight,
        float ftp,
        float workoutMaxPower)
    {
        return DrawWorkoutProfile(mgc, workout.Intervals, workout.Duration, weight, ftp, workoutMaxPower);
    }

    public static void DrawWorkoutSegment(
        MeshGenerationContext mgc,
        WorkoutSegment segment,
        float weight,
        float ftp,
        float workoutMaxPower,
        float? topColorAlpha = null)
    {
        DrawWorkoutProfile(mgc, new List<WorkoutSegment> { segment }, segment.Duration, weight, ftp, workoutMaxPower, topColorAlpha);
    }
    
    public static Func<float, Vector2> DrawWorkoutProfile(
        MeshGenerationContext mgc,
        IReadOnlyList<WorkoutSegment> intervals,
        float duration,
        float weight,
        float ftp,
        float workoutMaxPower,
        float? topColorAlpha = null)
    {
        var rect = mgc.visualElement.contentRect;
       
        var data = PrepareRenderData(intervals, duration, weight, ftp);
        
        // Draw each segment as a rectangle
        var timeOffset = 0f;
        var segmentDrawData = new List<(Rect Rect, Color Color, float YStartRatio, float YEndRatio)>();
        // Each segment's rect is as tall as its higher end value, scaled by workoutMaxPower. The
        // start and end ratios then slope the top edge inside that rect.
        foreach (var (relDuration, topStartValue, topEndValue, segmentColor) in data)
        {
            var topValue = Mathf.Max(topStartValue, topEndValue);
            // For example, a 200 W top with 400 W max in a 100 px high rect gives a 50 px tall
            // rect.
            var heightRatio = topValue / workoutMaxPower * rect.height;
            segmentDrawData.Add((
                new Rect(timeOffset*rect.width, rect.height - heightRatio, relDuration * rect.width, heightRatio),
                segmentColor,
                topValue == 0 ? 0 : topStartValue / topValue,
                topValue == 0 ? 0 : topEndValue / topValue));

            timeOffset += relDuration;
        }
        
        var segmentCount = segmentDrawData.Count;
        var topAlpha = topColorAlpha ?? 0.4f;
        (Color Top, Color Bottom) ClrPair(Color c)
        {
            return (new Color(c.r, c.g, c.b, topAlpha), new Color(c.r, c.g, c.b, 0));
        }


        // Generate vertices for ramps
        var vertices = new Vertex[segmentCount *4];
        for (var i = 0; i < segmentCount; i++)
        {
            var (segmentRect, color, yStartRatio, yEndRatio) = segmentDrawData[i];
            var clrs =  ClrPair(color);
            vertices[i] = new Vertex { position = TopLeft(segmentRect, yStartRatio), tint = clrs.Top};
            vertices[i + segmentCount] = new Vertex { position = BottomLeft(segmentRect), tint = clrs.Bottom};
            vertices[i + segmentCount*2] = new Vertex { position = TopRight(segmentRect, yEndRatio), tint = clrs.Top};
            vertices[i + segmentCount*3] = new Vertex { position = BottomRight(segmentRect), tint = clrs.Bottom };
        }

        var indices = new ushort[segmentCount*6];
        // Two triangles per segment: (TL, BR, BL) and (TL, TR, BR). Indices are ushort, so the
        // vertex count must stay within ushort range.
        for (ushort i = 0; i < segmentCount; i++)
        {
            indices[i * 6] = i;
            indices[i * 6 + 1] = (ushort)(i + (segmentCount*3));
            indices[i * 6 + 2] = (ushort)(i + segmentCount);
            indices[i * 6 + 3] = i;
            indices[i * 6 + 4] = (ushort)(i + segmentCount*2);
            indices[i * 6 + 5] = (ushort)(i + (segmentCount*3));
        }
        
        var vertexData = mgc.Allocate(vertices.Length, indices.Length);

        vertexData.SetAllVertices(vertices);
        vertexData.SetAllIndices(indices);

        var painter2D = mgc.painter2D;
        painter2D.lineWidth = 4;
        painter2D.lineJoin = LineJoin.Miter;
        // Draw top border with color gradient
        for (var i = 0; i < segmentCount; i++)
        {
            var (segmentRect, color, yStartRatio, yEndRatio) = segmentDrawData[i];
            painter2D.strokeColor = color;
            painter2D.BeginPath();
            painter2D.MoveTo(TopLeft(segmentRect, yStartRatio));
            painter2D.LineTo(TopRight(segmentRect, yEndRatio));
            painter2D.Stroke();
        }
        
        // Maps a time to the point on the profile's top edge, linearly interpolated within the
        // segment that contains it.
        Vector2 Calc(float time)
        {
            // Convert time to relative duration
            var relDuration = time / duration;
            
            // Find the interval containing this relative duration
            int intervalIndex = 0;
            float intervalStart = 0f;
            float intervalEnd = data[intervalIndex].RelDuration;
            
            // Times past the end stay in the last segment, where the relative position goes above
            // 1 and Lerp clamps it.
            while (relDuration > intervalEnd && intervalIndex < data.Length - 1)
            {
                intervalIndex++;
                intervalStart = intervalEnd;
                intervalEnd += data[intervalIndex].RelDuration;
            }
            
            // Calculate relative position within the interval (0 to 1)
            float intervalRelativePosition = (relDuration - intervalStart) / (intervalEnd - intervalStart);
            
            // Calculate y position by interpolating between the interval's start and end values
            var (segmentRect, _, yStartRatio, yEndRatio) = segmentDrawData[intervalIndex];
            float yRatio = Mathf.Lerp(yStartRatio, yEndRatio, intervalRelativePosition);
            float yPosition = segmentRect.yMin + segmentRect.height * (1 - yRatio);
            
            // Return Vector2 with x as time and y as the calculated position
            return new Vector2(relDuration * rect.width, Mathf.Min(yPosition));
        }
        return Calc;

        static Vector3 TopLeft(Rect segmentRect, float relStart)
        {
            return new Vector3(segmentRect.xMin, segmentRect.yMin + segmentRect.height * (1 - relStart), Vertex.nearZ);
        }

        static Vector3 TopRight(Rect segmentRect, float relEnd)
        {
            return new Vector3(segmentRect.xMax, segmentRect.yMin + segmentRect.height * (1 - relEnd), Vertex.nearZ);
        }
        
        static Vector3 BottomLeft(Rect segmentRect)
        {
            return new Vector3(segmentRect.xMin, segmentRect.yMax, Vertex.nearZ);
        }
        
        static Vector3 BottomRight(Rect segmentRect)
        {
            return new Vector3(segmentRect.xMax, segmentRect.yMax, Vertex.nearZ);
        }
    }

    private static (float RelDuration, float TopStartValue, float TopEndValue, Color TopColor)[] PrepareRenderData(IReadOnlyList<WorkoutSegment> intervals, float duration,
        float weight, float ftp)
    {
        var data = new List<(float RelDuration, float TopStartValue, float TopEndValue, Color TopColor)>();

        foreach (var interval in intervals)
        {
            if (interval.IntervalType == IntervalType.Ramp)
            {
                // Split ramp into a fixed number of sub-steps
                var subsegmentCount = 50;
                var subsegments = interval.GetSubsegments(ftp, weight, 0, subsegmentCount);

                foreach (var sub in subsegments)
                {
                    var topStartValue = WorkoutExtensions.ConvertWorkoutUnitsToWatts(interval.PrimaryType, sub.StartValue, weight, ftp);
                    var topEndValue = WorkoutExtensions.ConvertWorkoutUnitsToWatts(interval.PrimaryType, sub.EndValue, weight, ftp);
                    
                    // The division by subsegmentCount implies that StartX and EndX count sub-steps
                    // from 0 to subsegmentCount, so each sub-step takes its share of the interval
                    // duration.
                    var subDuration = interval.Duration * (sub.EndX - sub.StartX) / subsegmentCount;
                    var relDuration = subDuration / duration;

                    data.Add((relDuration, topStartValue, topEndValue, sub.Color));
                }
            }else if (interval.IntervalType == IntervalType.FreeRide)
            {
                // Free-ride intervals are drawn flat at FreeSlopeAsWatts, coloured with the zone
                // for value 0.
                data.Add((interval.Duration / duration, 
                    interval.FreeSlopeAsWatts(ftp),
                    interval.FreeSlopeAsWatts(ftp),
                    FtpZoneInfo.GetSegmentZone(0,  ftp, weight, interval.PrimaryType).Color));
            }
            else
            {
                data.Add((interval.Duration / duration, 
                    WorkoutExtensions.ConvertWorkoutUnitsToWatts(interval.PrimaryType, interval.PrimaryValue, weight, ftp),
                    WorkoutExtensions.ConvertWorkoutUnitsToWatts(interval.PrimaryType, interval.PrimaryValue, weight, ftp),
                    FtpZoneInfo.GetSegmentZone(interval.PrimaryValue, ftp, weight, interval.PrimaryType).Color));
            }
        }

        return data.ToArray();
    }

    /// <summary>
    /// Reduces data samples by grouping them into time windows. 
    /// For each group, samples the middle point to maintain a more linear representation of the data.
    /// Handles NaN values properly to prevent incorrect min/max calculations.
    /// </summary>
    /// <param name="source">List of input data points</param>
    /// <param name="minTimeSpan">The minimum time span (in seconds) within which data points should be downsampled</param>
    /// <returns>A more compact list that preserves the general shape of the original data</returns>
    public static List<Vector2> DownsampleEffortData(List<Vector2> source, float minTimeSpan)
    {
        // No downsampling needed if:
        if (source.Count < 20 ||                                        // - Too few data points
            source.Last().x < minTimeSpan * 4 ||                        // - Very short time-span
            source.Count / (source.Last().x - source.First().x) > minTimeSpan * 0.9f) // - High data point density
        {
            return source;
        }

        // samples collects the non-NaN points of the current time window; range is the output, and
        // it always keeps the first point.
        var samples = new List<Vector2>();
        var range = new List<Vector2> { source[0] };
        float timeGroupStart = 0;

        // Group and downsample data points based on time proximity
        for (var i = 1; i < source.Count; i++)
        {
            var p = source[i];
            // A valid point inside the window, which starts at the last emitted point, is only
            // collected here. Any other point closes the window.
            if (!float.IsNaN(p.y) && p.x - timeGroupStart <= minTimeSpan)
            {
                samples.Add(p);
                continue;
            }

            switch (samples.Count)
            {
                case 0:
                    break;
                case 1:
                    range.Add(samples[0]);
                    break;
                default:
                    // Sample the middle point to maintain a more linear data shape.
                    var prev = range.Last().y;
                    // The new point is used as the next neighbour only when it is a number;
                    // otherwise the previous value stands in for it.
                    var next = float.IsNaN(p.y) ? prev : p.y;

                    var mid = (prev + next) / 2;
                    var minS = samples.Min(p => p.y);
                    var maxS = samples.Max(p => p.y);

                    // Add the point furthest from the middle value
                    if (Mathf.Abs(mid - minS) > Mathf.Abs(mid - maxS))
                    {
                        range.Add(new Vector2(samples.Last().x, minS));
                    }
                    else
                    {
                        range.Add(new Vector2(samples.Last().x, maxS));
                    }

                    break;
            }

            samples.Clear();
            // The next window is measured from the last emitted point, not from the point that
            // closed this one.
            timeGroupStart = range.Last().x;
            if (float.IsNaN(p.y))
            {
                // A NaN marker is emitted at the window start so the line is broken over the gap.
                range.Add(new Vector2(timeGroupStart, float.NaN));
            }
            else
            {
                samples.Add(p);
            }
        }

        // Add the last sample if it exists to ensure we don't lose the final point
        if (samples.Count > 0)
        {
            range.Add(samples.Last());
        }

        return range;
    }
    
    public static WorkoutEffortSampleData PrepareEffortData(WorkoutRunEffortData effort)
    {   
        if (effort == null || effort.PowerSamples == null || effort.PowerSamples.Count == 0)
        {
            return new WorkoutEffortSampleData();
        }
        // Sample index is used as the x value, giving one unit per sample.
        var powerSamples = effort.PowerSamples.Select((sample, i) => new Vector2(i, (float)sample)).ToList();

        var hasHeartRate = effort.HeartRateSamples is { Count: > 0 };
        var hrSamples = new List<Vector2>();
        if(hasHeartRate)
            hrSamples = effort.HeartRateSamples.Select((sample, i) => new Vector2(i, (float)sample)).ToList();

        if (effort.Skips != null && effort.Skips.Any())
        {
            var noSkipPower = new List<Vector2>();
            var noSkipHr = new List<Vector2>();
            
            var skipEnumerator = effort.Skips.GetEnumerator();
            var skip = skipEnumerator.MoveNext() ? skipEnumerator.Current : null;
            var time = 0f;
            for (var i = 0; i < powerSamples.Count; i++)
            {
                // At most one skip is applied per sample, so the skips are expected in WorkoutTime
                // order. A NaN marker breaks both lines, and time then jumps forward by the skip's
                // duration.
                if (skip != null && time >= skip.WorkoutTime)
                {
                    noSkipPower.Add(new Vector2(time, float.NaN));
                    noSkipHr.Add(new Vector2(time, float.NaN));
                    time += (float)skip.Duration;
                    skip = skipEnumerator.MoveNext() ? skipEnumerator.Current : null;
                }

                noSkipPower.Add(new Vector2(time, powerSamples[i].y));
                if (hasHeartRate)
                {
                    // The same index is read from the heart-rate list, so it must have at least as
                    // many samples as power.
                    noSkipHr.Add(new Vector2(time, hrSamples[i].y));
                }
                time ++;
            }

            powerSamples = noSkipPower;
            hrSamples = noSkipHr;
        }
        
        return new WorkoutEffortSampleData
        {
            PowerSamples = powerSamples,
            HeartRateSamples = hasHeartRate ? hrSamples : new()
        };
    }
}
}
