/*
 * Handles the accept and reject actions for one invitation, using the data stored by Set. Set must
 * run before either button handler, since both read invitationData. Accepting registers with the
 * invitation id and, through the callback, goes back to the first screen and opens the event's
 * detail screen. Rejecting calls the event manager and goes back to the first screen.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Event.Content;

namespace Sydenor.UI.Event.Invitation.Content
{
    public class EventInvitationDetailActionButtonsController : BaseEventInvitationDetailActionButtonsController
    {
        private EventInvitationButtonsViewModel invitationData;
        
        public void Set(EventInvitationButtonsViewModel eventContentData)
        {
            base.Set(eventContentData);
            invitationData = eventContentData;
        }

        public async Task AcceptButtonClicked()
        {
            await RegisterAsync(null, invitationData.InvitationId, false, ShowDetailAfterRegistration);
        }
        
        private void ShowDetailAfterRegistration()
        {
            var eventDetailScreenAddress = new EventDetailScreenAddress(invitationData.SessionId);
            
            Screens.PopToFirst();
            Screens.Push(eventDetailScreenAddress);
        }

        public async Task RejectButtonClicked()
        {
            await eventManager.RejectInvitationAsync(invitationData.InvitationId);
            
            Screens.PopToFirst();
        }
    }
}
