/*
 * Builds a detailed invitation from its contract data, copying the sender's name as well as both
 * uids and state, and turning the nested event detail into an EventDetail.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Event.Model;

namespace Sydenor.Backend.Event.Invitation.Model {
    public class EventInvitationDetail  {
        public string Id { get; set; }
        public string FromFirebaseUid { get; set; }
        public string FromUserName { get; set; }
        public string ToFirebaseUid { get; set; }
        public string State { get; set; }
        public EventDetail Event { get; set; }

        public EventInvitationDetail(EventInvitationDetailContractData container) {
            Id = container.Id;
            FromFirebaseUid = container.FromFirebaseUid;
            FromUserName = container.FromUserName;
            ToFirebaseUid = container.ToFirebaseUid;
            State = container.State;
            // The event's contract data sits one level down, under EventDetail.Data, not directly
            // on the container.
            Event = new EventDetail(container.EventDetail.Data);
        }
    }
}
