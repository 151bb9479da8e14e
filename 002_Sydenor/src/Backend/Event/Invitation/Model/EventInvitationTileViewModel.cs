/*
 * Invitation tile model that adds the invitation id on top of the event tile fields.
 */
using ArApp.Bff.Model.Content.Response.Event;
using Sydenor.Backend.Event.Model;

namespace Sydenor.Backend.Event.Invitation.Model {
    public class EventInvitationTileViewModel : EventTileViewModel {
        public string Id { get; }
        
        public EventInvitationTileViewModel(EventInvitationTileViewModelContractData data) : base(data) {
            // Id holds the invitation id, while EventId from the base holds the event's id.
            Id = data.InvitationId;
        }
    }
}
