/*
 * Screen address for a route's detail screen that carries the route id as the "route-id"
 * parameter. The id is also kept as a property.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.Route.Content
{
    public class RouteDetailScreenAddress : BaseScreenAddress
    {
        public int RouteId { get; }

        public RouteDetailScreenAddress(int routeId, bool asLongTermChallengeRoute = false) : base(ScreenType.RouteDetailScreen, GetAddressParameters(routeId, asLongTermChallengeRoute))
        {
            RouteId = routeId;
        }

        private static AddressParameters GetAddressParameters(int routeId, bool asLongTermChallengeRoute)
        {
            var builder = AddressParameters.Builder().Add("route-id", routeId);
            if (asLongTermChallengeRoute)
            {
                // The flag is only added when true, so a plain route detail address has the
                // route-id parameter alone.
                builder.Add("long-term-challenge-route", true);
            }

            return builder.Build();
        }
    }
}
