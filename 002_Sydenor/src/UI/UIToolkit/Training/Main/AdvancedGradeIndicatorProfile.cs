using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Workout.ControlWorkout;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Graph;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Maths;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Main
{
    public class AdvancedGradeIndicatorProfile : UitkTemplateScript
    {
        private readonly VisualElement graph;
        private readonly VisualElement playerPositionMarker;

        private RouteDetail route;
        private IRouteRider rider;
        private Vector2 riderPosition;
        private Rect routeMapping = Rect.zero;
        private List<RouteGeometryPointData> relevantGeometry;
        private bool renderGeometry = true;
        private double lastKnownRiderDistance;

        private const float GraphDistanceRangeMetresMin = 60f;
        private const float GraphDistanceRangeMetresMax = 240f;
        private const float GraphDistancePrefSeconds = 12f;
        private const float MaxRouteNormalizationFactor = 5f;
        private const float GraphLineThickness = 3f;
        private const float GraphIntervalSpacing = 2f;
        private const float BottomMargin = 0f;

        public AdvancedGradeIndicatorProfile(VisualElement root) : base(root)
        {
            graph = root.AssertQ("SimplifiedClimb");

            playerPositionMarker = graph.AssertQ("CurrentPosition");
            playerPositionMarker.style.left = 0;

            graph.generateVisualContent += DrawRouteProfile;
        }

        public void SetRider(SydenorRider riderToSet)
        {
            // Warm-up and cool-down riders leave the current rider and render state untouched.
            if (riderToSet is FreeRideRider mockRider && mockRider.IsWarmupOrCooldownRider)
                return;

            // Profile drawing and the marker are switched off only for slope-controlled workouts.
            // A non-FreeRide rider gives null, which is not Slope, so drawing stays on.
            renderGeometry = (riderToSet as FreeRideRider)?.ControlWorkoutType != ControlWorkoutType.Slope;
            rider = (riderToSet as IRouteRider);
        }

        /// <summary>
        /// Initializes the route profile graph data.
        /// </summary>
        /// <param name="routeToSet">Profile to draw.</param>
        public void Init(RouteDetail routeToSet)
        {
            route = routeToSet;
            // This runs once right away so the first frame has a mapping before the periodic
            // update starts.
            SparseUpdate();

            lastKnownRiderDistance = 0;
            RegisterUpdateFunc(SparseUpdate, TimeSpan.Zero);
        }

        // Moved into a method, because we need to register this with RegisterUpdateFunc to not spam the UI redraws
        private void SparseUpdate()
        {
            if (route == null)
                return;

            // If there is no rider, the last distance is reused, so the view stays put instead of
            // jumping to the start.
            var distance = (float)(rider?.RouteDistance ?? lastKnownRiderDistance);
            lastKnownRiderDistance = distance;
            var speed = rider?.GetCurrentValue(SydenorAttribute.Speed) ?? 0;
            // NaN speed would turn the clamp result into NaN, so it is treated as standing still.
            speed = double.IsNaN(speed) ? 0 : speed;
            GetRouteCanvasMapping(distance, (float)speed);

            playerPositionMarker.SetDisplay(renderGeometry);
            playerPositionMarker.style.left = riderPosition.x;
            // The 1.5 px offset roughly centres the marker on the 3 px profile line.
            playerPositionMarker.style.top = riderPosition.y - 1.5f;
            // The marker reaches from the rider's point down to the bottom of the graph.
            playerPositionMarker.style.height = graph.contentRect.height - riderPosition.y;

            graph.MarkDirtyRepaint();
        }

        private void DrawRouteProfile(MeshGenerationContext mgc)
        {
            // Rect.zero marks a mapping that could not be computed, such as a graph too small or a
            // route without geometry.
            if (route == null || !Root.GetDisplay() || routeMapping == Rect.zero || !renderGeometry) return;

            var graphSize = mgc.visualElement.contentRect;
            var profileSamples = PrepareRouteProfileSamples(routeMapping, relevantGeometry);
            // Altitudes are normalised to 0–1 and inverted. The line thickness is left as headroom
            // so the top stroke isn't clipped.
            var yPositions = profileSamples.Select(x => (x.y - routeMapping.yMin) / routeMapping.height)
                .Select(x => graphSize.height - x * (graphSize.height - GraphLineThickness) - GraphLineThickness)
                .ToArray();
            var xPositions = profileSamples.Select(x => x.x * graphSize.width).ToArray();
            var routePoints = profileSamples.Select((x, i) => new RouteGraphPainter.RouteDrawData
            {
                X = xPositions[i],
                Y = yPositions[i],
                Color = x.color
            }).ToList();

            // Shade down the profile outline on the borders of the graph by drawing a secondary parallel line
            // Has to be before drawing the route so the route line is then painted on top of it.
            RouteGraphPainter.DrawSpacedRouteMesh(mgc, routePoints, GraphIntervalSpacing, 0.42f);

            // This is drawn after the mesh so the line sits on top of it.
            RouteGraphPainter.DrawSpacedRouteLine(mgc, routePoints, GraphLineThickness, GraphIntervalSpacing);
        }

        private static List<(float x, float y, Color color)> PrepareRouteProfileSamples(Rect routeMapping,
            IReadOnlyList<RouteGeometryPointData> geometry)
        {
            var result = new List<(float x, float y, Color color)>();

            for (var i = 0; i < geometry.Count; i++)
            {
                // The last point will share the color of the previous.
                var color = (i >= geometry.Count - 1)
                    ? result.Last().color
                    : RouteGraphPainter.RouteSlopeColor(geometry[i].Altitude, geometry[i + 1].Altitude,
                        geometry[i + 1].Distance - geometry[i].Distance);

                // x is the position within the window, from 0 at the left edge to 1 at the right.
                var xPos = (float)VTMath.InverseLerp(routeMapping.xMin, routeMapping.xMax, geometry[i].Distance);
                result.Add((xPos, (float)geometry[i].Altitude, color));
            }

            return result;
        }

        /// <summary>
        /// Normalizes profile altitude to fit within <see cref="routeMapping"/> rect.
        /// Mapping is calculated from <see cref="riderDistance"/> to avoid jittering of the graph due to oscillations
        /// in the profile,
        /// Graph range is determined by the rider speed, with GraphDistanceRangeMetres defining the minimum and maximum
        /// possible range
        /// Route 'horizontal' distance scale is maintained at all graph zoom levels, shrinking does not
        /// stretch out the graph
        /// </summary>
        /// <param name="riderDistance">Distance of the rider from the beginning of the route</param>
        /// <param name="speed">Rider speed in m/s</param>
        private void GetRouteCanvasMapping(float riderDistance, float speed)
        {
            var geometry = route?.Geometry;
            var routeDistance = (float)(route?.RouteOverview?.DistanceMeters ?? double.NaN);
            var size = graph.contentRect;

            if (geometry == null || geometry.Count < 2 || !renderGeometry || float.IsNaN(routeDistance) ||
                float.IsNaN(size.width) || float.IsNaN(size.height) || size.width < 10 || size.height < 10)
            {
                routeMapping = Rect.zero;
                riderPosition = Vector2.zero;
                relevantGeometry = new List<RouteGeometryPointData>();
                return;
            }

            // How close the rider should be to the left side of the graph, in [0-1] range.
            var left = 0.25f;
            // View width follows speed: 12 s of riding, clamped to 60–240 m and never wider than
            // the route. Example: at 10 m/s the range is 120 m; at 2 m/s it stays 60 m; at 30 m/s
            // it stops at 240 m.
            var distanceRange = Mathf.Clamp(GraphDistancePrefSeconds * speed, GraphDistanceRangeMetresMin,
                Mathf.Min(routeDistance, GraphDistanceRangeMetresMax));
            // With left = 0.25 and a 120 m range at 1000 m, the window runs from 970 m to 1090 m.
            var leftDistance = riderDistance - left * distanceRange;
            var rightDistance = leftDistance + distanceRange;

            // Calculate which distance should end within the graph window, in case the graph would stick out to the end
            // of the route or the left border.
            if (rightDistance > routeDistance)
            {
                rightDistance = routeDistance;
                // The window keeps its full width against the route end, so the rider slides right
                // instead of the scale stretching.
                leftDistance = routeDistance - distanceRange;
                // Recalculate the left side so the rider is at the correct place
                var ridersHorizontalProgress = (rightDistance - riderDistance) / distanceRange;
                left = 1 - ridersHorizontalProgress;
            }
            else if (leftDistance < 0)
            {
                leftDistance = 0;
                rightDistance = distanceRange;
                // Near the start the window is pinned at 0 and the rider moves left. Example: 15 m
                // into a 60 m window puts the rider at 0.25.
                left = riderDistance / distanceRange;
            }

            // Prepare section of geometry we're going to graph
            // Search for starting and ending index where the distance goes out of the leftDistance-rightDistance range
            var leftIndex = geometry.Select((point, i) => (point, i)).LastOrDefault(x => x.point.Distance <= leftDistance).i;
            // When no point reaches rightDistance, the last point is taken as the right end.
            var rightIndex = geometry.Select((point, i) => new { point.Distance, i })
                                .FirstOrDefault(x => x.Distance >= rightDistance)?.i 
                            ?? geometry.Count - 1;

            relevantGeometry = geometry.Skip(leftIndex).Take(rightIndex - leftIndex + 1).ToList();

            // Get interpolated data point for the view range cutoffs.
            relevantGeometry[0] = new RouteGeometryPointData
            {
                Altitude = VTMath.Lerp(geometry[leftIndex].Distance, geometry[leftIndex].Altitude,
                    geometry[leftIndex + 1].Distance, geometry[leftIndex + 1].Altitude, leftDistance),
                Distance = leftDistance
            };
            relevantGeometry[^1] = new RouteGeometryPointData
            {
                Altitude = VTMath.Lerp(geometry[rightIndex - 1].Distance, geometry[rightIndex - 1].Altitude,
                    geometry[rightIndex].Distance, geometry[rightIndex].Altitude, rightDistance),
                Distance = rightDistance
            };

            var routeMaxAscent = (float)relevantGeometry.Max(x => x.Altitude);
            var routeMinAscent = (float)relevantGeometry.Min(x => x.Altitude);
            var horizontalGraphMeters = distanceRange;
            var horizontalRouteMeters = routeMaxAscent - routeMinAscent;
            // This is the smallest altitude span allowed on screen. It keeps the slope drawn at no
            // more than a fifth of its true pixel aspect. Example: a 40×200 px graph over 120 m
            // gives 40/198·120/5 ≈ 4.85 m.
            var maxRouteNormalizationDistanceAmount =
                (size.height - BottomMargin) / (size.width - 2) * horizontalGraphMeters / MaxRouteNormalizationFactor;

            // Ensure a max ascent-to-view ratio of 1:MaxRouteNormalizationFactor by narrowing up the view distance if
            // needed
            if (horizontalRouteMeters < maxRouteNormalizationDistanceAmount)
            {
                var expandAmount = maxRouteNormalizationDistanceAmount / 2;
                var middleAscent = (routeMaxAscent + routeMinAscent) / 2;
                routeMaxAscent = middleAscent + expandAmount;
                routeMinAscent = middleAscent - expandAmount;
            }

            // Cutoff-off screen on the bottom for the bottom margin
            routeMinAscent -= BottomMargin / size.height * horizontalRouteMeters;
            // The span is taken again after the widening and the margin, so the vertical
            // normalisation uses the final range.
            horizontalRouteMeters = (routeMaxAscent - routeMinAscent);

            // Calculate rider position
            var riderGeometryPoint = relevantGeometry.LastOrDefault(x => x.Distance <= riderDistance);
            var riderGeometryPointAfter = relevantGeometry.FirstOrDefault(x => x.Distance >= riderDistance);
            if (riderGeometryPoint != null && riderGeometryPointAfter != null)
            {
                var height = ((float)VTMath.Lerp(riderGeometryPoint.Distance, riderGeometryPoint.Altitude,
                                  riderGeometryPointAfter.Distance, riderGeometryPointAfter.Altitude,
                                  riderDistance) - routeMinAscent) /
                             horizontalRouteMeters;
                // Y is flipped because UI coordinates grow downward. Higher altitude means a
                // smaller y.
                riderPosition = new Vector2(left * size.width, size.height - height * size.height);
            }

            routeMapping = new Rect(leftDistance, routeMinAscent, rightDistance - leftDistance, horizontalRouteMeters);
        }
        
        // Function used in multi riders footer
        public void MockInit()
        {
            // Real route data takes precedence, so mock data is loaded only when no route has been
            // set.
            if (route != null)
                return;
            route = CustomizationMockDataStore.Route;

            var distance = (float)route.RouteOverview.DistanceMeters;
            MockDistanceProgress(distance);
        }

        private async void MockDistanceProgress(float distance)
        {
            //Wait for the frame to load root size
            await Task.Delay(10);
            //Wait again until the graph is ready
            while (Root.panel != null && (float.IsNaN(graph.contentRect.height) || graph.contentRect.height < 2))
                await Task.Delay(10);

            // The mock rider is placed at 20% of the route with zero speed, so the window uses its
            // minimum width.
            GetRouteCanvasMapping(distance * 0.2f, 0);
            playerPositionMarker.style.left = 25;
            graph.MarkDirtyRepaint();
        }
    }
}
