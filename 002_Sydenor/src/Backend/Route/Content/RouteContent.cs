/*
 * Container ids for route collections, route swimlanes, video and search controls.
 */
namespace Sydenor.Backend.Route.Content
{
    public static class RouteContent
    {
        /// <summary>
        /// These two values are short names, without the SwimLaneContainerId suffix that their
        /// constant names carry.
        /// </summary>
        public const string SydenorGlobalCollectionsSwimLaneContainerId = "RouteGlobalCollections";
        public const string UserCollectionsSwimLaneContainerId = "RouteUserCollections";
        public const string RecommendedRoutesSectionSwimLaneContainerId = "RecommendedRoutesSectionSwimLaneContainerId";
        public const string LastSydenorRoutesSwimLaneContainerId = "LastSydenorRoutesSwimLaneContainerId";
        public const string TrendingRoutesContainerId = "TrendingRoutesContainerId";
        public const string IronManRoutesContainerId = "IronManRoutesContainerId";
        /// <summary>
        /// The value adds a Select prefix that the constant name lacks.
        /// </summary>
        public const string RouteAlternativesContainerId = "SelectRouteAlternativesContainerId";
        public const string VideoContainerId = "VideoContainerId";
        public const string SearchControlsContainerId = "SearchControlsContainerId";
    }
}
