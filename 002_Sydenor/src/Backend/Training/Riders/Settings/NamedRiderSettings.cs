using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders.Settings
{
    /// <summary>
    /// A simulated rider shown under a name, with its FTP (W) and its cadence (rpm) while pedalling.
    /// </summary>
    public class NamedRiderSettings : ArtificialRiderSettings
    {
        public string UserName { get; set; }
        public UserGender Gender { get; set; }
        public Color UserColor { get; set; }
        public double Ftp { get; set; }
        public string AvatarUrl { get; set; }
        public double DefaultCadence { get; set; }
    }

    public class GhostRiderSettings : NamedRiderSettings
    {
    }

    public class TutorialRiderSettings : NamedRiderSettings
    {
    }
}
