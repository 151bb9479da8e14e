/*
 * A path of GeoPoints with a total Length, Climb and Bounds. Position is addressed either by point
 * index or by distance along the path, and each form returns a point, a lat/lon, an elevation or a
 * bearing. GetIndex and GetDistanceAt convert between the two forms. GetBearingAt takes a segment
 * index, not a point index.
 */
using Mapbox.Utils;
using PeldaRia.GeoMaths;

namespace PeldaRia.Trajectories
{
    public interface ITrajectory
    {
        int PointCount { get; }

        double Length { get; }

        double Climb { get; }

        Vector2dBounds Bounds { get; }

        GeoPoint this[int index] { get; }

        int GetIndex(double distance);
        double GetDistanceAt(int index);

        GeoPoint GetPoint(double distance);
        GeoPoint GetPointAt(int index);

        Vector2d GetLatLon(double distance);
        Vector2d GetLatLonAt(int index);

        double GetElevation(double distance);
        double GetElevationAt(int index);

        double GetBearingAt(int segment);
        double GetBearingSmooth(double distance);
    }
}
