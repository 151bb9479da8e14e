/*
 * A settable GhostRidersCount plus a parameterless Update method.
 */
namespace Sydenor.UI.Training.GhostRiders
{
    public interface IGhostRidersController
    {
        int GhostRidersCount { get; set; }

        void Update();
    }
}
