/*
 * Segment name, length and ascent text for the introduction card, with ShowTime set to 8 by
 * default.
 */
namespace Sydenor.UI.Training.Notifications.LiveSegment
{
    public class LiveSegmentIntroductionNotificationData : INotificationData
    {
        public string Name { get; set; }
        public string Length { get; set; }
        public string Ascent { get; set; }

        public float ShowTime { get; set; } = 8f;
    }
}
