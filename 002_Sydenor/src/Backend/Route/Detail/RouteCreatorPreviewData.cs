/*
 * Route data for the creator preview, which RouteDetail's preview constructor reads into its
 * overview, AR properties and video set.
 */
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Detail
{
    [UsedImplicitly]
    public class RouteCreatorPreviewData
    {
        public string Name { get; set; }
        public double DistanceMeters { get; set; }
        public decimal AscendedMeters { get; set; }
        public string GeometryJsonUrl { get; set; }
        public RouteVideoSetData[] VideoSet { get; set; }
        public RouteArPropertiesData ArProperties { get; set; }
    }
}
