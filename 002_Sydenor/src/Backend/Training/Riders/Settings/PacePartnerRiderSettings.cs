/*
 * Adds to the artificial-rider settings what a pace partner is created with: display name, gender,
 * avatar URL, its definition, and switches for power noise, fixed power and a starting speed.
 */
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.Settings
{
    /// <summary>
    /// Settings of a pace partner riding at its definition's W/kg.
    /// </summary>
    public class PacePartnerRiderSettings : ArtificialRiderSettings
    {
        public string UserName { get; set; }
        public UserGender Gender { get; set; }
        public string AvatarUrl { get; set; }
        public PacePartnerRiderDefinition PacePartner { get; set; }
        public bool ApplyPowerNoise { get; set; }
        public double InitialSpeed { get; set; }
        public bool UseFixedPower { get; set; }
    }
}
