/*
 * Invitation header model that adds nothing of its own; all fields come from EventHeaderViewModel.
 */
using ArApp.Bff.Model.Content.Response.Event;
using Sydenor.Backend.Event.Model;

namespace Sydenor.Backend.Event.Invitation.Model {
    public class EventInvitationHeaderViewModel : EventHeaderViewModel {

        public EventInvitationHeaderViewModel(EventInvitationHeaderViewModelContractData data) : base(data) {
            
        }
    }
}
