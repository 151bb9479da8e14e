using System;
using System.Collections.Generic;
using System.Linq;
using Mapbox.Utils;
using PeldaRia.GeoMaths;

namespace PeldaRia.Trajectories
{
    /// <summary>
    /// A route as points with their distances from the start; values between points are interpolated
    /// along the segment.
    /// </summary>
    public class Trajectory : ITrajectory
    {
        /// <summary>
        /// GetBearingSmooth looks this many metres back and ahead.
        /// </summary>
        private const double BearingSmoothingMeters = 25;

        private GeoPoint[] points = Array.Empty<GeoPoint>();
        private double[] distances = Array.Empty<double>();
        private double[] climbs = Array.Empty<double>();

        public int PointCount => points.Length;

        public double Length => distances.Length == 0 ? 0 : distances[distances.Length - 1];

        /// <summary>
        /// The sum of all rises in metres.
        /// </summary>
        public double Climb { get; private set; }

        public Vector2dBounds Bounds { get; private set; }

        public GeoPoint this[int index] => points[index];

        public void Load(IEnumerable<GeoPoint> geoPoints, IEnumerable<double> pointDistances)
        {
            var newPoints = geoPoints.ToArray();
            var newDistances = pointDistances.ToArray();
            if (newPoints.Length != newDistances.Length)
            {
                throw new ArgumentException($"{newPoints.Length} points but {newDistances.Length} distances");
            }
            points = newPoints;
            distances = newDistances;
            Climb = 0;
            climbs = new double[points.Length];
            for (var i = 1; i < points.Length; i++)
            {
                Climb += Math.Max(0, points[i].alt - points[i - 1].alt);
                climbs[i] = Climb;
            }
            Bounds = points.Length == 0
                ? default
                : new Vector2dBounds(points.Min(p => p.lat), points.Min(p => p.lon), points.Max(p => p.lat), points.Max(p => p.lon));
        }

        /// <summary>
        /// The index of the point that starts the segment holding the distance, within 0 and PointCount - 2.
        /// </summary>
        public int GetIndex(double distance)
        {
            if (points.Length < 2)
            {
                return 0;
            }
            var index = Array.BinarySearch(distances, distance);
            if (index < 0)
            {
                index = ~index - 1;
            }
            return Math.Clamp(index, 0, points.Length - 2);
        }

        public double GetDistanceAt(int index) => distances[index];

        public GeoPoint GetPoint(double distance)
        {
            if (points.Length < 2)
            {
                return points.Length == 1 ? points[0] : default;
            }
            var index = GetIndex(distance);
            var span = distances[index + 1] - distances[index];
            var t = span <= 0 ? 0 : Math.Clamp((distance - distances[index]) / span, 0, 1);
            return GeoPoint.Lerp(points[index], points[index + 1], t);
        }

        public GeoPoint GetPointAt(int index) => points[index];

        public Vector2d GetLatLon(double distance) => GetPoint(distance).latLon;

        public Vector2d GetLatLonAt(int index) => points[index].latLon;

        public double GetElevation(double distance) => GetPoint(distance).alt;

        public double GetElevationAt(int index) => points[index].alt;

        /// <summary>
        /// The sum of rises in metres from the start up to the distance.
        /// </summary>
        public double GetClimb(double distance)
        {
            if (points.Length == 0)
            {
                return 0;
            }
            var index = GetIndex(distance);
            return climbs[index] + Math.Max(0, GetElevation(distance) - points[index].alt);
        }

        /// <summary>
        /// The slope of the segment from point segment to the next one, as a fraction (0.05 is 5 %).
        /// </summary>
        public double GetSlopeAtSegment(int segment)
        {
            if (points.Length < 2)
            {
                return 0;
            }
            segment = Math.Clamp(segment, 0, points.Length - 2);
            var run = distances[segment + 1] - distances[segment];
            return run <= 0 ? 0 : (points[segment + 1].alt - points[segment].alt) / run;
        }

        /// <summary>
        /// The slope (a fraction) of the segment holding the distance.
        /// </summary>
        public double GetSlope(double distance) => GetSlopeAtSegment(GetIndex(distance));

        public double GetSlopeFast(double distance) => GetSlope(distance);

        /// <summary>
        /// The bearing of the segment from point segment to the next one, in degrees from north.
        /// </summary>
        public double GetBearingAt(int segment)
        {
            if (points.Length < 2)
            {
                return 0;
            }
            segment = Math.Clamp(segment, 0, points.Length - 2);
            return GeoMath.Bearing(points[segment], points[segment + 1]);
        }

        /// <summary>
        /// The bearing from a point a little behind the distance to one a little ahead of it.
        /// </summary>
        public double GetBearingSmooth(double distance)
        {
            var from = GetPoint(Math.Max(0, distance - BearingSmoothingMeters));
            var to = GetPoint(Math.Min(Length, distance + BearingSmoothingMeters));
            return from.lat == to.lat && from.lon == to.lon ? GetBearingAt(GetIndex(distance)) : GeoMath.Bearing(from, to);
        }

        /// <summary>
        /// The route distance of the place on the route closest to the given one; error is how far
        /// that place is from it, in metres. NaN without a segment.
        /// </summary>
        public double FindClosestPoint(double latitude, double longitude, out double error)
        {
            error = double.NaN;
            var best = double.NaN;
            // Segments are projected on a plane around the point, metres east and north.
            var metersPerDegreeLat = Math.PI * GeoMath.EarthRadius / 180;
            var metersPerDegreeLon = metersPerDegreeLat * Math.Cos(latitude * Math.PI / 180);
            for (var i = 0; i + 1 < points.Length; i++)
            {
                double ax = (points[i].lon - longitude) * metersPerDegreeLon, ay = (points[i].lat - latitude) * metersPerDegreeLat;
                double bx = (points[i + 1].lon - longitude) * metersPerDegreeLon, by = (points[i + 1].lat - latitude) * metersPerDegreeLat;
                double dx = bx - ax, dy = by - ay;
                var lengthSquared = dx * dx + dy * dy;
                var t = lengthSquared <= 0 ? 0 : Math.Clamp(-(ax * dx + ay * dy) / lengthSquared, 0, 1);
                double px = ax + t * dx, py = ay + t * dy;
                var d = Math.Sqrt(px * px + py * py);
                if (double.IsNaN(error) || d < error)
                {
                    error = d;
                    best = distances[i] + t * (distances[i + 1] - distances[i]);
                }
            }
            return best;
        }
    }
}
