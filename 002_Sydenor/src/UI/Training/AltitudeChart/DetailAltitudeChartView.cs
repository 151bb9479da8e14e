/*
 * Draws a scrolling altitude strip for a window of route around a rider. The strip is a 200 by 1
 * texture: each column's color comes from the local slope and its alpha from the altitude relative
 * to the rider. The rider pin stays fixed at 40.5% of the width. SetRoute and SetSlopeChanges
 * store the geometry and the sorted slope-change point indices. Each UpdateChart call then
 * refreshes the slope badge, moves the window, syncs the pooled vertical slope-change markers and
 * rewrites the texture. SetRoute must run before UpdateChart, and markers appear only when
 * SetSlopeChanges received a non-empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Math = System.Math;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class DetailAltitudeChartView : BaseAltitudeChartView
    {
        private const string slopeDetailBackgroundPath = "Images/AltitudeChart/detail_profile_background";
        private const string slopeDetailForegroundPath = "Images/AltitudeChart/detail_profile_foreground";
        private const string slopeMarkerPath = "Images/AltitudeChart/dot_line";
        /// <summary>
        /// Serves as both the texture's pixel count and the view width, so each column is one
        /// sampled route distance.
        /// </summary>
        private const int width = 200;
        private const int height = 70;
        /// <summary>
        /// Route distance spanned by the chart; with width 200 this gives 2/3 UI units per distance
        /// unit.
        /// </summary>
        private const double displayedLength = 300;
        /// <summary>
        /// Degrees of badge rotation per percent of slope: a 10% slope turns the foreground 15°.
        /// </summary>
        private const float slopeAngleMultiplier = 1.5f;
        /// <summary>
        /// Fraction of the width left of the rider: 200 × 0.405 = 81, so the rider sits at x = 81
        /// with 121.5 distance units of route behind them.
        /// </summary>
        private const double mainRiderOffset = 0.405;
        /// <summary>
        /// Equals width / displayedLength (200 / 300); used to convert marker distances to UI
        /// units.
        /// </summary>
        private const double scale = 2.0 / 3.0;
        private const float verticalDifference = 10f;
        private const float slopeDetailSize = 45f;

        /// <summary>
        /// Route distance at the chart's left edge, set on each UpdateChart.
        /// </summary>
        private double startDistance;
        /// <summary>
        /// Rider's altitude at the current distance; every column and marker altitude is normalized
        /// against it.
        /// </summary>
        private double referenceAltitude;
        private Texture2D altitudeTexture;
        private Sprite slopeMarkerSprite;
        /// <summary>
        /// Reused pixel buffer with exactly width entries, since SetPixels needs one color per
        /// texture pixel.
        /// </summary>
        private Color[] colors;
        private UIView slopeChangeMarkersView;
        private UIRect riderPinsRect;
        private UIImage slopeDetailBackground;
        private UIImage slopeDetailForeground;
        private UILabel slopeDetailPercentSignLabel;
        private UILabel slopeDetailLabel;
        private List<int> slopeChanges;

        public MainRiderPinView MainRiderPin { get; private set; }

        /// <summary>
        /// Visible slope-change markers, keyed by route point index.
        /// </summary>
        private Dictionary<int, UIImage> slopeChangeMarkers = new Dictionary<int, UIImage>();
        /// <summary>
        /// Hidden markers kept for reuse, capped at 10.
        /// </summary>
        private readonly List<UIImage> recycledSlopeChangesMarkers = new List<UIImage>();

        protected override void Awake()
        {
            base.Awake();
            
            // Single-row texture: only horizontal variation is stored. Clamp wrapping keeps edge
            // columns from blending with the opposite edge when filtered.
            altitudeTexture = new Texture2D(width, 1, TextureFormat.RGBA32, false);
            altitudeTexture.wrapMode = TextureWrapMode.Clamp;
            altitudeTexture.filterMode = FilterMode.Trilinear;

            slopeMarkerSprite = Resources.Load<Sprite>(slopeMarkerPath);
            colors = new Color[width];
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            Size = new Vector2(width, height);
            
            // Created before riderPinsRect, so the pins are later siblings and draw over the
            // markers.
            slopeChangeMarkersView = UIRect.Create<UIView>(transform, "slopeChangeMarkersView");
            slopeChangeMarkersView.Size = Size;
            // Clips markers whose computed x falls outside the chart.
            slopeChangeMarkersView.MaskChildren = true;

            riderPinsRect = UIRect.Create<UIRect>(transform, "riderPinsRect");
            riderPinsRect.Size = Size;

            MainRiderPin = UIRect.Create<MainRiderPinView>(riderPinsRect.transform);
            MainRiderPin.SetRiderPositionBarHeight(17.0f);
            
            // Pin starts blue until a followed rider's color is applied.
            SetFollowedRiderColor(Colors.Blue);

            slopeDetailBackground = UIRect.Create<UIImage>(transform, "slopeDetailBackground");
            slopeDetailBackground.Size = new Vector2(slopeDetailSize, slopeDetailSize);
            slopeDetailBackground.Sprite = Resources.Load<Sprite>(slopeDetailBackgroundPath);
            slopeDetailBackground.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            slopeDetailForeground = UIRect.Create<UIImage>(transform, "slopeDetailForeground");
            slopeDetailForeground.Size = new Vector2(slopeDetailSize, slopeDetailSize);
            slopeDetailForeground.Sprite = Resources.Load<Sprite>(slopeDetailForegroundPath);
            slopeDetailForeground.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            slopeDetailForeground.Color = Colors.Black;

            slopeDetailPercentSignLabel = LabelFactory.Create(
                slopeDetailBackground.transform,
                "%",
                14,
                FontTypeFace.Proportional
            );
            slopeDetailPercentSignLabel.name = "slopeDetailPercentSignLabel";
            slopeDetailPercentSignLabel.Color = Colors.Black;
            slopeDetailPercentSignLabel.Size = new Vector2(slopeDetailSize, slopeDetailSize / 2);

            slopeDetailLabel = LabelFactory.Create(
                transform,
                14,
                FontTypeFace.Monospaced
            );
            slopeDetailLabel.name = "slopeDetailLabel";
            slopeDetailLabel.Color = Colors.White;
            slopeDetailLabel.Size = new Vector2(slopeDetailSize, slopeDetailSize / 2 - 3);
            slopeDetailLabel.RectTransform.pivot = new Vector2(0.5f, 1.0f);
        }

        public void SetFollowedRiderColor(Color color)
        {
            MainRiderPin.SetColor(color);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // These values are hardcoded, because visually they look as they should
            MainRiderPin.Position = new Vector2(width * (float)mainRiderOffset - MainRiderPin.Width / 2, height - 17f - MainRiderPin.Height);
            
            // Badge background, rotating foreground and slope text share one center at (32.5,
            // 58.5).
            slopeDetailBackground.Position = new Vector2(32.5f, 58.5f);
            slopeDetailForeground.Position = new Vector2(32.5f, 58.5f);
            
            slopeDetailPercentSignLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            slopeDetailLabel.Position = new Vector2(32.5f, 58.5f);
        }

        public void UpdateChart(double distance)
        {
            MainRiderPin.Active = true;

            // Slope is a fraction here: 0.05 is shown as +5.0.
            double currentSlope = RouteUtils.GetSlope(geometry, distance);
            SetCurrentSlopeText(currentSlope);

            // Maps slope onto the gradient with (slope × 5 + 1) / 2: −20% gives 0, level gives
            // 0.5, +20% gives 1, and steeper values clamp.
            Color currentColor = colorGradient.GetPixelBilinear(Mathf.Clamp01((float)(currentSlope * 5 + 1) / 2), 0);
            slopeDetailBackground.Color = currentColor;
            slopeDetailForeground.RectTransform.rotation = Quaternion.Euler(0, 0, ((float)currentSlope * 100.0f) * slopeAngleMultiplier);

            // Spacing that puts column 0 and column 199 exactly displayedLength apart: 300 / 199 ≈
            // 1.508.
            double step = displayedLength / (width - 1);

            // The part of the displayed length given by the rider offset is to the left of the rider pin
            startDistance = distance - width * mainRiderOffset * (displayedLength / width);
            // Example: distance 1000 puts the window from 878.5 to 1178.5.
            referenceAltitude = RouteUtils.GetAltitude(geometry, distance);
            // Slope change markers must be updated before rendering the chart
            UpdateSlopeChanges(distance);

            // The scan index only moves forward as columns advance, so one pass over the visible
            // points serves all 200 columns.
            var searchStartIndex = RouteUtils.IndexOfPointForDistance(geometry, startDistance);

            // MinValue ensures the first column always looks up its color.
            double prevSlope = double.MinValue;
            for (int i = 0; i < width; ++i)
            {
                // Sample distances before the route start are clamped to 0.
                double pointDistance = Math.Max(startDistance + i * step, 0);

                // Stops at the first point whose distance is not below pointDistance, or at Count
                // when past the last point.
                while (searchStartIndex < geometry.Count && pointDistance > geometry[searchStartIndex].Distance)
                {
                    ++searchStartIndex;
                }

                double pointAltitude;
                // Index 0 means the sample lies at or before the first point: drawn flat at the
                // first altitude.
                if (searchStartIndex == 0)
                {
                    pointAltitude = (float)geometry[0].Altitude;
                    currentSlope = 0;
                }
                else if (searchStartIndex == geometry.Count)
                {
                    // Past the last point: drawn flat at the final altitude.
                    pointAltitude = (float)geometry[geometry.Count - 1].Altitude;
                    currentSlope = 0;
                }
                else
                {
                    var startPoint = geometry[searchStartIndex - 1];
                    var endPoint = geometry[searchStartIndex];
                    // Linear interpolation between the two neighboring points: halfway between
                    // altitudes 100 and 120 gives 110.
                    pointAltitude = VTMath.Lerp(
                        startPoint.Distance,
                        startPoint.Altitude,
                        endPoint.Distance,
                        endPoint.Altitude,
                        pointDistance
                    );
                    currentSlope = RouteUtils.GetSlopeAtSegment(geometry, searchStartIndex - 1);
                }

                // The gradient is sampled again only when this column's segment slope differs from
                // the previous column's.
                if (currentSlope != prevSlope)
                {
                    currentColor = colorGradient.GetPixelBilinear(Mathf.Clamp01((float)(currentSlope * 5 + 1) / 2), 0);
                    prevSlope = currentSlope;
                }

                // Alpha carries the normalized altitude in place of the gradient color's own
                // alpha.
                currentColor.a = (float)NormalizedAltitude(pointAltitude, referenceAltitude);
                this.colors[i] = currentColor;
            }

            // Apply uploads the new pixels; without it the previous strip stays on screen.
            altitudeTexture.SetPixels(colors);
            altitudeTexture.Apply();
            Texture = altitudeTexture;
        }

        private void UpdateSlopeChanges(double distance)
        {
            if (slopeChanges.IsNullOrEmpty())
            {
                return;
            }

            // Must match the window formula in UpdateChart so markers line up with the strip.
            double startDistance = distance - width * mainRiderOffset * (displayedLength / width);
            double endDistance = startDistance + displayedLength;
            
            int markerStartIndex = RouteUtils.IndexOfPointForDistance(geometry, startDistance);
            // The end index is one less than the point index returned for endDistance.
            int markerEndIndex = RouteUtils.IndexOfPointForDistance(geometry, endDistance) - 1;

            // Keys are gathered first because removing from a Dictionary while enumerating it
            // throws.
            List<int> recycledSlopeChanges = new List<int>();
            foreach (var key in slopeChangeMarkers.Keys)
            {
                if (key < markerStartIndex || key > markerEndIndex)
                {
                    recycledSlopeChanges.Add(key);
                }
            }

            foreach (var line in recycledSlopeChanges)
            {
                var slopeChangeMarker = slopeChangeMarkers[line];
                slopeChangeMarkers.Remove(line);

                // Keeps at most 10 hidden markers for reuse; any beyond that are destroyed.
                if (recycledSlopeChangesMarkers.Count < 10)
                {
                    recycledSlopeChangesMarkers.Add(slopeChangeMarker);
                    slopeChangeMarker.Active = false;
                }
                else
                {
                    Destroy(slopeChangeMarker.gameObject);
                }
            }

            // Starts at the first slope change at or after markerStartIndex. The break below
            // relies on slopeChanges being ascending.
            for (int i = IndexOfSlopeChange(markerStartIndex); i < slopeChanges.Count; ++i)
            {
                var slopeChangeLine = slopeChanges[i];
                if (slopeChangeLine > markerEndIndex)
                {
                    break;
                }

                // Changes that already have a marker keep it, so only newly visible ones take a
                // marker.
                if (slopeChangeLine >= markerStartIndex && slopeChangeLine <= markerEndIndex && !slopeChangeMarkers.ContainsKey(slopeChangeLine))
                {
                    UIImage marker;
                    // Reuse takes the first pooled marker before any new one is created.
                    if (recycledSlopeChangesMarkers.Count > 0)
                    {
                        marker = recycledSlopeChangesMarkers[0];
                        marker.Active = true;
                        recycledSlopeChangesMarkers.Remove(marker);
                    }
                    else
                    {
                        marker = UIRect.Create<UIImage>(slopeChangeMarkersView.transform);
                        marker.Sprite = slopeMarkerSprite;
                        marker.Color = Colors.Black;
                        // New markers are 2 units wide and span the full chart height.
                        marker.Size = new Vector2(2.0f, height);
                    }
                    
                    slopeChangeMarkers.Add(slopeChangeLine, marker);
                }
            }
            
            // Positions are refreshed for every shown marker, including ones kept from the
            // previous update.
            UpdateSlopeChangesMarkers(distance);
        }
        
        private void SetCurrentSlopeText(double currentSlope)
        {
            // Zero counts as positive: 0 shows "+0.0", −0.034 shows "-3.4".
            slopeDetailLabel.Text = string.Format(
                "{0}{1}", 
                currentSlope < 0 ? "-" : "+",
                GetSlopeText(currentSlope * 100)
            );
        }

        private string GetSlopeText(double slope)
        {
            slope = Math.Abs(slope);

            // Above 9.9 percent no decimal is shown: 12.34 gives "12", 9.95 gives "10", 5.26 gives
            // "5.3".
            return slope > 9.9f ? slope.ToString("0") : slope.ToString("0.0");
        }

        private void UpdateSlopeChangesMarkers(double distance)
        {
            foreach (var item in slopeChangeMarkers)
            {
                var routePointIndex = item.Key;
                var routePointDistance = geometry[routePointIndex].Distance;
                var routePointAltitude = geometry[routePointIndex].Altitude;

                // Normalize altitude using reference altitude
                float normalizedAltitude = (float) NormalizedAltitude(routePointAltitude, referenceAltitude);

                // x = 81 + (point distance − rider distance) × 2/3, so a point 60 ahead lands at
                // 121. The 0.405 matches mainRiderOffset.
                float x = (float) (routePointDistance * scale) + width*0.405f - (float) (distance * scale);
                // A point at the rider's altitude normalizes to 0.25, giving y = 70 × 0.75 = 52.5.
                float y = height * (1.0f - normalizedAltitude);

                item.Value.Position = new Vector2(x, y);
            }
        }

        private int IndexOfSlopeChange(int pointIndex)
        {
            // BinarySearch returns the complement of the insertion point when the value is absent.
            // Searching 10 in [3, 8, 15] gives ~2, turned back into 2, the index of 15.
            int result = slopeChanges.BinarySearch(pointIndex);
            return result < 0 ? ~result : result;
        }

        /// <summary>
        /// Returns 'altitude' value normalized to reference altitude (refAlt).
        /// Altitudes below refAlt + 10 m are mapped linearly so that refAlt gives 0.25 and refAlt + 10 m gives 1;
        /// higher altitudes give 0.
        /// </summary>
        private double NormalizedAltitude(double altitude, double refAlt)
        {
            // Examples: 5 above gives 0.625, 4 below gives −0.05, and 10 or more above gives 0.
            double relativeAlt = altitude - refAlt;
            if (relativeAlt < 10.0)
            {
                double lineRatio = relativeAlt / 10.0;
                return 0.25 + (0.75 * lineRatio);
            }
            return 0;
        }

        public override void SetRoute(RouteDetail route, bool timeTrial = false)
        {
            // Stores the geometry that UpdateChart and the marker methods index into.
            this.geometry = route.Geometry;
        }

        public void SetSlopeChanges(List<int> slopeChanges)
        {
            // Must be ascending for IndexOfSlopeChange's binary search; null or empty turns
            // markers off.
            this.slopeChanges = slopeChanges;
        }

        protected override IAltitudeChartController CreateController()
        {
            return AddComponent<DetailAltitudeChartController>();
        }

        protected override void Update()
        {
            // Moves the main pin to the end of riderPinsRect's children every frame so it draws
            // over the other pins there.
            MainRiderPin.SetAsLastSibling();
        }
    }
}
