/*
 * Draws a scrolling elevation profile of the route around the rider's current distance, with a
 * position marker and the current slope as text. Init stores the route and registers SparseUpdate,
 * which computes a distance window and altitude range through GetRouteCanvasMapping, moves the
 * marker and marks the graph dirty. The graph's repaint then calls DrawRouteProfile, which builds
 * the mesh from the cached window. routeMapping, relevantGeometry and riderPosition are written by
 * the mapping step and read by drawing, so the mapping must run before each repaint. In
 * customization mode MockInit uses a mock route at a fixed distance instead of a live rider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Maths;
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Graph;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.UIToolkit.Training.Climb.Customization;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;


namespace Sydenor.UI.UIToolkit.Training.Climb
{
	public class ClimbWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableEditation, ICustomizableAffected, ICustomizableMock
	{
		private const float GraphDistanceRangeMetresMin = 60;
		/// <summary>
		/// Upper bound of the visible window in metres; with the fixed window the span is the
		/// smaller of this and the route length.
		/// </summary>
		private const float GraphDistanceRangeMetresMax = 240;
		private const float GraphDistancePrefSeconds = 12;
		/// <summary>
		/// Divides the minimum altitude span in GetRouteCanvasMapping, so higher values let flat
		/// sections be stretched more vertically.
		/// </summary>
		private const float MaxRouteNormalizationFactor = 3;

		private const float GraphLineThickness = 8;
		private const float GraphIntervalSpacing = 2;

		/// <summary>
		/// Pixels of room kept under the lowest profile point, applied by lowering the bottom of
		/// the altitude range.
		/// </summary>
		private const float BottomMargin = 40;

		private const bool UseFixedGraphDistance = true;

		public Action OnCustomizeReload { get; set; }
		/// <summary>
		/// Stays NaN until GetRouteCanvasMapping gets past its guard, then holds the window's start
		/// and end distances in metres.
		/// </summary>
		public (float Start, float End) LastDistanceRange { get; private set; } = (float.NaN, float.NaN);

		private readonly IRideScreenCustomizationManager customizationManager;
		private RideScreenVariant rideScreenVariant;

		private readonly VisualElement graph; // RouteProfile
		private readonly VisualElement playerPositionMarker; // PlayerPosition
		private readonly VisualElement playerPositionTail; // Tail

		private readonly VisualElement infoBox; // ProgressInfo
		private readonly Label elevationValueLabel; // ElevationValue

		private readonly VisualElement routeNameBox;
		private readonly Label routeNameLabel; // RouteName

		private RouteDetail route;
		/// <summary>
		/// x is the window start distance, width its length, y the bottom altitude and height the
		/// altitude span; Rect.zero means no valid mapping and makes DrawRouteProfile draw nothing.
		/// </summary>
		private Rect routeMapping = Rect.zero;

		private IRouteRider rider;
		private Vector2 riderPosition;

		private List<RouteGeometryPointData> relevantGeometry;

		/// <summary>
		/// Keeps the window in place when no rider is set.
		/// </summary>
		private double lastKnownRiderDistance;

		public ClimbWidget(VisualElement root) : base(root)
		{
			customizationManager = IoC.Get<IRideScreenCustomizationManager>();

			graph = root.AssertQ("RouteProfile");
			playerPositionMarker = graph.AssertQ("PlayerPosition");
			playerPositionTail = playerPositionMarker.AssertQ("Tail");

			infoBox = root.AssertQ("ProgressInfo");
			elevationValueLabel = infoBox.Q<Label>("ElevationValue");

			routeNameBox = infoBox.Q("RouteNameBox");
			routeNameLabel = routeNameBox.Q<Label>("RouteName");

			// Initialize
			elevationValueLabel.text = "+0.0";
			playerPositionMarker.style.left = 0;
			playerPositionTail.style.top = 0;

			graph.generateVisualContent += DrawRouteProfile;
		}

		public void SetRider(SydenorRider riderToSet)
		{
			// Warmup and cooldown free ride riders are ignored, so the earlier rider stays; any
			// other rider that is not an IRouteRider becomes null.
			if (riderToSet is FreeRideRider { IsWarmupOrCooldownRider: true })
			{
				return;
			}

			rider = riderToSet as IRouteRider;
		}

		public void Init(RideScreenVariant variant, RouteDetail routeToSet)
		{
			rideScreenVariant = variant;

			route = routeToSet;
			routeNameLabel.text = route?.RouteOverview?.Name ?? string.Empty;

			UpdateOptions();

			SparseUpdate();

			lastKnownRiderDistance = 0;
			RegisterUpdateFunc(SparseUpdate, TimeSpan.Zero);
		}

		private void UpdateOptions()
		{
			var climbWidget = customizationManager.GetClimbWidget(rideScreenVariant);

			var nameBoxVisible = climbWidget.RouteNameVisibility;
			// With the name hidden, the elevation value is centred in the info box.
			infoBox.style.justifyContent = nameBoxVisible ? Justify.SpaceBetween : Justify.Center;
			routeNameBox.SetDisplay(nameBoxVisible);
		}

		private void SparseUpdate()
		{
			if (route == null)
			{
				return;
			}

			var riderDistance = (float)(rider?.RouteDistance ?? lastKnownRiderDistance);
			lastKnownRiderDistance = riderDistance;
			var riderSpeed = rider?.GetCurrentValue(SydenorAttribute.Speed) ?? 0;
			// A NaN speed is read as 0 so the window calculation gets a number.
			riderSpeed = double.IsNaN(riderSpeed) ? 0 : riderSpeed;

			GetRouteCanvasMapping(riderDistance, (float)riderSpeed);
			playerPositionMarker.style.left = riderPosition.x;
			playerPositionMarker.style.top = riderPosition.y - /*player marker height*/4;
			// The tail stretches from the marker down to the bottom edge of the graph.
			playerPositionTail.style.height = graph.contentRect.height - riderPosition.y;

			// Slope is a fraction, so multiplying by 100 gives percent; only the first formatted
			// part is shown.
			var slope = (float)(rider?.Route.GetSlope(riderDistance) ?? 0) * 100;
			elevationValueLabel.text = Units.FormatSlopeParts(slope, true)[0];

			graph.MarkDirtyRepaint();
		}

		private void DrawRouteProfile(MeshGenerationContext mgc)
		{
			// Skips drawing while the widget is hidden or the last mapping failed.
			if (route == null || !Root.GetDisplay() || routeMapping == Rect.zero)
			{
				return;
			}

			var profileContentRect = mgc.visualElement.contentRect;

			var graphSamples = PrepareRouteProfileSamples(routeMapping, relevantGeometry);

			var normalizedHeights = graphSamples.Select(x => (x.Altitude - routeMapping.yMin) / routeMapping.height).ToArray();
			// Flips the axis because UI y grows downward and reserves the line thickness. With
			// height 100 and thickness 8, a normalized 1 gives y = 0 and 0 gives y = 92.
			var yPositions = normalizedHeights.Select(x => profileContentRect.height - x * (profileContentRect.height - GraphLineThickness) - GraphLineThickness).ToArray();
			var xPositions = graphSamples.Select(x => x.PositionX * profileContentRect.width).ToArray();

			var data = graphSamples.Select((x, i) => new RouteGraphPainter.RouteDrawData
			{
				X = xPositions[i],
				Y = yPositions[i],
				Color = x.Color
			}).ToList();

			RouteGraphPainter.DrawSpacedRouteMesh(mgc, data, GraphIntervalSpacing);
			RouteGraphPainter.DrawSpacedRouteLine(mgc, data, GraphLineThickness, GraphIntervalSpacing);
		}

		/// <summary>
		/// Each point takes its colour from the slope to the next point, and the last point reuses
		/// the previous colour; x is 0 to 1 across the window.
		/// </summary>
		private static List<(float Altitude, float PositionX, Color Color)> PrepareRouteProfileSamples(Rect routeMapping, IReadOnlyList<RouteGeometryPointData> geometry)
		{
			var points = new List<(float altitude, float positionX, Color color)>();
			for (int i = 0; i < geometry.Count; i++)
			{
				var color = i >= geometry.Count - 1
					? points.Last().color
					: RouteGraphPainter.RouteSlopeColor(
						geometry[i].Altitude,
						geometry[i + 1].Altitude,
						geometry[i + 1].Distance - geometry[i].Distance
					);

				var positionX = (float)VTMath.InverseLerp(routeMapping.xMin, routeMapping.xMax, geometry[i].Distance);

				points.Add(((float)geometry[i].Altitude, positionX, color));
			}
			return points;
		}

		private void GetRouteCanvasMapping(float riderDistance, float speed)
		{
			var geometry = route?.Geometry;
			var totalRouteDistance = (float)(route?.RouteOverview?.DistanceMeters ?? double.NaN);
			var contentRect = graph.contentRect;

			// When the route or layout is unusable, the state is cleared so DrawRouteProfile skips
			// drawing.
			if (geometry == null || geometry.Count < 2 || float.IsNaN(totalRouteDistance) || float.IsNaN(contentRect.width) || float.IsNaN(contentRect.height) || contentRect.width < 10 || contentRect.height < 10)
			{
				routeMapping = Rect.zero;
				riderPosition = Vector2.zero;
				relevantGeometry = new List<RouteGeometryPointData>();
				return;
			}

			var distanceRange = UseFixedGraphDistance
				? Mathf.Min(totalRouteDistance, GraphDistanceRangeMetresMax)
				: Mathf.Clamp(GraphDistancePrefSeconds * speed, GraphDistanceRangeMetresMin, Mathf.Min(totalRouteDistance, GraphDistanceRangeMetresMax));

			// The rider sits a quarter of the way across unless the window hits a route end. On a
			// 1000 m route with a 240 m window, a rider at 500 gives 440 to 680. A rider at 900
			// gives 760 to 1000 with an offset of 1 - 100/240, about 0.58. A rider at 20 gives 0
			// to 240 with an offset of 20/240, about 0.08.
			var riderMarkerNormalizedOffset = 0.25f;
			var leftDistance = riderDistance - riderMarkerNormalizedOffset * distanceRange;
			var rightDistance = leftDistance + distanceRange;

			if (rightDistance > totalRouteDistance)
			{
				rightDistance = totalRouteDistance;
				leftDistance = totalRouteDistance - distanceRange;
				riderMarkerNormalizedOffset = 1 - ((rightDistance - riderDistance) / distanceRange);
			}
			else if (leftDistance < 0)
			{
				leftDistance = 0;
				rightDistance = distanceRange;
				riderMarkerNormalizedOffset = riderDistance / distanceRange;
			}

			LastDistanceRange = (leftDistance, rightDistance);

			// The last point at or before the window start, or index 0 if none is found.
			var leftPointIndex = geometry.Select((point, i) => (point, i)).LastOrDefault(x => x.point.Distance <= leftDistance).i;
			// The first point at or after the window end, or the last index if the route ends
			// sooner.
			var rightPointIndex = geometry.Select((point, i) => new { point.Distance, i }).FirstOrDefault(x => x.Distance >= rightDistance)?.i ?? geometry.Count - 1;

			relevantGeometry = geometry.Skip(leftPointIndex).Take(rightPointIndex - leftPointIndex + 1).ToList();
			// The first and last slice points are replaced by interpolated points exactly at the
			// window edges, so the drawn profile spans the full width.
			relevantGeometry[0] = new RouteGeometryPointData
			{
				Altitude = VTMath.Lerp(
					geometry[leftPointIndex].Distance,
					geometry[leftPointIndex].Altitude,
					geometry[leftPointIndex + 1].Distance,
					geometry[leftPointIndex + 1].Altitude,
					leftDistance
				),
				Distance = leftDistance
			};

			relevantGeometry[^1] = new RouteGeometryPointData
			{
				Altitude = VTMath.Lerp(
					geometry[rightPointIndex - 1].Distance,
					geometry[rightPointIndex - 1].Altitude,
					geometry[rightPointIndex].Distance,
					geometry[rightPointIndex].Altitude,
					rightDistance
				),
				Distance = rightDistance
			};

			var maxRouteGeometryHeight = (float)relevantGeometry.Max(x => x.Altitude);
			var minRouteGeometryHeight = (float)relevantGeometry.Min(x => x.Altitude);
			var routeGeometryHeight = maxRouteGeometryHeight - minRouteGeometryHeight;

			const float ElevationNormalizationFactor = MaxRouteNormalizationFactor;
			// Minimum altitude span to show. With a 200 px high, 322 px wide graph and a 240 m
			// window, this is (160/320)·240/3 = 40 m, so flatter windows are widened to 40 m
			// around their centre.
			var referenceElevationDelta = ((contentRect.height - BottomMargin) / (contentRect.width - 2)) * distanceRange / ElevationNormalizationFactor;

			if (routeGeometryHeight < referenceElevationDelta)
			{
				// fixed geometry height so non-hilly routes don't get too exaggerated
				var verticalMargin = referenceElevationDelta / 2;
				var heightCenter = (maxRouteGeometryHeight + minRouteGeometryHeight) / 2;

				maxRouteGeometryHeight = heightCenter + verticalMargin;
				minRouteGeometryHeight = heightCenter - verticalMargin;
			}

			// Consider BottomMargin in mapping calculations
			minRouteGeometryHeight -= (BottomMargin / contentRect.height) * routeGeometryHeight;
			routeGeometryHeight = maxRouteGeometryHeight - minRouteGeometryHeight;

			// Get rider position
			var beforeRider = relevantGeometry.LastOrDefault(x => x.Distance <= riderDistance);
			var afterRider = relevantGeometry.FirstOrDefault(x => x.Distance >= riderDistance);

			if (beforeRider != null && afterRider != null)
			{
				var pointHeight = (float)VTMath.Lerp(beforeRider.Distance, beforeRider.Altitude, afterRider.Distance, afterRider.Altitude, riderDistance);
				var normalizedY = (pointHeight - minRouteGeometryHeight) / routeGeometryHeight;
				riderPosition = new Vector2(riderMarkerNormalizedOffset * contentRect.width, contentRect.height - normalizedY * contentRect.height);
			}

			// Read by DrawRouteProfile to map sample altitudes and distances onto the graph.
			routeMapping = new Rect(leftDistance, minRouteGeometryHeight, rightDistance - leftDistance, routeGeometryHeight);
		}

		#region Customization

		/// <summary>
		/// Shows the widget with the mock route and a placeholder name, with the rider a fifth of
		/// the way along the route and a fixed slope label.
		/// </summary>
		void ICustomizableMock.MockInit(RideScreenVariant variant)
		{
			rideScreenVariant = variant;
			route = CustomizationMockDataStore.Route;
			var distance = (float)route.RouteOverview.DistanceMeters;
			routeNameLabel.text = I18n.Get("ClimbWidgetRouteNamePlaceholder");

			UpdateOptions();

			MockUpdate();

			async void MockUpdate()
			{
				// Validate native UI state
				while (Root.panel != null && float.IsNaN(graph.contentRect.height))
				{
					await Task.Delay(10);
				}

				GetRouteCanvasMapping(distance * 0.2f, 0);

				playerPositionMarker.style.left = riderPosition.x;
				playerPositionMarker.style.top = riderPosition.y - /*player marker height*/4;
				playerPositionTail.style.height = graph.contentRect.height - riderPosition.y;

				elevationValueLabel.text = "+1.2";

				graph.MarkDirtyRepaint();
			}
		}

		void ICustomizableEditation.OnCustomizeEdit()
		{
			// Opens the customization screen; its callback rebuilds the mock view and then raises
			// OnCustomizeReload.
			var screen = UitkScreensManager.Instance.InstantiateScreen<ClimbWidgetCustomizationScreen>();
			screen.Init(
				rideScreenVariant,
				() =>
				{
					((ICustomizableMock)this).MockInit(rideScreenVariant);
					OnCustomizeReload?.Invoke();
				}
			);

			Screens.Push(screen);
		}

		void ICustomizableEditation.OnCustomizeReset()
		{
			// Replaces the stored settings for this variant with the defaults.
			customizationManager.SetClimbWidget(rideScreenVariant, _ => ClimbWidgetCustomization.CreateDefault(rideScreenVariant));
		}

		void ICustomizableAffected.OnCustomizeUpdate()
		{
			// Re-reads the stored options so the route name visibility follows the change.
			UpdateOptions();
		}

		#endregion
	}
}
