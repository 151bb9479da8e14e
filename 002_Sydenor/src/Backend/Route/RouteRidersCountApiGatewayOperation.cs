/*
 * Builds an authenticated GET request to routes/riders/count for one route. The route id is sent
 * as a query parameter, each attempt times out after 15 seconds, and failed attempts are retried
 * under a constant-delay retry policy.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Route
{
	public class RouteRidersCountApiGatewayOperation : BaseAuthApiGatewayOperation<RidersCountResponseData>
	{
		private const string Endpoint = "routes/riders/count";
		   
		public RouteRidersCountApiGatewayOperation(int routeId, CancellationToken cancellationToken = new CancellationToken()) : base(
			HttpMethod.Get, 
			Endpoint, 
			cancellationToken: cancellationToken, 
			retryPolicy: new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(2,2).Build())
		{
			Timeout = TimeSpan.FromSeconds(15);
			AppendQueryParam("routeId", routeId);
			
		}

	}
}
