/*
 * Caches routes similar to a given route. ResolveOperation accepts only keys that start with
 * "RouteDetail-similarRoutes", reads the route id from the last "/"-separated segment, turns it
 * into a recommender item id and requests up to 48 similar routes. GetRecommendedRoutesToItemAsync
 * can also be called directly, without the cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Common.Enums;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.Recommendation.Api;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Recommendation.Cache
{
    public class RecommendedSimilarRoutesCacheItemProvider : BaseRecommendationsCacheItemProvider<RouteOverviewData>
    {
        public RecommendedSimilarRoutesCacheItemProvider(
            HttpRequestManager requestManager,
            ICurrentDateTimeProvider currentDateTimeProvider,
            SydenorCacheSetup setup) : base(requestManager, currentDateTimeProvider, setup)
        {
        }

        protected override Task<List<RouteOverviewData>> ResolveOperation(SydenorCacheStringKey id, CancellationToken ct)
        {
            // The same literal is used both as the required key prefix and as the scenario sent to
            // the API.
            const string similarRoutesCacheKey = "RouteDetail-similarRoutes";

            // Keys for other features are rejected with ArgumentOutOfRangeException before any
            // parsing.
            if (!id.Key.StartsWith(similarRoutesCacheKey))
            {
                throw new ArgumentOutOfRangeException(nameof(id.Key), "The provided cache item id is not supported.");
            }

            // For key "RouteDetail-similarRoutes/123" the split gives
            // ["RouteDetail-similarRoutes", "123"].
            var idSplitByForwardSlash = id.Key.Split('/');

            // Only the last segment is parsed, so "…/123" yields route id 123. A key with no slash
            // leaves the prefix itself as the last segment, the parse fails and ArgumentException
            // is thrown.
            if (!int.TryParse(idSplitByForwardSlash[idSplitByForwardSlash.Length - 1], out var routeId))
            {
                throw new ArgumentException("can not extract route is from cache key", nameof(id));
            }

            // The numeric route id is mapped to the recommender's item id for the Route entity
            // type.
            var recombeeItemId = RecommendationUtils.GetRecombeeItemId(routeId, EntityType.Route);

            // Not awaited here, so the returned task carries any failure of the request to the
            // caller.
            return GetRecommendedRoutesToItemAsync(recombeeItemId, "RouteDetail-similarRoutes", 48, ct);
        }
        
        public async Task<List<RouteOverviewData>> GetRecommendedRoutesToItemAsync(
            string recombeeItemId,
            string scenario,
            int limit,
            CancellationToken token)
        {
            // The similar-routes operation has no retry policy, so a failed request surfaces at
            // once.
            var apiOperation = new RecommendSimilarRoutesApiGatewayOperation(recombeeItemId, scenario, limit, token);
            var recommendations = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);

            return recommendations.Routes;
        }
    }
}
