/*
 * Message carrying an EventDetail that has been refreshed.
 */
using Sydenor.Backend.Event.Model;

namespace Sydenor.Backend.Event.Messages {
    public class EventDetailRefreshedMessage {
        public EventDetail EventData { get; }
        
        public EventDetailRefreshedMessage(EventDetail data) {
            EventData = data;
        }
    }
}
