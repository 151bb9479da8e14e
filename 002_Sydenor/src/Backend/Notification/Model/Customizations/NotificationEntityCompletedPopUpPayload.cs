/*
 * Rewards of a completed-entity pop-up. Coins and experience may be null, while the id lists start
 * empty rather than null.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Notification.Model.Customizations
{
    public class NotificationEntityCompletedPopUpPayload
    {
        public int? Coins { get; set; }
        public int? Experience { get; set; }
        public List<string> PartIds { get; set; } = new List<string>();
        public List<string> PresetIds { get; set; } = new List<string>();
    }
}
