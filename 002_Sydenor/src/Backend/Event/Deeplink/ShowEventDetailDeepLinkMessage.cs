/*
 * Parses a show-event-detail deep link and extracts the event session id from its parameters.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;


namespace Sydenor.Backend.Event.Deeplink
{
    public class ShowEventDetailDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-event-detail";

        private const string EventSessionIdParameterCaption = "event-session-id";

        public string EventSessionId { get; }


        public ShowEventDetailDeepLinkMessage(Uri uri)
            : base(UriHostAction, uri)
        {
            // A link without an event-session-id parameter throws ArgumentException naming the
            // link host and the full URL, so no message is ever built without an id.
            if (!TryGetParameter(ParseParametersFromUri(uri), EventSessionIdParameterCaption, out var eventId))
            {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'." +
                                            $"Missing parameter: '{EventSessionIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            this.EventSessionId = eventId;
        }
    }
}
