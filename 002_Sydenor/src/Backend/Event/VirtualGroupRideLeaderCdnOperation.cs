/*
 * A CDN operation whose result is a map from SydenorAttribute to lists of doubles. The constructor
 * forwards the URI, optional retry policy and token to BaseCdnOperation, and ParseResponseAsync
 * turns the HTTP response into that map.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using PeldaRia.Utils;
using System.Threading.Tasks;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Event
{
    public class VirtualGroupRideLeaderCdnOperation : BaseCdnOperation<Dictionary<SydenorAttribute, List<double>>>
    {
        public VirtualGroupRideLeaderCdnOperation(Uri uri, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken ct = default)
            : base(uri, retryPolicy: retryPolicy, ct: ct)
        {
        }

        protected override async Task<Dictionary<SydenorAttribute, List<double>>> ParseResponseAsync(HttpResponseMessage response)
        {
            // Steps run innermost first: read the body as a JSON object, take its "timeseries"
            // value, base64-decode and gunzip it, then parse the resulting JSON into the attribute
            // map.
            return JsonUtils.ToObject<Dictionary<SydenorAttribute, List<double>>>(
                EncoderUtils.FromBase64GzipString(
                    JsonConvertor.GetString(
                        JsonUtils.ToObject<IDictionary<string, object>>(await response.Content.ReadAsStringAsync()),
                        "timeseries",
                        null)));
        }
    }
}
