/*
 * Cache key for route geometry. Its Key is the route id alone, so two URLs for the same route map
 * to the same Key. The serialized form is the route id and the escaped URL joined by "/". Escaping
 * turns the URL's own slashes into %2F, so Init can split on "/" and expect exactly two parts,
 * throwing otherwise.
 */
using System;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Route.Cache
{
    public sealed class RouteGeometryVideoPointsCacheKey : BaseSydenorCacheKey
    {
        public RouteGeometryVideoPointsCacheKey()
        {
        }

        public RouteGeometryVideoPointsCacheKey(int routeId, string url)
        {
            RouteId = routeId.ToString();
            Url = url;

            Key = RouteId;
            SerializationData = string.Join('/', routeId, Uri.EscapeDataString(url));
        }

        public string RouteId { get; private set; }
        public string Url { get; private set; }

        public override string Key { get; protected set; }

        public override void Init(string serializationData)
        {
            base.Init(serializationData);

            var idParts = serializationData.Split('/');
            if (idParts.Length != 2)
            {
                throw new ArgumentException(nameof(serializationData));
            }

            RouteId = idParts[0];
            Url = Uri.UnescapeDataString(idParts[1]);

            Key = RouteId;
        }
    }
}
