/*
 * Fetches route collection lists for the cache layer: ResolveInternal, an override of the cache
 * base class, maps one of two fixed string keys to a request for either the user's collections or
 * the global collections from the routes client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider.Advanced;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Route.RouteCollection.Cache
{
    /// <summary>
    /// Provider for RouteCollection BFF contracts.
    /// </summary>
    public class RouteCollectionCacheItemProvider : BaseBffDetailCacheItemProvider<IList<RouteCollectionContractData>>
    {
        /// <summary>
        /// Source of both collection lists; the provider holds no other state, so a result depends
        /// only on the key and this client.
        /// </summary>
        private readonly IBffRoutesClient routesClient;

        /// <summary>
        /// User collection id.
        /// </summary>
        public const string UserCollectionItemId = "UserCollectionItemId";

        /// <summary>
        /// Global collection id.
        /// </summary>
        public const string GlobalCollectionItemId = "GlobalCollectionItemId";

        /// <summary>
        /// Constructor.
        /// </summary>
        public RouteCollectionCacheItemProvider(
            IBffRoutesClient routesClient,
            ICurrentDateTimeProvider currentDateTimeProvider,
            SydenorCacheSetup setup)
            : base(currentDateTimeProvider, setup)
        {
            this.routesClient = routesClient;
        }

        /// <inheritdoc />
        protected override async Task<IList<RouteCollectionContractData>> ResolveInternal(
            SydenorCacheStringKey id,
            CancellationToken ct)
        {
            // Keys are matched exactly and case-sensitively; any other key throws
            // ArgumentOutOfRangeException, and the cancellation token is passed straight to the
            // client calls.
            return id.Key switch
            {
                UserCollectionItemId   => await routesClient.GetRouteCollectionsAsync(ct),
                GlobalCollectionItemId => await routesClient.GetGlobalRouteCollectionsAsync(ct),
                _                      => throw new ArgumentOutOfRangeException($"Id: {id} is not supported")
            };
        }
    }
}
