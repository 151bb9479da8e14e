/*
 * Builds the GET request for the routes that follow an earlier recommendation, with a
 * constant-delay retry policy and route parsing taken from BaseRecommendRoutesApiGatewayOperation.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Recommendation.Api
{
	public class RecommendNextRoutesApiGatewayOperation : BaseRecommendRoutesApiGatewayOperation
	{
		private const string Endpoint = "/recommendation/next-routes";

		public RecommendNextRoutesApiGatewayOperation(string recommendationId, int limit, CancellationToken cancellationToken = default) :
			base(
				HttpMethod.Get,
				Endpoint, 
				HttpCompletionOption.ResponseContentRead,
				new RetryHttpRequestAsyncPolicy.Builder()
					.WithConstDelay(2, 2)
					.Build(),
				cancellationToken: cancellationToken)
		{
			// An empty string is rejected as well as null, and both throw ArgumentNullException.
			if (string.IsNullOrEmpty(recommendationId))
			{
				throw new ArgumentNullException(nameof(recommendationId));
			}

			AppendQueryParam("recommendationId", recommendationId);
			// The limit is sent under the query name "count".
			AppendQueryParam("count", limit);
		}
	}
}
