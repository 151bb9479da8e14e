/*
 * Builds the GET request for the workouts that follow an earlier recommendation. It derives
 * straight from BaseAuthApiGatewayOperation, so the response is parsed into
 * RecommendedWorkoutsResponseData by the base parser, not by RouteDataFactory. A constant-delay
 * retry policy is passed to the base.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Recommendation.Api
{
    public class RecommendNextWorkoutsApiGatewayOperation : BaseAuthApiGatewayOperation<RecommendedWorkoutsResponseData>
    {
        private const string Endpoint = "/recommendation/next-workouts";

        public RecommendNextWorkoutsApiGatewayOperation(string recommendationId, int limit, CancellationToken cancellationToken = default) :
            base(
                HttpMethod.Get,
                Endpoint,
                HttpCompletionOption.ResponseContentRead,
                new RetryHttpRequestAsyncPolicy.Builder()
                    .WithConstDelay(2, 2)
                    .Build(),
                cancellationToken)
        {
            // Both null and an empty string throw ArgumentNullException before any query parameter
            // is appended.
            if (string.IsNullOrEmpty(recommendationId))
            {
                throw new ArgumentNullException(nameof(recommendationId));
            }

            AppendQueryParam("recommendationId", recommendationId);
            // The limit is sent as "count", so recommendation "r1" with limit 10 gives
            // "recommendationId=r1" and "count=10".
            AppendQueryParam("count", limit);
        }
    }
}
