/*
 * Builds the authenticated GET request for the current ratebox info, parsed into RateboxInfoData.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Ratebox.Model;

namespace Sydenor.Backend.Ratebox.Api
{
	public class GetRateboxInfoApiGatewayOperation : BaseAuthApiGatewayOperation<RateboxInfoData>
	{
		/// <summary>
		/// This path has no parameters, so every instance calls the same URL.
		/// </summary>
		private const string Endpoint = "/ratebox/info";

		public GetRateboxInfoApiGatewayOperation(CancellationToken cancellationToken = default) :
			base(
				HttpMethod.Get,
				Endpoint,
				cancellationToken: cancellationToken)
		{
		}
	}
}
