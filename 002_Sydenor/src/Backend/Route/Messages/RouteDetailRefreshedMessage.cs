/*
 * Message carrying one route detail, stored as given without a null check.
 */
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Route.Messages
{
    public class RouteDetailRefreshedMessage
    {
        public RouteDetail RouteDetail { get; }

        public RouteDetailRefreshedMessage(RouteDetail routeDetail)
        {
            RouteDetail = routeDetail;
        }
    }
}
