/*
 * Container ids for event lists and for the create-event section. Unlike the other content
 * classes, these values are short names with no ContainerId suffix.
 */
namespace Sydenor.Backend.Event.Content
{
    public static class EventContent
    {
        public const string SydenorEventsContainerId = "SydenorEvents";
        public const string JoinedEventsContainerId = "JoinedEvents";
        public const string OngoingEventsContainerId = "OngoingEvents";
        public const string UpcomingEventsContainerId = "UpcomingEvents";
        public const string EventInvitationsContainerId = "EventInvitations";
        public const string CreateEventContainerId = "CreateEvent";
    }
}
