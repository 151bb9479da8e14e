using Sydenor.Backend.User;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Converts between the user gender and the gender codes of the avatar catalog ("male",
    /// "female"); an unknown or missing code gives the enum's first value.
    /// </summary>
    public static class GenderExtensions
    {
        public static string ConvertGender(this UserGender gender) => gender == UserGender.Female ? "female" : "male";

        public static UserGender ConvertGender(this string code) => code.ToSydenorGender();
    }
}
