/*
 * Speed is the zero default; Custom is the alternative source.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderRouteDistanceSource
    {
        Speed = 0,
        Custom = 1,
    }
}
