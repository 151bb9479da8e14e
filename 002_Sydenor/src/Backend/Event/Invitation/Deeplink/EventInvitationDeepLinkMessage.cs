/*
 * Base for invitation deep-link messages: it parses the URI parameters and requires an invitation
 * id, so subclasses only supply their host action.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Event.Invitation.Deeplink {
    public abstract class EventInvitationDeepLinkMessage : BaseSydenorDeepLinkMessage {
        private const string EventInvitationIdParameterCaption = "event-invitation-id";

        public string EventInvitationId { get; }

        protected EventInvitationDeepLinkMessage(string uriHostAction, Uri uri) : base(uriHostAction, uri) {
            // When the id parameter is absent, construction fails with an ArgumentException that
            // names the URI host and the full original URL.
            if (!TryGetParameter(ParseParametersFromUri(uri), EventInvitationIdParameterCaption, out string eventInvitationId)) {
                throw new ArgumentException(
                    $"Cannot process deeplink: '{uri.Host}'." +
                    $"Missing parameter: '{EventInvitationIdParameterCaption}' in the url: {uri.OriginalString}");
            }
            EventInvitationId = eventInvitationId;
        }
    }
}
