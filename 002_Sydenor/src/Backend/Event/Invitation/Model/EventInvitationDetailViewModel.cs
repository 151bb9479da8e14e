/*
 * Extends the event detail view with invitation data: the invitation id, the sender's user name,
 * and the wrapped event's id, which is repeated as EventSessionId.
 */
using Sydenor.Backend.Event.Model;

namespace Sydenor.Backend.Event.Invitation.Model
{
    public class EventInvitationDetailViewModel : EventDetailViewModel
    {
        public string Id { get; }
        public string FromUserName { get; }
        public string EventSessionId { get; }

        public EventInvitationDetailViewModel(EventInvitationDetail container) : base(container.Event)
        {
            Id = container.Id;
            FromUserName = container.FromUserName;
            EventSessionId = container.Event.Id;
        }
    }
}
