using System;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Utils
{
    public static class GenderExtensions
    {
        /// <summary>
        /// The services send "male" or "female"; "female" in any case is Female, anything else
        /// (a missing value included) is Male.
        /// </summary>
        public static UserGender ToSydenorGender(this string gender) =>
            string.Equals(gender, "female", StringComparison.OrdinalIgnoreCase) ? UserGender.Female : UserGender.Male;
    }
}
