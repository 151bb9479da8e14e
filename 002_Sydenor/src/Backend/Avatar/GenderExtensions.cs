using System;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Converts between the user gender and the gender codes of the avatar catalog ("male",
    /// "female"); an unknown or missing code gives the enum's first value.
    /// </summary>
    public static class GenderExtensions
    {
        public static string ConvertGender(this UserGender gender) => gender == UserGender.Female ? "female" : "male";

        public static UserGender ConvertGender(this string code) =>
            string.Equals(code, "female", StringComparison.OrdinalIgnoreCase) ? UserGender.Female : UserGender.Male;
    }
}
