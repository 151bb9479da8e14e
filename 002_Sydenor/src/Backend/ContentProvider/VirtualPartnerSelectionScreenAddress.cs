/*
 * Address of the virtual partner selection screen for one route, keeping the route id both as the
 * "route-id" parameter and as an integer property.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class VirtualPartnerSelectionScreenAddress : BaseScreenAddress
    {
        public const  string RouteIdParamName       = "route-id";
        public        int    RouteId                { get; }

        public VirtualPartnerSelectionScreenAddress(int routeId) : base(
            ScreenType.VirtualPartnerSelectionScreen, AddressParameters.Builder().Add(RouteIdParamName, routeId).Build())
        {
            RouteId = routeId;
        }
    }
}
