/*
 * Supplies an in-memory cached lookup of the countries that have routes. It asks the routes client
 * for country codes and matches each code, ignoring case, against the known ISO 3166 countries. It
 * then stores each matched country under its translated display name, or under the known name when
 * no translation exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using MPCommon.Messages;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.UI.Common;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route.Search.Cache
{
    public class CountriesCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, Dictionary<string, CountryIso3166>>
    {
        private readonly IBffRoutesClient routesClient;

        public CountriesCacheItemProvider(ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup, IBffRoutesClient routesClient) : base(currentDateTimeProvider, setup)
        {
            this.routesClient = routesClient;
        }

        /// <summary>
        /// The cache key is never read, so every key resolves to the same full country list.
        /// </summary>
        protected override async Task<Dictionary<string, CountryIso3166>> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            var countryCodes = await routesClient.GetCountriesHavingRoutesAsync(ct);
            var countries = new Dictionary<string, CountryIso3166>();
            foreach (var code in countryCodes)
            {
                var translatedCountryName = I18n.Get("Country" + code);
                // This is a linear search of all known countries for each code, comparing
                // two-letter codes while ignoring case, so "de" and "DE" find the same entry.
                var cachedCountry = CountryIso3166Extensions.Countries.Values.FirstOrDefault(c => string.Equals(c.TwoLetterCode, code, StringComparison.OrdinalIgnoreCase));
                // Uses the known country name when no translation exists; I18n then returns the
                // key itself.
                if (string.IsNullOrEmpty(translatedCountryName) || translatedCountryName == "Country" + code)
                {
                    translatedCountryName = cachedCountry?.Name ?? code;
                }
                // A code with no known country is dropped here even though a name was worked out.
                // If two codes end up with the same display name, the later one replaces the
                // earlier.
                if(cachedCountry != null) countries[translatedCountryName] = cachedCountry;
            }

            return countries;
        }
    }
}
