/*
 * Caches recommended route lists per scenario and also offers uncached calls for "next routes".
 * Every request goes through the shared request manager on the ServiceRequests queue, and only the
 * Routes list is taken from each response.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Recommendation.Api;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Recommendation.Cache
{
    public class RecommendedRoutesCacheItemProvider : BaseRecommendationsCacheItemProvider<RouteOverviewData>
    {
        public RecommendedRoutesCacheItemProvider(
            HttpRequestManager requestManager, 
            ICurrentDateTimeProvider currentDateTimeProvider, 
            SydenorCacheSetup setup) : base(requestManager, currentDateTimeProvider, setup)
        {
        }

        /// <summary>
        /// The cache key's Key string is used as the scenario, and the count is
        /// RecommendationConstants.DefaultCount. So key "home" fetches the default number of routes
        /// for scenario "home".
        /// </summary>
        protected override async Task<List<RouteOverviewData>> ResolveOperation(SydenorCacheStringKey id, CancellationToken ct)
        {
            return await GetRecommendedRoutesAsync(id.Key, RecommendationConstants.DefaultCount, ct);
        }

        /// <summary>
        /// Public so that callers can fetch with a custom limit; this call bypasses the cache and
        /// does not raise OnCacheChanged.
        /// </summary>
        public async Task<List<RouteOverviewData>> GetRecommendedRoutesAsync(
            string scenario,
            int limit,
            CancellationToken ct)
        {
            var operation = new RecommendRoutesApiGatewayOperation(scenario, limit, ct);
            var recommendations = await operation.SendAsync(requestManager, QueueId.ServiceRequests);

            return recommendations.Routes;
        }

        /// <summary>
        /// Not used by the cache path. The operation's constructor throws ArgumentNullException for
        /// a null or empty recommendationId before anything is sent.
        /// </summary>
        public async Task<List<RouteOverviewData>> GetNextRoutesAsync(
            string recommendationId,
            int limit,
            CancellationToken ct)
        {
            var operation = new RecommendNextRoutesApiGatewayOperation(recommendationId, limit, ct);
            var recommendations = await operation.SendAsync(requestManager, QueueId.ServiceRequests);

            return recommendations.Routes;
        }
    }
}
