/*
 * Turns a "show-route" deep-link URI into a message carrying the route id, which the constructor
 * reads from the "route-id" parameter.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.DeepLink
{
    public class ShowRouteDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-route";
        private const string RouteIdParameterCaption = "route-id";
        
        public int RouteId { get; }
        
        public ShowRouteDeepLinkMessage(Uri uri): base(UriHostAction, uri)
        {
            // A URI whose route-id cannot be read as an int throws ArgumentException, so no
            // instance exists without a RouteId.
            if (!TryGetParameterAsInt(ParseParametersFromUri(uri), RouteIdParameterCaption, out var routeId))
            {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{RouteIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            RouteId = routeId;
        }
    }
}
