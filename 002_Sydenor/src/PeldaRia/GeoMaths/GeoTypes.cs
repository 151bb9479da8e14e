using System;
using Mapbox.Utils;

namespace PeldaRia.GeoMaths
{
    /// <summary>
    /// A place on the earth: latitude and longitude in degrees, altitude in metres.
    /// </summary>
    public readonly struct GeoPoint
    {
        public GeoPoint(double lat, double lon, double alt = 0)
        {
            this.lat = lat;
            this.lon = lon;
            this.alt = alt;
        }

        public readonly double lat;
        public readonly double lon;
        public readonly double alt;

        public Vector2d latLon => new Vector2d(lat, lon);

        public static GeoPoint Lerp(GeoPoint a, GeoPoint b, double t) =>
            new GeoPoint(a.lat + (b.lat - a.lat) * t, a.lon + (b.lon - a.lon) * t, a.alt + (b.alt - a.alt) * t);
    }

    public readonly struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public readonly double x;
        public readonly double y;
        public readonly double z;

        public static double Distance(Vector3d a, Vector3d b) =>
            Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    /// <summary>
    /// The latitudes and longitudes a set of points spans.
    /// </summary>
    public readonly struct Vector2dBounds
    {
        public Vector2dBounds(double south, double west, double north, double east)
        {
            South = south;
            West = west;
            North = north;
            East = east;
        }

        public double South { get; }
        public double West { get; }
        public double North { get; }
        public double East { get; }
    }

    public static class GeoMath
    {
        public const double EarthRadius = 6371000;

        /// <summary>
        /// The initial bearing from a to b in degrees, 0 north, clockwise, from 0 to 360.
        /// </summary>
        public static double Bearing(GeoPoint a, GeoPoint b)
        {
            var lat1 = ToRadians(a.lat);
            var lat2 = ToRadians(b.lat);
            var dLon = ToRadians(b.lon - a.lon);
            var y = Math.Sin(dLon) * Math.Cos(lat2);
            var x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }

        /// <summary>
        /// The great-circle distance between a and b in metres.
        /// </summary>
        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            var dLat = ToRadians(lat2 - lat1);
            var dLon = ToRadians(lon2 - lon1);
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }

    public static class Sphere
    {
        /// <summary>
        /// The mean radius of the WGS84 ellipsoid, (2a + b) / 3, in metres.
        /// </summary>
        public const double AverageRadiusOfCurvatureWGS84 = 6371008.7714;
    }

    public static class Transformation
    {
        /// <summary>
        /// Latitude and longitude in radians on a sphere of radius r to x, y, z (z towards the
        /// north pole, x towards longitude 0).
        /// </summary>
        public static void SphericalToCartesian(double lat, double lon, double r, out double x, out double y, out double z)
        {
            x = r * Math.Cos(lat) * Math.Cos(lon);
            y = r * Math.Cos(lat) * Math.Sin(lon);
            z = r * Math.Sin(lat);
        }
    }
}
