/*
 * Downloads a URL with a given Cookie header and returns the response body as text, unchanged.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Route.PacePartner.Api
{
	public class PacePartnerPassApiOperation : BaseCdnOperation<string>
	{
		public PacePartnerPassApiOperation(string url, string cookie, CancellationToken ct = default(CancellationToken))
			: base(new Uri(url), HttpCompletionOption.ResponseContentRead, null, ct)
		{
			// TryAddWithoutValidation adds the cookie without checking the header's format, and it
			// runs when the request headers are built.
			headersAddActions.Add((headers) => headers.TryAddWithoutValidation("Cookie", cookie));
		}

		protected override string ParseResponseData(string zippedData)
		{
			return zippedData;
		}
	}
}
