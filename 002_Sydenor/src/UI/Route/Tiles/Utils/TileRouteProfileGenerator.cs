/*
 * Paints a route's elevation profile into a readable Texture2D one pixel column at a time. Each
 * column is filled from a vertical gradient, cleared above the profile height, and then crossed by
 * a line band with soft edges. The colours come from an IColorProvider, which either splits at a
 * progress point or follows the workout zone active at that point in time; InitTexture must
 * precede any per-column query. A progress-only variant draws just a fading stretch ending at the
 * progress point. Invalid input is logged and skipped, and geometry that is too short also clears
 * the texture.
 */
using PeldaRia.Logging;
using PeldaRia.Utils.Drawing;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using UnityEngine;
using Ilogger = NLog.ILogger;

namespace Sydenor.UI.Route.Tiles.Utils
{
    public static class TileRouteProfileGenerator
    {
        /// <summary>
        /// IsOk is checked before InitTexture. InitTexture sizes the provider to the texture, and
        /// after that the two colour queries are made for each column x from 0 to width - 1.
        /// </summary>
        public interface IColorProvider
        {
            Color[] GetColumnGradient(int x);
            Color GetLineColor(int x);
            void InitTexture(Texture2D texture);
            bool IsOk();
        }

        /// <summary>
        /// Columns left of round(width * progress) use color1 and the rest use color2. With width
        /// 200 and progress 0.25 the change falls at column 50; a progress of 0 gives color2
        /// everywhere.
        /// </summary>
        public class DefaultColorProvider : IColorProvider
        {
            private Color color1;
            private Color color2;
            private Color gradientTopColor1;
            private Color gradientBottomColor1;
            private Color gradientTopColor2;
            private Color gradientBottomColor2;
            private float progress;
            private int width;
            private int height;
            private float colorChange;
            private Color[] gradient1;
            private Color[] gradient2;

            public DefaultColorProvider(Color color1, Color color2, float progress = 0f)
            {
                this.color1 = color1;
                this.color2 = color2;
                // The fill keeps each line colour's RGB, with alpha 0.5 at the top end and 0 at
                // the bottom end.
                gradientTopColor1 = new Color(color1.r, color1.g, color1.b, 0.5f);
                gradientBottomColor1 = new Color(color1.r, color1.g, color1.b, 0f);
                gradientTopColor2 = new Color(color2.r, color2.g, color2.b, 0.5f);
                gradientBottomColor2 = new Color(color2.r, color2.g, color2.b, 0f);
                this.progress = progress;
            }

            public void InitTexture(Texture2D texture)
            {
                height = texture.height;
                width = texture.width;
                // Rounded to a whole column but kept as a float; the x < colorChange tests compare
                // it with the integer column index.
                colorChange = Mathf.RoundToInt(width * progress);
                // Each gradient is built once here and shared by every column on its side of the
                // split.
                gradient1 = Graphics2DUtils.CreateLinearGradientPixels(height, new[] { gradientBottomColor1, gradientTopColor1 });
                gradient2 = Graphics2DUtils.CreateLinearGradientPixels(height, new[] { gradientBottomColor2, gradientTopColor2 });
            }

            public Color GetLineColor(int x) => x < colorChange ? color1 : color2;

            public Color[] GetColumnGradient(int x) => x < colorChange ? gradient1 : gradient2;

            public bool IsOk() => true;
        }

        /// <summary>
        /// Colours each column by the FTP zone of the workout segment running at that fraction of
        /// the total workout time, so the whole workout is stretched across the texture width.
        /// </summary>
        public class WorkoutColorProvider : IColorProvider
        {
            private IReadOnlyList<WorkoutSegment> workoutSegments;
            private float userFtp;
            private float userWeight;
            private int width;
            private int height;
            private float workoutDuration;
            private Color[] columnColors;
            private Dictionary<Color, Color[]> gradients;

            public WorkoutColorProvider(IReadOnlyList<WorkoutSegment> segments, float ftp, float weight)
            {
                workoutSegments = segments;
                // The total is summed once. DefaultIfEmpty makes an empty list sum to 0 and a null
                // list also gives 0, and either makes IsOk false.
                workoutDuration = segments?.Select(x => x.Duration).DefaultIfEmpty().Sum() ?? 0;
                userFtp = ftp;
                userWeight = weight;
            }

            public void InitTexture(Texture2D texture)
            {
                height = texture.height;
                width = texture.width;
                columnColors = new Color[width];
                gradients = new Dictionary<Color, Color[]>();

                //iterating through two time intervals simultaneously. One is from the start 
                //of the route, while the other is from the start of the workout. Because they
                //do not have to match, we need to do iteration in this way. Therefore, in no 
                //way this is a bug.
                var enumerator = workoutSegments.GetEnumerator();
                // Begins on the first segment. A positive total, which IsOk requires before
                // CreateProfileTexture calls this, means at least one segment exists.
                enumerator.MoveNext();
                var segment = enumerator.Current;
                var zoneInfo = LoadZoneInfo(segment.PrimaryValue, segment.PrimaryType);
                var segmentDuration = segment.Duration;
                // durationPassed is the fraction of the workout that has ended when the current
                // segment ends.
                var durationPassed = segmentDuration / workoutDuration;

                for (int i = 0; i < width; i++)
                {
                    float t = (float)i / width;

                    // Moves past each segment whose end fraction is below the column's fraction.
                    // E.g. segments of 300 s and 900 s give a boundary of 0.25; with width 100,
                    // columns 0 to 25 take the first zone and column 26 (t 0.26) takes the second.
                    // The last zone covers any columns left after the segments run out.
                    while (t > durationPassed && enumerator.MoveNext())
                    {
                        segment = enumerator.Current;
                        zoneInfo = LoadZoneInfo(segment.PrimaryValue, segment.PrimaryType);
                        segmentDuration += segment.Duration;
                        durationPassed = segmentDuration / workoutDuration;
                    }

                    columnColors[i] = zoneInfo.Color;
                }
            }

            /// <summary>
            /// Also caches one fill gradient per distinct zone colour, keyed by that colour, so
            /// every colour stored in columnColors has its gradient registered before
            /// GetColumnGradient looks it up.
            /// </summary>
            private FtpZoneInfo LoadZoneInfo(float value, SegmentType type)
            {
                var zoneInfo = FtpZoneInfo.GetSegmentZone(value, userFtp, userWeight, type);

                if (!gradients.ContainsKey(zoneInfo.Color))
                {
                    var gradientTopColor = new Color(zoneInfo.Color.r, zoneInfo.Color.g, zoneInfo.Color.b, 0.5f);
                    var gradientBottomColor = new Color(zoneInfo.Color.r, zoneInfo.Color.g, zoneInfo.Color.b, 0f);
                    gradients[zoneInfo.Color] = Graphics2DUtils.CreateLinearGradientPixels(height, new[] { gradientBottomColor, gradientTopColor });
                }

                return zoneInfo;
            }

            public Color GetLineColor(int x) => columnColors[x];

            public Color[] GetColumnGradient(int x) => gradients[columnColors[x]];

            public bool IsOk() => workoutDuration > 0;
        }

        private static readonly Ilogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Validates first, then initialises the provider and normalises the geometry to one value
        /// per column using the ascended meters. Each column is built bottom-up: gradient fill,
        /// transparency above the profile height, then the line band. The pixels are written once
        /// at the end in column-major order.
        /// </summary>
        public static void CreateProfileTexture(Texture2D texture, int lineThickness, IReadOnlyList<RouteGeometryPointData> geometry, int ascendedMeters, IColorProvider coloringProvider)
        {
            if (CheckForIssues(texture, geometry, coloringProvider, checkColorProvider: true, out var issue))
            {
                Log.Warn($"Profile texture generation failed: {issue}");
                return;
            }

            var width = texture.width;//number of columns
            var height = texture.height;
            coloringProvider.InitTexture(texture);

            // ReSharper disable once Unity.BurstLoadingManagedType
            var normalizedGeometry = RouteUtils.NormalizeGeometry(geometry, width, ascendedMeters);

            //all pixels are transparent by default
            var clearColumn = new Color[height];
            Array.Fill(clearColumn, Color.clear);

            //profile pixels are saved in an 2D array. this array will be flattened column by column at the end.
            var colors = new Color[width][];

            //traversing pixel column by column
            for (int i = 0; i < width; i++)
            {
                var lineColor = coloringProvider.GetLineColor(i);
                var gradientColumn = coloringProvider.GetColumnGradient(i);//this is the fill-color of the profile

                //the whole column is now filled with gradient pixels
                colors[i] = new Color[height];
                Array.Copy(gradientColumn, colors[i], height);

                //rows above the profile line need to be transparent
                var value = (normalizedGeometry[i] * (height - lineThickness * 1.5f)) + (lineThickness * 1.5f / 2);
                var pivot = Mathf.RoundToInt(value);
                // Copies height - pivot clear pixels starting at row pivot, which blanks
                // everything from the profile height upward.
                Array.ConstrainedCopy(clearColumn, 0, colors[i], pivot, height - pivot);

                //lets calculate in which pixel rows is the profile line
                var destination = lineThickness * 0.5f;
                // Steeper neighbourhoods widen the band so the line does not look thinner on
                // slopes; a flat neighbourhood gives a factor of 1.
                destination *= GetThicknessCompensation(normalizedGeometry, i, texture.height);

                var lowerDestination = value - destination;
                var upperDestination = value + destination;

                var startIndex = Mathf.Clamp(Mathf.FloorToInt(lowerDestination), 0, height - 1);
                var endIndex = Mathf.Clamp(Mathf.CeilToInt(upperDestination), 0, height - 1);

                // Rows between lower and upper get the line colour. The partial rows just outside
                // blend toward the existing fill by their distance: with lower at 48.3, row 48
                // lies 0.3 below and becomes 70% line and 30% fill.
                for (int j = startIndex; j <= endIndex; j++)
                {
                    Color color;

                    if (j < lowerDestination)
                    {
                        var lerpValue = lowerDestination - j;
                        color = Color.Lerp(lineColor, colors[i][j], lerpValue);
                    }
                    else if (j > upperDestination)
                    {
                        var lerpValue = j - upperDestination;
                        color = Color.Lerp(lineColor, colors[i][j], lerpValue);
                    }
                    else
                    {
                        color = lineColor;
                    }

                    colors[i][j] = color;
                }
            }

            // Clamp stops sampling at the texture edges from wrapping to the opposite side.
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels(GeneratorUtils.FlattenColumnMajor(colors));
            texture.Apply();
        }

        /// <summary>
        /// Draws only a fading stretch that ends at column round(width * progress). The stretch
        /// goes from clear to the given colour, and every other column stays transparent, including
        /// its line.
        /// </summary>
        public static void CreateProfileTextureProgressOnly(Texture2D texture, int lineThickness, IReadOnlyList<RouteGeometryPointData> geometry, int ascendedMeters, Color color, float progress)
        {
            if (CheckForIssues(texture, geometry, null, checkColorProvider: false, out var issue))
            {
                Log.Warn($"Profile texture generation failed: {issue}");
                return;
            }

            var width = texture.width;
            var height = texture.height;
            var thresholdX = Mathf.RoundToInt(width * progress);
            // The fade is 40% of the width bounded to 100..500 columns, then shortened so it
            // cannot start before column 0. E.g. width 600 and progress 0.5 give threshold 300,
            // fade 240 and start 60; with progress 0.1 the threshold is 60, the start is 0 and the
            // fade is 60.
            var gradientOutlineWidth = Mathf.Clamp(Mathf.RoundToInt(width * 0.4f), 100, 500);
            var outlineStart = Mathf.Max(thresholdX - gradientOutlineWidth, 0);
            gradientOutlineWidth = thresholdX - outlineStart;

            // ReSharper disable once Unity.BurstLoadingManagedType
            var normalizedGeometry = RouteUtils.NormalizeGeometry(geometry, width, ascendedMeters);

            // Both ends are clear, so columns outside the fade get a fully transparent fill.
            var opaqueGradientColumn = Graphics2DUtils.CreateLinearGradientPixels(height, new[] { Colors.Clear, Colors.Clear });
            var outlineGradientColors = Graphics2DUtils.CreateLinearGradientPixels(gradientOutlineWidth, new[] { Colors.Clear, color });
            var columnGradients = new Color[gradientOutlineWidth][];
            // Each fade column's fill keeps that column's outline RGB, with alpha running from 0
            // up to the outline alpha capped at 0.5.
            for (var i = 0; i < gradientOutlineWidth; i++)
            {
                var outlineColor = outlineGradientColors[i];
                outlineColor.a = 0f;
                var transparentOutlineColor = outlineGradientColors[i];
                transparentOutlineColor.a = Mathf.Min(transparentOutlineColor.a, 0.5f);
                columnGradients[i] = Graphics2DUtils.CreateLinearGradientPixels(height, new[] { outlineColor, transparentOutlineColor });
            }

            var clearColumn = new Color[height];
            Array.Fill(clearColumn, Color.clear);
            var colors = new Color[width][];

            for (var i = 0; i < width; i++)
            {
                Color initialColor;
                Color[] gradientColumn;
                // For columns in the range [outlineStart, thresholdX), the line takes the fade
                // colour at that offset.
                if (i >= outlineStart && i < thresholdX)
                {
                    initialColor = outlineGradientColors[i - outlineStart];
                    gradientColumn = columnGradients[i - outlineStart];
                }
                else
                {
                    initialColor = Colors.Clear;
                    gradientColumn = opaqueGradientColumn;
                }

                //the whole column is now filled with gradient pixels
                colors[i] = new Color[height];
                Array.Copy(gradientColumn, colors[i], height);

                //rows above the profile line need to be transparent
                var value = (normalizedGeometry[i] * (height - lineThickness * 1.5f)) + (lineThickness * 1.5f / 2);
                var pivot = Mathf.RoundToInt(value);
                Array.ConstrainedCopy(clearColumn, 0, colors[i], pivot, height - pivot);

                //lets calculate in which pixel rows is the profile line
                var destination = lineThickness * 0.5f;
                destination *= GetThicknessCompensation(normalizedGeometry, i, texture.height);

                var lowerDestination = value - destination;
                var upperDestination = value + destination;

                var startIndex = Mathf.Clamp(Mathf.FloorToInt(lowerDestination), 0, height - 1);
                var endIndex = Mathf.Clamp(Mathf.CeilToInt(upperDestination), 0, height - 1);

                for (int j = startIndex; j <= endIndex; j++)
                {
                    Color targetColor;

                    if (j < lowerDestination)
                    {
                        var lerpValue = lowerDestination - j;
                        targetColor = Color.Lerp(initialColor, colors[i][j], lerpValue);
                    }
                    else if (j > upperDestination)
                    {
                        var lerpValue = j - upperDestination;
                        targetColor = Color.Lerp(initialColor, colors[i][j], lerpValue);
                    }
                    else
                    {
                        targetColor = initialColor;
                    }

                    colors[i][j] = targetColor;
                }
            }

            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels(GeneratorUtils.FlattenColumnMajor(colors));
            texture.Apply();
        }

        /// <summary>
        /// Makes a column of texture fully transparent wherever source's bottom-row pixel in that
        /// column has zero alpha. Widths must match, but heights are not compared.
        /// </summary>
        public static void ImmitateTransparentColumns(Texture2D texture, Texture2D source)
        {
            if (texture == null || source == null || texture.width != source.width || texture.width < 2)
            {
                Log.Warn("Textures are not valid");
                return;
            }

            var transparent = new Color32(0, 0, 0, 0);
            var pixels = texture.GetPixels32();

            for (var i = 0; i < texture.width; i++)
            {
                if (!(source.GetPixel(i, 0).a > 0))
                {
                    for (var j = 0; j < texture.height; j++)
                    {
                        // GetPixels32 is laid out row by row from the bottom row, so pixel (i, j)
                        // sits at j * width + i.
                        pixels[j * texture.width + i] = transparent;
                    }   
                }
            }
            
            texture.SetPixels32(pixels);
            texture.Apply();
        }
        
        /// <summary>
        /// Returns true with a message when drawing must not go ahead. The first failing check
        /// names the issue, and the provider checks are skipped when checkColorProvider is false.
        /// Geometry with fewer than 2 points also clears the texture to transparent; that check
        /// runs last, so by then the texture is known to be non-null and readable.
        /// </summary>
        private static bool CheckForIssues(Texture2D texture, IReadOnlyList<RouteGeometryPointData> geometry, IColorProvider coloringProvider, bool checkColorProvider, out string issue)
        {
            if (texture == null)
            {
                issue = "texture is null";
                return true;
            }

            if (!texture.isReadable)
            {
                issue = "texture is not readable";
                return true;
            }

            if (texture.width < 2 || texture.height < 2)
            {
                issue = "texture is too small";
                return true;
            }

            if (checkColorProvider && coloringProvider == null)
            {
                issue = "no coloring provider provided";
                return true;
            }

            if (checkColorProvider && !coloringProvider.IsOk())
            {
                issue = $"coloring provider [{coloringProvider.GetType().Name}] is in invalid state";
                return true;
            }

            if (geometry == null || geometry.Count <= 1)
            {
                issue = geometry == null ? "geometry is null" : "geometry contains less than 2 points";

                //in this case we need to make texture transparent
                var pixels = new Color32[texture.width * texture.height];

                Array.Fill(pixels, new Color32(0, 0, 0, 0));

                texture.SetPixels32(pixels);
                texture.Apply();
                
                return true;
            }

            issue = null;
            return false;
        }

        /// <summary>
        /// Averages sqrt(1 + slope²) over the steps to the previous and next columns, with slope
        /// measured in height pixels per column. At an edge the missing neighbour is the column
        /// itself, which gives slope 0. E.g. height 100 and values 0.50, 0.52, 0.52 give
        /// differences 2 and 0, so the factor is (sqrt 5 + 1) / 2 ≈ 1.62.
        /// </summary>
        private static float GetThicknessCompensation(float[] values, int index, int height)
        {
            float value = height * values[index];
            float previousValue = height * values[Mathf.Clamp(index - 1, 0, values.Length - 1)];
            float nextValue = height * values[Mathf.Clamp(index + 1, 0, values.Length - 1)];

            float previousDifference = Math.Abs(value - previousValue);
            float nextDifference = Math.Abs(nextValue - value);

            float previousNormalCoefficient = (float)Math.Sqrt(1f + previousDifference * previousDifference);
            float nextNormalCoefficient = (float)Math.Sqrt(1f + nextDifference * nextDifference);
            return (previousNormalCoefficient + nextNormalCoefficient) / 2;
        }
    }
}
