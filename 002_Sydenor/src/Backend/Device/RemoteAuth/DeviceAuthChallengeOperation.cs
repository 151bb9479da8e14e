using System;
using System.Net.Http;
using Sydenor.Backend.Http.RequestManager;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager.ContentSetup;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.RemoteAuth
{
    /// <summary>
    /// Posts a device authentication challenge to the backend and returns the raw reply bytes.
    /// </summary>
    public class DeviceAuthChallengeOperation : BaseAuthHttpApiOperation<byte[]>
    {
        private const string EndpointPath = "handshake/authenticate";
        private const string ContentType = "application/protobuf";

        /// <summary>
        /// Transient HTTP failures are retried by a linear-delay policy; the token cancels both the
        /// request and its retries.
        /// </summary>
        public DeviceAuthChallengeOperation(byte[] challengeDataPayload, CancellationToken ct = default) : base(
            HttpMethod.Post,
            AppConfig.SydenorApiUrl,
            EndpointPath,
            retryPolicy: new RetryHttpRequestAsyncPolicy.Builder()
                .WithLinearDelay(3, 2)
                .Build(),
            cancellationToken: ct
        )
        {
            // The reply is protobuf bytes, so it must not be parsed as JSON. Accept and the body
            // both use the protobuf content type.
            AcceptJsonAsResponse = false;
            headersAddActions.Add(headers => headers.Accept.TryParseAdd(ContentType));
            var byteArrayContentSetup = new OperationByteArrayContentSetup(challengeDataPayload, ContentType);
            SetByteArrayBody(byteArrayContentSetup);
        }

        protected override async Task<byte[]> ParseResponseAsync(HttpResponseMessage response)
        {
            // Missing content becomes an empty array, which the caller treats as nothing to write
            // to the device.
            return response.Content != null ? await response.Content.ReadAsByteArrayAsync() : Array.Empty<byte>();
        }
    }
}
