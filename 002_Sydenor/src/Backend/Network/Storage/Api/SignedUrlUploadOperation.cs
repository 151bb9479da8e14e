/*
 * Uploads a media item's bytes, with its content type, by HTTP PUT to a signed URL, using a
 * linear-delay retry policy. The result is a bool. A response counts as success only when its
 * status is successful and its body is empty; anything else is handed to the base parser.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ContentSetup;
using Sydenor.Backend.Snapshots.Model;

namespace Sydenor.Backend.Network.Storage.Api
{
    public class SignedUrlUploadOperation : BaseHttpApiOperation<bool>
    {
        /// <summary>
        /// new Uri throws if signedUrl is null or not an absolute URI, before any request is built.
        /// </summary>
        public SignedUrlUploadOperation(string signedUrl, BaseSharedMediaInfo media, CancellationToken cancellationToken = default)
            : base(HttpMethod.Put, new Uri(signedUrl), HttpCompletionOption.ResponseHeadersRead,
                new RetryHttpRequestAsyncPolicy.Builder().WithLinearDelay(3, 5).Build(), cancellationToken)
        {
            var contentSetup = new OperationByteArrayContentSetup(media.Data, media.ContentType);
            SetByteArrayBody(contentSetup);
        }

        protected override async Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            var responseAsString = response.Content == null
                ? string.Empty
                : await response.Content.ReadAsStringAsync();

            // For example, a 200 with an empty body returns true, while a 200 with any body text
            // goes to the base parser.
            var success = response.IsSuccessStatusCode && string.IsNullOrEmpty(responseAsString);
            if (success)
            {
                return true;
            }

            return await base.ParseResponseAsync(response);
        }

    }
}
