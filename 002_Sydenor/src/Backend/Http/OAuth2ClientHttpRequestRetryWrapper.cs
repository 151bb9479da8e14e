/*
 * Adapts an OAuth2Client and one HttpRequestMessage to IHttpRequestRetryWrapper, so a retry loop
 * can call CallAsync repeatedly for the same request.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Http
{
	public class OAuth2ClientHttpRequestRetryWrapper : IHttpRequestRetryWrapper
	{
		private readonly OAuth2Client client;
		private readonly HttpRequestMessage request;

		public OAuth2ClientHttpRequestRetryWrapper(OAuth2Client client, HttpRequestMessage request)
		{
			this.client = client;
			this.request = request;
		}

		public async Task<HttpResponseMessage> CallAsync(CancellationToken ct)
		{
			// Each call sends the message returned by CloneAsync and disposes it after the send,
			// so the stored request is never sent itself and stays available for later attempts.
			using (var toCall = await request.CloneAsync())
			{
				return await this.client.SendAsync(toCall, ct);
			}
		}
	}
}
