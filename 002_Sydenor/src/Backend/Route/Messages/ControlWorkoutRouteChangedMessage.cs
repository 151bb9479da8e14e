// ReSharper disable once CheckNamespace

namespace Sydenor.Backend.Route.Messages
{
    public class ControlWorkoutRouteChangedMessage
    {
        public int RouteId { get; }
        public string RouteName { get; }

        /// <summary>
        /// RouteName is optional and stays null when not passed; both values are fixed once the
        /// message is built.
        /// </summary>
        public ControlWorkoutRouteChangedMessage(int routeId, string routeName=null)
        {
            RouteId = routeId;
            RouteName = routeName;
        }
    }
}
