/*
 * Values for a basic notification card: display time, text, title, image URL, and optional colors
 * that fall back to the view defaults.
 */
using UnityEngine;

namespace Sydenor.UI.Training.Notifications.Basic
{
    public class BasicNotificationData : INotificationData
    {
        public float ShowTime { get; set; }

        public string Text { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public Color? TitleColor { get; set; }
        public Color? BackgroundColor { get; set; }
    }
}
