/*
 * Parses route JSON text. Recommendations and overview lists go through typed deserialization,
 * while route geometry is read from a generic dictionary. ParseRouteGeometry turns the text into a
 * dictionary, takes its "geometry" and "video_points" arrays, and maps each entry into a point
 * object through the private helpers. The resulting arrays become the Geometry and VideoPoints
 * that RouteDetail later checks in CheckConsistency.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Api;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Utils;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using System.Collections.Generic;
using System.Text.Json;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Training.Riders;
using MPCommon.Messages;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Detail
{
    public static class RouteDataFactory
    {
        #region geometry constants

        /// <summary>
        /// These keys match the JsonPropertyName attributes on RouteGeometryVideoPointsData and
        /// RouteVideoPointData, so the dictionary path and typed deserialization read the same
        /// JSON. Changing one side alone makes them disagree.
        /// </summary>
        private const string Geometry = "geometry";
        private const string VideoPoints = "video_points";
        private const string Distance = "distance";
        private const string Time = "time";
        private const string Latitude = "latitude";
        private const string Longitude = "longitude";
        private const string Altitude = "altitude";

        #endregion

        public static RecommendRoutesResponseData ParseRecommendRoutes(string json) =>
            JsonUtils.ToObject<RecommendRoutesResponseData>(json);

        public static RouteOverviewData[] ParseRouteOverviewList(string json) =>
            JsonUtils.ToObject<RouteOverviewData[]>(json);

        public static RouteGeometryVideoPointsData ParseRouteGeometry(string json)
            => ParseRouteGeometry(JsonUtils.ToDictionary(json));

        private static RouteGeometryVideoPointsData ParseRouteGeometry(IDictionary<string, object> data)
            => new()
            {
                Geometry = ParseGeometryPoints(data.GetJsonArray(Geometry)),
                VideoPoints = ParseRouteVideoPoints(data.GetJsonArray(VideoPoints)),
            };

        private static RouteVideoPointData[] ParseRouteVideoPoints(IList<object> data) =>
            data.ParseList(ParseVideoPoint).ToArray();

        /// <summary>
        /// Each field is read with 0 as its default value, so an entry missing distance or time
        /// still yields a point.
        /// </summary>
        private static RouteVideoPointData ParseVideoPoint(IDictionary<string, object> data) =>
            new()
            {
                Distance = data.GetDouble(Distance, 0),
                VideoTime = data.GetDouble(Time, 0),
            };

        private static RouteGeometryPointData[] ParseGeometryPoints(IList<object> data) =>
            data.ParseList(ParseGeometryPoint).ToArray();

        private static RouteGeometryPointData ParseGeometryPoint(IDictionary<string, object> data) =>
            new()
            {
                Latitude = data.GetDouble(Latitude, 0),
                Longitude = data.GetDouble(Longitude, 0),
                Distance = data.GetDouble(Distance, 0),
                Altitude = data.GetDouble(Altitude, 0),
            };
    }
}
