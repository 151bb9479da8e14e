/*
 * Answers, for a given peer id, whether rider info may be requested.
 */
namespace Sydenor.Backend.Multiplayer
{
    public interface IRiderInfoRequestCounter
    {
        bool CanRequestRiderInfo(int peerId);
    }
}
