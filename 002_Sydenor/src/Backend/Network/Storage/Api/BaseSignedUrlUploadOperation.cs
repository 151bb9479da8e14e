/*
 * Base for PUT uploads to a pre-signed URL, reading responses once headers arrive and retrying
 * with a linear-delay policy. Subclasses set the body. A success status with an empty body counts
 * as true, and anything else is left to the base operation's parsing.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ContentSetup;

namespace Sydenor.Backend.Network.Storage.Api
{
	public class BaseSignedUrlUploadOperation : BaseHttpApiOperation<bool>
	{
		protected BaseSignedUrlUploadOperation(string signedUrl, CancellationToken cancellationToken) 
			: base(HttpMethod.Put, new Uri(signedUrl),
				HttpCompletionOption.ResponseHeadersRead,
				new RetryHttpRequestAsyncPolicy.Builder()
					.WithLinearDelay(3, 5)
					.Build(), cancellationToken)
		{
		}
		
		/// <summary>
		/// A JSON body whose content type is plain application/json, with no charset.
		/// </summary>
		protected void SetJsonBodyNoCharset(string json) =>
			SetByteArrayBody(new OperationByteArrayContentSetup(Encoding.UTF8.GetBytes(json ?? string.Empty), "application/json"));

		protected override async Task<bool> ParseResponseAsync(HttpResponseMessage response)
		{
			var body = response.Content != null ? await response.Content.ReadAsStringAsync() : string.Empty;
			// Example: a 200 with empty content returns true at once; a 200 with a body, or any
			// error status, goes to the base parser.
			if (response.IsSuccessStatusCode && string.IsNullOrEmpty(body))
			{
				return true;
			}			
			return await base.ParseResponseAsync(response);
		}
	}
}
