/*
 * Deep-link message for accepting an invitation; the base class reads the invitation id from the
 * URI.
 */
using System;

namespace Sydenor.Backend.Event.Invitation.Deeplink {
    public class AcceptEventInvitationDeepLinkMessage : EventInvitationDeepLinkMessage {
        public const string UriHostAction = "accept-event-invitation";

        public AcceptEventInvitationDeepLinkMessage(Uri uri) : base(UriHostAction, uri) {
        }
    }
}
