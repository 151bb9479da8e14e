/*
 * Addresses the ride settings screen for one route, storing the route id both as a property and as
 * the "route-id" address parameter.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class RideSettingsScreenAddress : BaseScreenAddress
    {
        public int RouteId { get; }
        
        public const string RouteIdParamName = "route-id";

        public RideSettingsScreenAddress(int routeId) : base(ScreenType.RideSettingsScreen, AddressParameters.Builder()
            .Add(RouteIdParamName, routeId)
            .Build())
        {
            RouteId = routeId;
        }
    }
}
