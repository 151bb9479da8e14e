/*
 * Sets up a GET request to the gateway's localization-resources path that expects a JSON response
 * typed as a list of LocalazyTranslationData, with a ten-second timeout.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Translation;

namespace Sydenor.Translation
{
    public class TranslationsGatewayApiOperation : BaseApiGatewayOperation<System.Collections.Generic.List<LocalazyTranslationData>>
    {
        private const string TranslationsUriPath = "/localization-resources";
        
        public TranslationsGatewayApiOperation(CancellationToken cancellationToken = default) : base(HttpMethod.Get, TranslationsUriPath, cancellationToken: cancellationToken)
        {
            // These are set in the constructor body, after the base constructor has run, so they
            // hold once construction finishes.
            Timeout = TimeSpan.FromSeconds(10);
            AcceptJsonAsResponse = true;
        }
    }
}
