/*
 * Builds a route summary from contract data: id, name, distance, ascent, completion coins and
 * simplified geometry.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Event.Model {
    public class EventRoute {
        public int Id { get; }
        public string Name { get; }
        public double DistanceMeters { get; }
        public double AscendedMeters { get; }
        public int CoinsForCompletion { get; }
        public RouteGeometryPointData[] SimplifiedGeometryPoints { get; }

        /// <summary>
        /// container must be non-null; every field is read from it directly.
        /// </summary>
        public EventRoute(EventRouteData container) {
            Id = container.Id;
            Name = container.Name;
            DistanceMeters = container.DistanceMeters;
            AscendedMeters = container.AscendedMeters;
            CoinsForCompletion = container.CoinsForCompletion;
            // The contract's simplified points are converted into RouteGeometryPointData values
            // through an extension method.
            SimplifiedGeometryPoints = container.SimplifiedGeometryPoints.ToRouteGeometryPointData();
        }
    }
}
