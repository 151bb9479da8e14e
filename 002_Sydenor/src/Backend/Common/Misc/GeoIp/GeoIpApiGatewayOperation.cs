/*
 * Describes a GET request to the /geoips path, typed to yield GeoIpData, that completes only once
 * the whole response body is read and honors the caller's cancellation token.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Common.Misc.GeoIp
{
    public class GeoIpApiGatewayOperation : BaseApiGatewayOperation<GeoIpData>
    {
        private const string GeoIpUriPath = "/geoips";
        public GeoIpApiGatewayOperation(CancellationToken cancellationToken)
            : base(HttpMethod.Get, GeoIpUriPath, HttpCompletionOption.ResponseContentRead, null, cancellationToken)
        {
        }
    }
}
