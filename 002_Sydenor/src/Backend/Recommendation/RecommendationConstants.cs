/*
 * Scenario name strings for recommendation requests, and a default count of 10.
 */
namespace Sydenor.Backend.Recommendation
{
    public static class RecommendationScenarios
    {
        public const string HomeTrendingRoutes = "Dashboard-TrendingRoutes";
        public const string HomeRecommendedWorkouts = "Dashboard-RecommendedWorkouts";
        public const string RouteSectionTrendingRoutes = "RouteSection-TrendingRoutes";

        /// <summary>
        /// Unlike the other hyphenated scenarios, this value's second part starts with a lowercase
        /// letter.
        /// </summary>
        public const string RouteDetailSimilarRoutes = "RouteDetail-similarRoutes";
        
        public const string RideNextRoute = "RideNextRoute";
        
        public const string LatestSydenorRoutes = "LatestSydenorRoutes";
        public const string FreeWorkoutRoute = "FreeWorkoutRoute";
    }

    public static class RecommendationConstants
    {
        public const int DefaultCount = 10;
    }
}
