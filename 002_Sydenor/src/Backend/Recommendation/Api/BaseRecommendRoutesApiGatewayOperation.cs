/*
 * Common base for the route recommendation requests: it fixes the response type to
 * RecommendRoutesResponseData and replaces the default parsing with RouteDataFactory. Subclasses
 * pass only their method, path and options, then add their query parameters.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Recommendation.Api
{
	public abstract class BaseRecommendRoutesApiGatewayOperation : BaseAuthApiGatewayOperation<RecommendRoutesResponseData>
	{
		/// <summary>
		/// This overload passes on the completion option and retry policy, for subclasses that need
		/// retries.
		/// </summary>
		protected BaseRecommendRoutesApiGatewayOperation(
			HttpMethod method,
			string endpointPath,
			HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
			IRetryHttpRequestAsyncPolicy retryPolicy = default,
			CancellationToken cancellationToken = default) : base(method, endpointPath, completionOption, retryPolicy, cancellationToken)
		{
		}

		/// <summary>
		/// This overload uses the base class defaults for completion option and retry policy.
		/// </summary>
		protected BaseRecommendRoutesApiGatewayOperation(
			HttpMethod method, 
			string endpointPath,
			CancellationToken cancellationToken = default) 
			: base(method, endpointPath, cancellationToken)
		{
		}

		/// <summary>
		/// Route recommendations are parsed by RouteDataFactory.ParseRecommendRoutes rather than by
		/// the generic JSON deserialization.
		/// </summary>
		protected override RecommendRoutesResponseData ParseResponseData(string jsonData)
		{
			return RouteDataFactory.ParseRecommendRoutes(jsonData);
		}
	}
}
