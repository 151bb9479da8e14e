/*
 * GET operation for the Strava live segments of a route. For example, routeId 35375 requests
 * "providers/strava/live-segments/routes/35375". An HTTP 400 answer is treated as empty rather
 * than as an error.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;

namespace Sydenor.Backend.LiveSegment.Api
{
	public class GetStravaLiveSegmentsApiOperation : BaseAuthApiGatewayOperation<LiveSegmentsInfoData>
	{
		private const string Endpoint = "providers/strava/live-segments/routes";

		public GetStravaLiveSegmentsApiOperation(int routeId, CancellationToken cancellationToken = default)
			: base(HttpMethod.Get, $"{Endpoint}/{routeId}",
				retryPolicy: new RetryHttpRequestAsyncPolicy.Builder()
					.WithConstDelay(maxRetryCount: 2, delayInSeconds: 2).Build(),
				cancellationToken: cancellationToken)
		{
			// Skips the basic response validator for 400 so that status does not fail the request;
			// a null response still goes through the validator.
			ValidationHandlerBuilder.WithCustomization<BasicResponseValidator>(
				async (validator, response, ct) =>
				{
					if (response?.StatusCode == HttpStatusCode.BadRequest)
					{
						return;
					}

					await validator.InvokeValidationAsync(response, ct);
				});
		}

		protected override async Task<LiveSegmentsInfoData> ParseResponseAsync(HttpResponseMessage response)
		{
			// Returning null here makes LiveSegmentManager.ConvertRouteLiveSegments produce a
			// result that holds the route id and no segments.
			if (response?.StatusCode == HttpStatusCode.BadRequest)
			{
				return null;
			}

			return await base.ParseResponseAsync(response);
		}
	}
}
