/*
 * Wraps an invitation tile view model in a tile container whose address is its parent's address
 * extended with a component built from this type and the invitation id.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Invitation.Model;

namespace Sydenor.Backend.Event.Invitation.Content.Container {
    public class EventInvitationTileContainer : TileContainer<EventInvitationTileViewModel> {
        /// <summary>
        /// Two invitations with the same id under one parent get the same address component.
        /// </summary>
        public EventInvitationTileContainer(IAddressable parentAddress, EventInvitationTileViewModel invitationModel) : base(parentAddress.WithComponent($"{typeof(EventInvitationTileContainer)}-{invitationModel.Id}"), invitationModel) {
        }
    }
}
