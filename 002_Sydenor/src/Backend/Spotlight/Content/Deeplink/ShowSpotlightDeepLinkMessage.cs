/*
 * Deep link message for the show-spotlight host action; it passes that action and the incoming URI
 * to the base message.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

#nullable enable

namespace Sydenor.Backend.Spotlight.Content.Deeplink
{
    public class ShowSpotlightDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        // ReSharper disable once InconsistentNaming
        public const string UriHostAction = "show-spotlight";

        public ShowSpotlightDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
        }
    }
}
