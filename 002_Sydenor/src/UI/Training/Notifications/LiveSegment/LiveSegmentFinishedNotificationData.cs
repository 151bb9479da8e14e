/*
 * Plain data for one finished-segment notification, queued through its INotificationData type; a
 * ShowTime below 1 makes the controller use its 5 second default instead.
 */
using Sydenor.Backend.User;

namespace Sydenor.UI.Training.Notifications.LiveSegment
{
    public class LiveSegmentFinishedNotificationData : INotificationData
    {
        public float ShowTime { get; set; }
        public string Name { get; set; }
        public string Time { get; set; }
        public string TimePr { get; set; }
        public string TimeBest { get; set; }
        public bool OvercomePr { get; set; } = false;
        public bool OvercomeBest { get; set; } = false;
        public UserGender Gender { get; set; }
        public bool Limited { get; set; } = false;
    }
}
