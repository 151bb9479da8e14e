/*
 * Renders a workout as a texture with one bar per segment, where bar width is proportional to
 * duration and bar height to the segment's maximum visual value. It also records each bar's pixel
 * rectangle. The instance Generate stores both the texture and the rectangles.
 * GetSegmentIndexAtPoint and GetSegmentBoundingBox convert between plot units and texture pixels
 * using those rectangles, and they return -1 or default until a texture exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.UIToolkit.Common.Graph;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutPlot : BaseWorkoutPlot
    {
        /// <summary>
        /// Thickness passed when drawing the line along the top of a ramp.
        /// </summary>
        private const int CapThickness = 4;

        /// <summary>
        /// Rectangles in texture pixels with y measured from the top; each one runs from its bar's
        /// top down to the bottom row.
        /// </summary>
        private RectInt[] segmentBoundingBoxes;

        public override float GetUpperInset()
        {
            if (Texture == null || Texture.height == 0)
            {
                return 0;
            }

            // Two texture pixels expressed as a fraction of the texture height; for a
            // 200-pixel-tall texture this is 0.01.
            return 2f / Texture.height;
        }

        public int GetSegmentIndexAtPoint(float x, float y)
        {
            if (segmentBoundingBoxes == null)
            {
                return -1;
            }

            var texture = this.Texture;

            if (texture == null)
            {
                return -1;
            }

            var textureWidth = texture.width;
            var textureHeight = texture.height;

            if (textureWidth == 0 || textureHeight == 0)
            {
                return -1;
            }

            // Bounds are checked in plot units before scaling, and a point exactly on the right or
            // bottom edge passes this check.
            if (x < 0 || y < 0 || x > Width || y > Height)
            {
                return -1;
            }

            // Ratio of texture pixels to plot units; with a 1000-pixel texture on a 500-wide plot,
            // x 250 maps to pixel 500.
            var normalizedX = textureWidth / Width;
            var normalizedY = textureHeight / Height;

            var textureX = Mathf.RoundToInt(x * normalizedX);
            var textureY = Mathf.RoundToInt(y * normalizedY);


            var pointVector = new Vector2Int(textureX, textureY);
            // The first box that contains the point wins. RectInt.Contains includes the minimum
            // edge and excludes the maximum edge, so a point on the boundary between two bars
            // belongs to the right-hand one.
            for (var i = 0; i < segmentBoundingBoxes.Length; i++)
            {
                if (segmentBoundingBoxes[i].Contains(pointVector))
                {
                    return i;
                }
            }

            return -1;
        }

        public Rect GetSegmentBoundingBox(int index)
        {
            if (segmentBoundingBoxes == null)
            {
                return default;
            }

            var texture = this.Texture;

            if (texture == null)
            {
                return default;
            }

            var textureWidth = texture.width;
            var textureHeight = texture.height;

            if (textureWidth == 0 || textureHeight == 0)
            {
                return default;
            }

            // This is the inverse of the scaling in GetSegmentIndexAtPoint, turning pixel boxes
            // back into plot units; the index must be a valid segment index.
            var normalizedX = Width / textureWidth;
            var normalizedY = Height / textureHeight;

            var boundingBox = segmentBoundingBoxes[index];
            return new Rect(
                boundingBox.xMin * normalizedX, boundingBox.yMin * normalizedY,
                boundingBox.width * normalizedX, boundingBox.height * normalizedY);
        }

        public float Generate(IReadOnlyList<WorkoutSegment> segments, int width, int height,
            float ftp, float weight, byte maxAlpha = 255)
        {
            // On any early return, Texture becomes null and the boxes become an empty array, so
            // the lookups above then find no segment.
            Texture = Generate(segments, width, height, ftp, weight, maxAlpha, out segmentBoundingBoxes,
                out var topWattValue);

            return topWattValue;
        }

        public static Texture2D Generate(IReadOnlyList<WorkoutSegment> segments, int width, int height,
            float ftp, float weight, byte maxAlpha, out RectInt[] segmentBounds, out float topWattValue)
        {
            // Defaults are set first so every early return leaves valid out values.
            segmentBounds = Array.Empty<RectInt>();
            topWattValue = 0;
            if (width == 0 || height == 0)
            {
                return null;
            }

            var maximumSegment =
                segments.GetMaximumSegment(s => s.MaxVisualValueInWorkoutUnits(ftp, weight));

            if (maximumSegment == null)
            {
                return null;
            }

            // The top of the scale is the largest of FTP, 50 W and the tallest segment, so an easy
            // workout does not fill the full height. For example, if FTP converts to 100 and the
            // tallest segment reaches 60, its bar is drawn at 60% of the height.
            var maximumValue = Mathf.Max(
                maximumSegment.PrimaryType.ConvertWattsToWorkoutUnits(ftp, weight, ftp),
                maximumSegment.PrimaryType.ConvertWattsToWorkoutUnits(50, weight, ftp),
                maximumSegment.MaxVisualValueInWorkoutUnits(ftp, weight));

            var totalDuration = segments.Sum(s => s.Duration);
            // Stops a zero total duration before it is used as a divisor in the scale.
            if (totalDuration == 0)
            {
                return null;
            }

            // Pixels per duration unit: width 600 over a total of 1200 gives 0.5, so a segment
            // running from 300 to 600 covers pixels 150 to 300.
            var scale = width / (float)totalDuration;

            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            WorkoutPlotUtils.ClearTexture(texture);

            var accumulatedTime = 0f;
            var count = segments.Count;
            segmentBounds = new RectInt[count];

            for (var i = 0; i < count; i++)
            {
                var s = segments[i];
                var maxWatts = s.MaxVisualValueInWorkoutUnits(ftp, weight);
                var norm = maxWatts / maximumValue;
                // Clamped so a value above the scale top cannot draw past the texture height.
                var topY = Mathf.RoundToInt(Mathf.Min(height * norm, height));
                var startX = accumulatedTime;
                var endX = accumulatedTime + s.Duration;


                var iStartX = Mathf.RoundToInt(startX * scale);
                var iEndX = Mathf.RoundToInt(endX * scale);
                // At least one pixel tall, so a zero-value segment still has a box that can be
                // hit.
                var thicknessHeight = Mathf.Max(topY, 1);

                // Both ends are rounded from cumulative time, so each bar starts at the pixel
                // where the previous one ended and adjacent boxes leave no gaps.
                segmentBounds[i] = new RectInt(
                    iStartX,
                    height - thicknessHeight,
                    iEndX - iStartX,
                    thicknessHeight);

                if (s.IntervalType == IntervalType.Ramp)
                {
                    // draw a gradient for ramp segments
                    WorkoutPlotUtils.DrawRampSegmentGradient(
                        texture, s,
                        ftp, weight,
                        iStartX, iEndX,
                        topY, maxAlpha);

                    // The ramp line's end heights are the start and end values relative to the
                    // segment's maximum, scaled to its bar height; the divisor is at least 1 to
                    // avoid dividing by zero.
                    var startY = Mathf.FloorToInt(
                        (s.PrimaryStartValue / Mathf.Max(maxWatts, 1)) * topY
                    );
                    var endY = Mathf.FloorToInt(
                        (s.PrimaryEndValue / Mathf.Max(maxWatts, 1)) * topY);
                    WorkoutPlotUtils.DrawSegmentLine(
                        texture, s,
                        ftp, weight,
                        iStartX, startY,
                        iEndX, endY,
                        CapThickness);
                }
                else
                {
                    var zoneInfo = FtpZoneInfo.GetSegmentZone(s.PrimaryValue, ftp, weight, s.PrimaryType);
                    WorkoutPlotUtils.DrawConstantSegment(texture, zoneInfo.Color,
                        iStartX, iEndX, topY, maxAlpha, 2);
                }

                // The next segment starts where this one ended.
                accumulatedTime = endX;
            }

            // The scale top is converted back to watts and returned to the caller along with the
            // stored texture.
            topWattValue = maximumSegment.PrimaryType.ConvertWorkoutUnitsToWatts(
                maximumValue, weight, ftp);
            texture.Apply();
            return texture;
        }
    }
}
