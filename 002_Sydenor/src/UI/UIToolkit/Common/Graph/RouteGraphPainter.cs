using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.RouteSegments.Model;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Graph
{
    /// <summary>
    /// Draws route elevation profiles: it samples a route's altitude (lap by lap), maps altitudes
    /// onto a canvas, and paints the profile line, coloured by slope, with a translucent area under
    /// it. The spaced variants leave a gap between neighbouring points.
    /// </summary>
    public static class RouteGraphPainter
    {
        public struct RouteDrawData
        {
            public float X;
            public float Y;
            public Color Color;
        }

        private static readonly Color SegmentColor = new Color(1f, 0.55f, 0f);

        /// <summary>Slope colour by grade (%): descents light blue, flat green, then yellow, orange, red, dark red.</summary>
        public static Color RouteSlopeColor(double slopePercent) => slopePercent switch
        {
            < -1 => new Color(0.3f, 0.75f, 0.95f),
            < 2 => new Color(0.25f, 0.8f, 0.35f),
            < 5 => new Color(0.98f, 0.85f, 0.2f),
            < 8 => new Color(0.98f, 0.55f, 0.1f),
            < 12 => new Color(0.9f, 0.2f, 0.15f),
            _ => new Color(0.6f, 0.05f, 0.1f)
        };

        public static Color RouteSlopeColor(double altitudeFrom, double altitudeTo, double distance) =>
            RouteSlopeColor(distance > 0 ? (altitudeTo - altitudeFrom) / distance * 100 : 0);

        /// <summary>
        /// The distance/altitude window that maps the route onto the canvas: x spans the route,
        /// y spans its altitudes with room below so the lowest point stays bottomMargin pixels
        /// above the bottom. Rect.zero when there is nothing to draw.
        /// </summary>
        public static Rect GetRouteCanvasMapping(IReadOnlyList<RouteGeometryPointData> geometry, float routeDistance,
            Rect canvas, float lineThickness, float bottomMargin)
        {
            var drawableHeight = canvas.height - lineThickness - bottomMargin;
            if (geometry == null || geometry.Count < 2 || canvas.width <= 0 || drawableHeight <= 0 || routeDistance <= 0)
            {
                return Rect.zero;
            }

            var minAltitude = (float)geometry.Min(p => p.Altitude);
            var maxAltitude = (float)geometry.Max(p => p.Altitude);
            var range = Mathf.Max(maxAltitude - minAltitude, 1f);
            var below = bottomMargin * range / drawableHeight;
            return new Rect(0, minAltitude - below, routeDistance, range + below);
        }

        /// <summary>
        /// Altitude samples spread evenly over the whole ride (all laps when lapCount is above 1),
        /// each with its slope colour, the colour of a live segment it lies on (clear when none),
        /// and how many route points fell into it. A route whose altitudes spread less than
        /// minimalHeight metres is drawn flat, at its lowest altitude.
        /// </summary>
        public static List<(float heightValue, Color color, Color routeSegmentColor, int sampleCount)> PrepareRouteProfileSamples(
            IReadOnlyList<RouteGeometryPointData> geometry, IReadOnlyList<RouteSegment> segments, float samples,
            float minimalHeight, int lapCount = 1, double lapDistance = 0)
        {
            var result = new List<(float, Color, Color, int)>();
            var count = (int)samples;
            if (geometry == null || geometry.Count < 2 || count < 2)
            {
                return result;
            }

            var lapLength = lapDistance > 0 ? lapDistance : geometry[geometry.Count - 1].Distance;
            var total = lapCount > 1 ? lapLength * lapCount : geometry[geometry.Count - 1].Distance;
            var step = total / (count - 1);
            var lowest = geometry.Min(p => p.Altitude);
            var flat = geometry.Max(p => p.Altitude) - lowest < minimalHeight;
            var index = 0;
            for (var i = 0; i < count; i++)
            {
                var distance = i * step;
                var lapPosition = lapCount > 1 && lapLength > 0 ? distance % lapLength : distance;
                var previous = index;
                if (lapPosition < geometry[index].Distance)
                {
                    index = 0;
                }
                while (index < geometry.Count - 2 && geometry[index + 1].Distance < lapPosition)
                {
                    index++;
                }

                var a = geometry[index];
                var b = geometry[index + 1];
                var t = b.Distance > a.Distance ? Math.Clamp((lapPosition - a.Distance) / (b.Distance - a.Distance), 0, 1) : 0;
                var altitude = flat ? lowest : a.Altitude + (b.Altitude - a.Altitude) * t;
                var color = flat ? RouteSlopeColor(0) : RouteSlopeColor(a.Altitude, b.Altitude, b.Distance - a.Distance);
                var onSegment = segments != null && segments.Any(s => lapPosition >= s.StartPointDistanceMeters && lapPosition <= s.EndPointDistanceMeters);
                result.Add(((float)altitude, color, onSegment ? SegmentColor : Color.clear, Math.Max(1, index - previous)));
            }
            return result;
        }

        public static void DrawRouteLine(MeshGenerationContext mgc, IReadOnlyList<RouteDrawData> data, float thickness) =>
            DrawSpacedRouteLine(mgc, data, thickness, 0);

        public static void DrawSpacedRouteLine(MeshGenerationContext mgc, IReadOnlyList<RouteDrawData> data, float thickness, float spacing)
        {
            var painter = mgc.painter2D;
            painter.lineWidth = thickness;
            for (var i = 0; i < data.Count - 1; i++)
            {
                if (data[i].Color.a <= 0)
                {
                    continue;
                }
                var (from, to) = Shrink(data[i], data[i + 1], spacing);
                painter.strokeColor = data[i].Color;
                painter.BeginPath();
                painter.MoveTo(from);
                painter.LineTo(to);
                painter.Stroke();
            }
        }

        public static void DrawRouteMesh(MeshGenerationContext mgc, IReadOnlyList<RouteDrawData> data, float alpha) =>
            DrawSpacedRouteMesh(mgc, data, 0, alpha);

        /// <summary>The area under the line down to the canvas bottom, one quad per pair of points.</summary>
        public static void DrawSpacedRouteMesh(MeshGenerationContext mgc, IReadOnlyList<RouteDrawData> data, float spacing, float alpha = 0.42f)
        {
            var quads = data.Count - 1;
            if (quads <= 0)
            {
                return;
            }

            var bottom = mgc.visualElement.contentRect.height;
            var vertices = new Vertex[quads * 4];
            var indices = new ushort[quads * 6];
            for (var i = 0; i < quads; i++)
            {
                var (from, to) = Shrink(data[i], data[i + 1], spacing);
                var color = data[i].Color;
                color.a *= alpha;
                vertices[i * 4] = new Vertex { position = new Vector3(from.x, from.y, Vertex.nearZ), tint = color };
                vertices[i * 4 + 1] = new Vertex { position = new Vector3(to.x, to.y, Vertex.nearZ), tint = color };
                vertices[i * 4 + 2] = new Vertex { position = new Vector3(to.x, bottom, Vertex.nearZ), tint = color };
                vertices[i * 4 + 3] = new Vertex { position = new Vector3(from.x, bottom, Vertex.nearZ), tint = color };
                var v = (ushort)(i * 4);
                indices[i * 6] = v;
                indices[i * 6 + 1] = (ushort)(v + 1);
                indices[i * 6 + 2] = (ushort)(v + 2);
                indices[i * 6 + 3] = v;
                indices[i * 6 + 4] = (ushort)(v + 2);
                indices[i * 6 + 5] = (ushort)(v + 3);
            }

            var mesh = mgc.Allocate(vertices.Length, indices.Length);
            mesh.SetAllVertices(vertices);
            mesh.SetAllIndices(indices);
        }

        private static (Vector2 From, Vector2 To) Shrink(RouteDrawData a, RouteDrawData b, float spacing)
        {
            var from = new Vector2(a.X, a.Y);
            var to = new Vector2(b.X, b.Y);
            if (spacing <= 0)
            {
                return (from, to);
            }
            var direction = to - from;
            var length = direction.magnitude;
            var cut = Mathf.Min(spacing / 2, length / 2);
            var unit = length > 0 ? direction / length : Vector2.zero;
            return (from + unit * cut, to - unit * cut);
        }
    }
}
