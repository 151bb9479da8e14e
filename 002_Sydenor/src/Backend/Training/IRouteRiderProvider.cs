using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Finds a rider of the training by its Firebase UID.
    /// </summary>
    public interface IRouteRiderProvider
    {
        IRouteRider GetRider(string firebaseUid);
    }
}
