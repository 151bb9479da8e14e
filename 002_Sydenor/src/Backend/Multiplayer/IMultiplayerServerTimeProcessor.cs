/*
 * Takes a server time-to-start integer and exposes a double ServerTimeCorrection.
 */
namespace Sydenor.Backend.Multiplayer
{
    public interface IMultiplayerServerTimeProcessor
    {
        void UpdateServerTimeToStart(int time);
        double ServerTimeCorrection { get; }
    }
}
