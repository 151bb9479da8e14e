/*
 * Downloads route geometry and video points from the given CDN URL, reading the full response
 * content before parsing. It turns the JSON text into data with
 * RouteDataFactory.ParseRouteGeometry, the same parser the geometry file cache uses.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Route.Api
{
    public class GetRouteGeometryVideoPointsApiOperation : BaseCdnOperation<RouteGeometryVideoPointsData>
    {
        public GetRouteGeometryVideoPointsApiOperation(string url, CancellationToken ct = default) : base(new Uri(url), HttpCompletionOption.ResponseContentRead, null, ct)
        {
        }

        protected override RouteGeometryVideoPointsData ParseResponseData(string jsonData)
        {
            return RouteDataFactory.ParseRouteGeometry(jsonData);
        }
    }
}
