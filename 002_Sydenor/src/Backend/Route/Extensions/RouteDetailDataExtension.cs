using Sydenor.Backend.Route.Detail;
using PeldaRia.Backend.Utils;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using System.Linq;

namespace Sydenor.Backend.Route.Extensions
{
    public static class RouteDetailDataExtension
    {
        /// <summary>
        /// Changes whenever geometry or video points change, since both are serialized and hashed
        /// together.
        /// </summary>
        public static string GeoAndVideoHash(this RouteDetail data)
        {
            return InsecureHasher.HashUtf8(
                JsonUtils.ToJSON(data.Geometry) + JsonUtils.ToJSON(data.VideoPoints));
        }

        /// <summary>
        /// Validates that route detail is not missing any required lists and distance matches in all lists.
        /// </summary>
        public static bool CheckRouteConsistency(this RouteDetail routeDetail)
        {
            // Null checks come first because every later rule reads RouteOverview and Geometry.
            if (routeDetail?.RouteOverview == null)
            {
                return false;
            }

            // At least two points are needed to describe a path with a start and an end.
            if (routeDetail.Geometry == null || routeDetail.Geometry.Count < 2)
            {
                return false;
            }

            // Exact equality of doubles: 1000.0 against 999.9999 fails.
            bool geoMatchesTotalDistance = routeDetail.RouteOverview.DistanceMeters == routeDetail.Geometry.Last().Distance;

            if (!routeDetail.HasVideo)
            {
                return geoMatchesTotalDistance;
            }

            // has video
            if (routeDetail.VideoPoints == null || routeDetail.VideoPoints.Count < 2)
            {
                return false;
            }

            if (routeDetail.IsAr)
            {
                // video and geo should have the same length for AR
                return geoMatchesTotalDistance && routeDetail.VideoPoints.Last().Distance == routeDetail.RouteOverview.DistanceMeters;
            }

            // normal MR video can have a lower distance than the total distance.
            return geoMatchesTotalDistance && routeDetail.VideoPoints.Last().Distance <= routeDetail.RouteOverview.DistanceMeters;
        }
    }
}
