/*
 * Builds the GET request for trending routes. It has a constant-delay retry policy and parses the
 * JSON into a RouteOverviewData array with RouteDataFactory.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Route.Api
{
	public class TrendingRoutesApiGatewayOperation : BaseAuthApiGatewayOperation<RouteOverviewData[]>
	{
		private const string Endpoint = "routes/trending";

		/// <summary>
		/// Callers that omit the limit get 48 routes, sent as the query parameter "limit".
		/// </summary>
		public TrendingRoutesApiGatewayOperation(int limit = 48, CancellationToken cancellationToken = default) :
			base(
				HttpMethod.Get,
				Endpoint, 
				HttpCompletionOption.ResponseContentRead,
				new RetryHttpRequestAsyncPolicy.Builder()
					.WithConstDelay(2, 2)
					.Build(),
				cancellationToken: cancellationToken)
		{
			AppendQueryParam("limit", limit);
		}

		/// <summary>
		/// ParseRouteOverviewList replaces the generic deserialization, so the array shape is
		/// decided by RouteDataFactory.
		/// </summary>
		protected override RouteOverviewData[] ParseResponseData(string jsonData)
		{
			return RouteDataFactory.ParseRouteOverviewList(jsonData);
		}
	}
}
