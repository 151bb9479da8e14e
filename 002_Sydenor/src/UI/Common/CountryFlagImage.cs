using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// Flag of a country given by its ISO 3166 alpha-2 code, loaded from the flag resources. An
    /// unknown code shows no texture.
    /// </summary>
    public class CountryFlagImage : UIRawImage
    {
        private const string FlagsPath = "Images/Flags/";

        /// <summary>
        /// Codes that have a flag resource.
        /// </summary>
        public static readonly string[] CountryCodes =
        {
            "at", "au", "be", "br", "ca", "ch", "cz", "de", "dk", "es", "fi", "fr", "gb", "hu", "ie", "it", "jp", "nl",
            "no", "nz", "pl", "pt", "se", "sk", "us", "za"
        };

        private string countryCode;

        public string CountryCode
        {
            get => countryCode;
            set
            {
                countryCode = value;
                Texture = LoadTexture(value);
            }
        }

        /// <summary>
        /// The flag as a sprite, or null for an unknown code.
        /// </summary>
        public static Sprite CreateSprite(string countryCode)
        {
            var texture = LoadTexture(countryCode);
            return texture == null
                ? null
                : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        private static Texture2D LoadTexture(string countryCode) =>
            string.IsNullOrEmpty(countryCode) ? null : Resources.Load<Texture2D>(FlagsPath + countryCode.Trim().ToLowerInvariant());
    }
}
