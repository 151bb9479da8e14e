/*
 * Caches the result of one fixed route search, the empty default query, under a single supported
 * key. ResolveInternal rejects any other key, then calls the BFF routes client with the empty
 * query's filters and limit. Storage and expiry are handled by SimpleInMemoryCacheItemProvider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Route.Cache
{
    public class DefaultRouteSearchCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, IList<RouteContractData>>
    {
        /// <summary>
        /// The only key this provider resolves; callers must ask for exactly this string.
        /// </summary>
        public const string DefaultRouteSearchQueryCacheKey = "default_route_search_query";
        
        private readonly IBffRoutesClient routesClient;

        public DefaultRouteSearchCacheItemProvider(
            IBffRoutesClient routesClient,
            ICurrentDateTimeProvider currentDateTimeProvider,
            SydenorCacheSetup setup) : base(currentDateTimeProvider, setup)
        {
            this.routesClient = routesClient ?? throw new ArgumentNullException(nameof(routesClient));
        }

        protected override async Task<IList<RouteContractData>> ResolveInternal(
            SydenorCacheStringKey id, CancellationToken ct)
        {
            // The comparison is exact and case-sensitive, so "Default_route_search_query" also
            // throws.
            if (id.Key != DefaultRouteSearchQueryCacheKey)
            {
                throw new ArgumentOutOfRangeException($"Id: {id} is not supported");
            }
            
            // SearchQuery.EmptyQuery supplies every filter, so the cached result is the unfiltered
            // first page.
            var query = SearchQuery.EmptyQuery;
            
            // The country and tag lists are joined with commas; for example, ["DE","AT"] becomes
            // "DE,AT", and empty lists become "". The search starts at skip 0 and takes the
            // query's Limit.
            return await routesClient.SearchRoutesAsync(
                query.SearchTerm,
                query.MinDistance,
                query.MaxDistance,
                query.MinAscended,
                query.MaxAscended,
                string.Join(",", query.Countries),
                string.Join(",", query.RouteTags),
                skip: 0,
                take: query.Limit,
                ct: ct
            );
        }
    }
}
