/*
 * Authenticated GET request to the career user-overview path that returns CareerHistogramData
 * through the gateway base class. The constructor forwards the cancellation token and then sets a
 * ten-second timeout.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Career.Histogram
{
    public class CareerHistogramApiGatewayOperation : BaseAuthApiGatewayOperation<CareerHistogramData>
    {
        private const string FeatureUriPath = "/career/user-overview";
     
        public CareerHistogramApiGatewayOperation(
            CancellationToken cancellationToken = default) : base(HttpMethod.Get, $"{FeatureUriPath}", cancellationToken: cancellationToken)
        {
            Timeout = TimeSpan.FromSeconds(10);
        }
    }
}
