using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.Settings
{
    /// <summary>
    /// Settings of a rider of the multiplayer session, known by its peer id.
    /// </summary>
    public class NetRiderSettings : RiderSettings
    {
        public int PeerId { get; set; }
        public string FirebaseUid { get; set; }
        public UserGender RiderGender { get; set; }
        public UserAvatarSetup AvatarSetup { get; set; }
        public int? ForceMalePresetId { get; set; }
        public int? ForceFemalePresetId { get; set; }
        public double RealityLevel { get; set; }
        public NetRiderTrainerType TrainerType { get; set; }
        public NetRiderRideMode RideMode { get; set; }
    }
}
