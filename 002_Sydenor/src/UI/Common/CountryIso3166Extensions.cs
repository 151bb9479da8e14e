using System.Collections.Generic;
using MPCommon.Messages;
using Sydenor.Backend.Translation;
using UnityEngine;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// The built-in country table keyed by name, and a country's translated name and flag.
    /// </summary>
    public static class CountryIso3166Extensions
    {
        public static Dictionary<string, CountryIso3166> Countries
        {
            get
            {
                var countries = new Dictionary<string, CountryIso3166>();
                foreach (var country in CountryIso3166.Countries)
                    countries[country.Name] = country;
                return countries;
            }
        }

        /// <summary>
        /// The "Country" + code text, or the English name when there is no translation.
        /// </summary>
        public static string Translate(this CountryIso3166 country)
        {
            var key = "Country" + country.TwoLetterCode;
            var text = I18n.Get(key);
            return string.IsNullOrEmpty(text) || text == key ? country.Name : text;
        }

        public static Sprite CreateSprite(this CountryIso3166 country) => CountryFlagImage.CreateSprite(country.TwoLetterCode);
    }
}
