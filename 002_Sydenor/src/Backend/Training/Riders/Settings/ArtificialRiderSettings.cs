using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Training.Riders.Settings
{
    /// <summary>
    /// Settings of a rider simulated on this machine, shown with the given avatar.
    /// </summary>
    public class ArtificialRiderSettings : RiderSettings
    {
        public UserAvatarSetup AvatarSetup { get; set; }
    }
}
