using Sydenor.Backend.Event.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Event.Content
{
    /// <summary>
    /// Attributes of an event detail, for the uGUI event detail header.
    /// </summary>
    public class EventFormatter
    {
        private readonly EventDetailViewModel data;

        public EventFormatter(EventDetailViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter RouteName => new ApiBaseFormatters.EventRoute(data.Route?.Name);

        public ApiBaseFormatter ByAuthor => new ByAuthor(data.Owner) { ShouldShow = !string.IsNullOrEmpty(data.Owner) };

        /// <summary>
        /// The whole event distance: laps times the route length.
        /// </summary>
        public ApiBaseFormatter DistanceDetailed => new Distance(data.Laps * (data.Route?.DistanceMeters ?? 0d));

        public ApiBaseFormatter UpClimb => new Climb((int)(data.Route?.AscendedMeters ?? 0));

        /// <summary>
        /// A capacity of zero or less means no limit, so only the registered count is shown.
        /// </summary>
        public ApiBaseFormatter RegisteredUsers => data.Capacity > 0
            ? new RegisteredUsers($"{data.RegisteredCount}/{data.Capacity}")
            : new RegisteredUsers(data.RegisteredCount);

        public Coins Coins => new Coins(data.Coins) { ShouldShow = data.Coins > 0 };
    }
}
