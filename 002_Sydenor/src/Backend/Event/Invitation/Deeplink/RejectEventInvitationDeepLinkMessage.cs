/*
 * Deep-link message for rejecting an invitation; the base class reads the invitation id from the
 * URI.
 */
using System;

namespace Sydenor.Backend.Event.Invitation.Deeplink {
    public class RejectEventInvitationDeepLinkMessage : EventInvitationDeepLinkMessage {
        public const string UriHostAction = "reject-event-invitation";

        public RejectEventInvitationDeepLinkMessage(Uri uri) : base(UriHostAction, uri) {
        }
    }
}
