/*
 * Addresses the invitation detail screen and carries the invitation id, both as a property and as
 * the single address parameter.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.Event.Invitation.Content {
    public class EventInvitationDetailScreenAddress : BaseScreenAddress {
        /// <summary>
        /// Carries the screen type with no parameters, so it can stand for this screen whatever the
        /// invitation.
        /// </summary>
        public static readonly IScreenAddress Any = new BasicScreenAddress(ScreenType.EventInvitationDetailScreen);
        public const string EventInvitationIdParamName = "event-invitation-id";

        public string InvitationId { get; }

        /// <summary>
        /// The id is stored under the "event-invitation-id" key, so readers of the parameters must
        /// use EventInvitationIdParamName.
        /// </summary>
        public EventInvitationDetailScreenAddress(string invitationId) : base(ScreenType.EventInvitationDetailScreen, 
            AddressParameters.Builder()
                .Add(EventInvitationIdParamName, invitationId)
                .Build()) {
            InvitationId = invitationId;
        }
    }
}
