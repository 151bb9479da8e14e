/*
 * Builds the GET request for route recommendations for the user in a given scenario. It uses the
 * base overload without a retry policy.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Recommendation.Api
{
	public class RecommendRoutesApiGatewayOperation : BaseRecommendRoutesApiGatewayOperation
	{
		private const string Endpoint = "/recommendation/routes-to-user";

		public RecommendRoutesApiGatewayOperation(string scenario, int count, CancellationToken ct = default) : base(
			HttpMethod.Get,
			Endpoint,
			ct)
		{
			// The scenario is not checked here; whatever value is given is appended as it is.
			AppendQueryParam("scenario", scenario);
			AppendQueryParam("count", count);
		}
	}
}
