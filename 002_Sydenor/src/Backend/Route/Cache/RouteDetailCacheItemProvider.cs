/*
 * Cache provider for route detail contracts. The base class handles caching, and this class only
 * supplies the fetch. A cache miss or refresh calls the routes client with the cache key's string
 * as the route identifier.
 */
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider.Advanced;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Route.Cache
{
    public class RouteDetailCacheItemProvider : BaseBffDetailCacheItemProvider<RouteDetailContractData>
    {
        private readonly IBffRoutesClient routesClient;

        public RouteDetailCacheItemProvider(IBffRoutesClient routesClient, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(currentDateTimeProvider, setup)
        {
            this.routesClient = routesClient;
        }

        protected override async Task<RouteDetailContractData> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            // id.Key is passed unchanged as the route identifier for the detail request.
            return await routesClient.GetRouteDetailAsync(id.Key, ct).ConfigureAwait(false);
        }
    }
}
