using Sydenor.Backend.Event.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Event.Content
{
    public class EventTileFormatter
    {
        private readonly EventTileViewModel data;

        public EventTileFormatter(EventTileViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter UpClimb => new Climb((int)data.AscendedMeters);

        public ApiBaseFormatter RegisteredUsers => data.Capacity > 0 
            ? new RegisteredUsers($"{data.RegisteredCount}/{data.Capacity}") 
            : new RegisteredUsers(data.RegisteredCount);

        public ApiBaseFormatter Distance => new EventDistance(data);
        
        /// <summary>
        /// Coins are hidden when the amount is zero or negative.
        /// </summary>
        public Coins Coins => new Coins(data.Coins) { ShouldShow = data.Coins > 0 };
    }
}
