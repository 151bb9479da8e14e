/*
 * Authenticated GET request to the career user-status path that returns CareerInfoData through the
 * gateway base class, with a ten-second timeout set after base construction.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Career.CareerInfo
{
    public class CareerInfoApiGatewayOperation : BaseAuthApiGatewayOperation<CareerInfoData>
    {
        private const string FeatureUriPath = "/career/user-status";
        
        public CareerInfoApiGatewayOperation(
            CancellationToken cancellationToken = default) : base(HttpMethod.Get, $"{FeatureUriPath}", cancellationToken: cancellationToken)
        {
            Timeout = TimeSpan.FromSeconds(10);
        }
    }
}
