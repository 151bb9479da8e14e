/*
 * Deep link message for the "start-route-preview" action that requires a "route-detail-file"
 * parameter in the URI. Construction fails with an ArgumentException naming the host and the
 * original URI string when that parameter is missing, so a created message always has a route
 * detail file path.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Route.DeepLink
{
    public class StartRoutePreviewDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "start-route-preview";
        private const string RouteDetailFilePathParameterCaption = "route-detail-file";

        public string RouteDetailFilePath { get; }

        public StartRoutePreviewDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            if (!TryGetParameter(ParseParametersFromUri(uri), RouteDetailFilePathParameterCaption, out var routeDetailFilePath))
            {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{RouteDetailFilePathParameterCaption}' in the url: {uri.OriginalString}");
            }

            RouteDetailFilePath = routeDetailFilePath;
        }
    }
}
