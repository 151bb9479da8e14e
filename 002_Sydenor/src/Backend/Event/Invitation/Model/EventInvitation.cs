/*
 * Builds an invitation from its contract data by copying the id, sender and recipient uids and
 * state, and by wrapping the event data in an EventOverview.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Event.Model;

namespace Sydenor.Backend.Event.Invitation.Model {
    public class EventInvitation {
        public string Id { get; set; }
        public string FromFirebaseUid { get; set; }
        public string ToFirebaseUid { get; set; }
        public string State { get; set; }
        public EventOverview Event { get; set; }
        
        public EventInvitation(EventInvitationContractData container) {
            Id = container.Id;
            FromFirebaseUid = container.FromFirebaseUid;
            ToFirebaseUid = container.ToFirebaseUid;
            State = container.State;
            // EventOverview converts the event's type, status, route and friends list into domain
            // form.
            Event = new EventOverview(container.Event);
        }
    }
}
