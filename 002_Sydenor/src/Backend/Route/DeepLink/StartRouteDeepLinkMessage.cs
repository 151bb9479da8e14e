/*
 * Turns a "start-route" deep-link URI into a message carrying the route id, which the constructor
 * reads from the "route-id" parameter.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.DeepLink
{
    public class StartRouteDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "start-route";
        private const string RouteIdParameterCaption = "route-id";
        
        public int RouteId { get; }
        
        public StartRouteDeepLinkMessage(Uri uri): base(UriHostAction, uri)
        {
            // When route-id is missing or not an int, the constructor throws ArgumentException, so
            // every constructed instance has a RouteId.
            if (!TryGetParameterAsInt(ParseParametersFromUri(uri), RouteIdParameterCaption, out var routeId))
            {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{RouteIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            RouteId = routeId;
        }
    }
}
