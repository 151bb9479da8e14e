/*
 * Caches the rider count for a route, keyed by the route id. ResolveInternal parses the key as an
 * integer, sends the riders-count request on the ServiceRequests queue and stores the count.
 * In-memory storage comes from SimpleInMemoryCacheItemProvider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Route.Cache
{
    public class RouteRidersCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, int>
    {
        internal const string Id = "route_riders_count";
        private readonly HttpRequestManager httpRequestManager;

        public RouteRidersCacheItemProvider(
            HttpRequestManager httpRequestManager,
            ICurrentDateTimeProvider currentDateTimeProvider, 
            SydenorCacheSetup setup) : base(currentDateTimeProvider, setup)
        {
            this.httpRequestManager = httpRequestManager ?? throw new ArgumentNullException(nameof(httpRequestManager));
        }

        protected override async Task<int> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            // int.Parse needs a purely numeric key such as "512"; a non-numeric key throws
            // FormatException before any request is sent.
            var operation = new RouteRidersCountApiGatewayOperation(int.Parse(id.Key), ct);
            var response = await operation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            // A null response is cached as 0 riders instead of throwing.
            return response?.Count ?? 0;
        }
    }
}
