/*
 * Builds the GET request for routes similar to one item. It has no retry policy and parses the
 * response as route recommendations.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Recommendation.Api
{
	public class RecommendSimilarRoutesApiGatewayOperation : BaseRecommendRoutesApiGatewayOperation
	{
		private const string Endpoint = "/recommendation/routes-to-item";

		public RecommendSimilarRoutesApiGatewayOperation(string recombeeItemId, string scenario, int count, CancellationToken ct = default) 
			: base(HttpMethod.Get, Endpoint, ct)
		{
			// The item id is sent under the query name "itemId".
			AppendQueryParam("itemId", recombeeItemId);
			AppendQueryParam("count", count);
			AppendQueryParam("scenario", scenario);
		}
	}
}
