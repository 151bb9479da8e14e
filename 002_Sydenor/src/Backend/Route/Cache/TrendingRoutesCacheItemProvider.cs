/*
 * Caches the trending routes list. Any key resolves to the same request for 48 trending routes,
 * and the returned array is copied into a list for the read-only cache value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Route.Cache
{
    public class TrendingRoutesCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey,
        IReadOnlyList<RouteOverviewData>>
    {
        /// <summary>
        /// The key name used for this cache entry.
        /// </summary>
        internal const string Id = "trending_routes";
        private readonly HttpRequestManager httpRequestManager;

        public TrendingRoutesCacheItemProvider(
            HttpRequestManager httpRequestManager,
            ICurrentDateTimeProvider currentDateTimeProvider, 
            SydenorCacheSetup setup) : base(currentDateTimeProvider, setup)
        {
            this.httpRequestManager = httpRequestManager ?? throw new ArgumentNullException(nameof(httpRequestManager));
        }

        protected override async Task<IReadOnlyList<RouteOverviewData>> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            // The key is ignored and the limit is fixed at 48, matching the operation's default.
            var operation = new TrendingRoutesApiGatewayOperation(48, ct);
            // ToList copies the parsed array into a new List, which is stored as the IReadOnlyList
            // value.
            return (await operation.SendAsync(httpRequestManager, QueueId.ServiceRequests)).ToList();
        }
    }
}
