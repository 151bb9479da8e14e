/*
 * Builds the country list on first use from the system's specific cultures. Each culture name is
 * tried as a region, and regions whose code is not two characters starting with a letter are
 * dropped. Cultures sharing a region collapse to the first one seen, and the result is ordered by
 * English name with ordinal comparison.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MPCommon.Messages
{
    /// <summary>
    /// A country by its ISO 3166 codes, with its English name. Countries lists those the system's
    /// region data knows, by name.
    /// </summary>
    public class CountryIso3166
    {
        /// <summary>
        /// Lazy's default thread-safe mode runs LoadCountries at most once, even when several
        /// threads read Countries at the same moment.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<CountryIso3166>> countries = new Lazy<IReadOnlyList<CountryIso3166>>(LoadCountries);

        public CountryIso3166(string twoLetterCode, string threeLetterCode, string name)
        {
            TwoLetterCode = twoLetterCode;
            ThreeLetterCode = threeLetterCode;
            Name = name;
        }

        public static IReadOnlyList<CountryIso3166> Countries => countries.Value;

        public string TwoLetterCode { get; }

        public string ThreeLetterCode { get; }

        public string Name { get; }

        public override string ToString() => TwoLetterCode;

        /// <summary>
        /// Grouping by code makes de-CH, fr-CH and it-CH yield a single CH entry.
        /// </summary>
        private static IReadOnlyList<CountryIso3166> LoadCountries() =>
            CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(culture => TryRegion(culture.Name))
                .Where(region => region != null && region.TwoLetterISORegionName.Length == 2 && char.IsLetter(region.TwoLetterISORegionName[0]))
                .GroupBy(region => region.TwoLetterISORegionName)
                .Select(group => group.First())
                .Select(region => new CountryIso3166(region.TwoLetterISORegionName, region.ThreeLetterISORegionName, region.EnglishName))
                .OrderBy(country => country.Name, StringComparer.Ordinal)
                .ToList();

        /// <summary>
        /// A culture name that maps to no region yields null here instead of an exception, so one
        /// such culture does not abort the whole list.
        /// </summary>
        private static RegionInfo TryRegion(string cultureName)
        {
            try
            {
                return new RegionInfo(cultureName);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
