/*
 * Deep-link message for the "show-routes" action; it adds no parameters and leaves all URI
 * handling to its base class.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.DeepLink
{
    public class ShowRoutesDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-routes";

        public ShowRoutesDeepLinkMessage(Uri uri): base(UriHostAction, uri)
        {
        }
    }
}
