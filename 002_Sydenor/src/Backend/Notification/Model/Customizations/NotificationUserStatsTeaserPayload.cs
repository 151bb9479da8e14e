/*
 * Teaser text: distance, elevation and duration are kept as strings, next to the companion-app
 * promo text, button label and URL.
 */
namespace Sydenor.Backend.Notification.Model.Customizations
{
    public class NotificationUserStatsTeaserPayload
    {
        public string Distance { get; set; }
        public string Elevation { get; set; }
        public string Duration { get; set; }
        public string CompanionAppPromoText { get; set; }
        public string CompanionAppButtonText { get; set; }
        public string CompanionAppPromoUrl { get; set; }
    }
}
