/*
 * Power is the zero default; Speed and Custom follow it.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderSpeedSource
    {
        Power = 0,
        Speed = 1,
        Custom = 2,
    }
}
