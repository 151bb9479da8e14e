/*
 * Builds the career levels request; it overrides no parsing, so the base class reads the reply as
 * a list of main levels.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// Authenticated GET of the career levels tree, with a 10-second timeout.
    /// </summary>
    public class CareerLevelsApiGatewayOperation : BaseAuthApiGatewayOperation<List<CareerMainLevelData>>
    {
        private const string FeatureUriPath = "/career/levels";

        public CareerLevelsApiGatewayOperation(
            CancellationToken cancellationToken = default) : base(HttpMethod.Get, $"{FeatureUriPath}", cancellationToken: cancellationToken)
        {
            // Assigned after the base constructor runs, so it replaces any timeout the base set.
            Timeout = TimeSpan.FromSeconds(10);
        }
    }
}
