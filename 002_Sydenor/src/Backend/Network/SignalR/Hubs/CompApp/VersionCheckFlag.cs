/*
 * Power-of-two values, so they combine bitwise: CompVersion | ArVersion is 12.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public enum VersionCheckFlag
    {
        None = 0,
        CompProtocolVersion = 1,
        ArProtocolVersion = 2,
        CompVersion = 4,
        ArVersion = 8
    }
}
