/*
 * Message carrying a read-only list of route overviews, kept by reference without a copy or a null
 * check.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Route.Model
{
    public class RouteOverviewsRefreshedMessage
    {
        public IReadOnlyList<RouteOverview> Routes { get; }

        public RouteOverviewsRefreshedMessage(IReadOnlyList<RouteOverview> routes)
        {
            Routes = routes;
        }
    }
}
