/*
 * Message naming which events group, by content type, has been refreshed.
 */
using ArApp.Bff.Model.Requests;

namespace Sydenor.Backend.Event.Messages {
    public class EventGroupRefreshedMessage {
        public GetEventsContentType EventsGroup { get; }
        
        public EventGroupRefreshedMessage(GetEventsContentType group) {
            EventsGroup = group;
        }
    }
}
