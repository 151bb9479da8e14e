/*
 * Derives completion from an overview: a null overview or a last position at most zero means not
 * ridden; otherwise the position is compared with the distance.
 */
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Route.Extensions
{
    public static class RouteOverviewExtensions
    {
        public static RouteCompletion GetRouteCompletion(this RouteOverview routeOverview)
        {
            if (routeOverview == null)
            {
                return RouteCompletion.NotRidden;
            }
            
            if (routeOverview.LastPosition <= 0)
            {
                return RouteCompletion.NotRidden;
            }

            // E.g. on a 5000 m route, position 5000 is completed and 4999 is in progress.
            if (routeOverview.DistanceMeters <= routeOverview.LastPosition)
            {
                return RouteCompletion.Completed;
            }

            return RouteCompletion.InProgress;
        }
    }
}
