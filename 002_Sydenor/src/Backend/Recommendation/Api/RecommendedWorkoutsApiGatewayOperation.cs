/*
 * Builds the GET request for workout recommendations for the user in a scenario, parsed by the
 * base parser into RecommendedWorkoutsResponseData.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Recommendation.Model;

namespace Sydenor.Backend.Recommendation.Api
{
    public class RecommendedWorkoutsApiGatewayOperation : BaseAuthApiGatewayOperation<RecommendedWorkoutsResponseData>
    {
        private const string Endpoint = "/recommendation/workouts-to-user";

        public RecommendedWorkoutsApiGatewayOperation(string scenario, int count, CancellationToken ct = default) : base(
            HttpMethod.Get,
            Endpoint,
            ct)
        {
            // The scenario and count are appended with no validation.
            AppendQueryParam("scenario", scenario);
            AppendQueryParam("count", count);
        }
    }
}
