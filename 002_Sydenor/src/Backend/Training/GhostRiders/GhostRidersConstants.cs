using System.Collections.Generic;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.GhostRiders
{
    public static class GhostRidersConstants
    {
        /// <summary>Avatar preset ids of the ghost riders keyed by gender, the generic riders' presets.</summary>
        public static readonly IReadOnlyDictionary<UserGender, string> Presets = new Dictionary<UserGender, string>
        {
            { UserGender.Male, "470" },
            { UserGender.Female, "471" }
        };
    }
}
