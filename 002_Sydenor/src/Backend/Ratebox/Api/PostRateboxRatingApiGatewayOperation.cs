/*
 * Builds the authenticated POST request that submits a ratebox rating and reports only whether the
 * server accepted it.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Ratebox.Model;

namespace Sydenor.Backend.Ratebox.Api
{
	public class PostRateboxRatingApiGatewayOperation : BaseAuthApiGatewayOperation<bool>
	{
		private const string Endpoint = "/ratebox/rating";

		public PostRateboxRatingApiGatewayOperation(
			RateboxRatingRequestData data,
			CancellationToken cancellationToken = default) :
			base(
				HttpMethod.Post,
				Endpoint,
				cancellationToken: cancellationToken)
		{
			// The rating object is serialized as the JSON request body when the operation is
			// built.
			SetJsonBody(data);
		}

		/// <summary>
		/// The body is never read: the result is true only for a non-null response whose status
		/// code is 2xx.
		/// </summary>
		protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
		{
			return Task.FromResult(response != null && response.IsSuccessStatusCode);
		}
	}
}
