/*
 * Wraps an event header view model and exposes one formatter per header field, built anew from the
 * current data on every property read. Capacity, coins and experience decide which formatter form
 * is used or whether it is shown.
 */
using EventRoute = Sydenor.UI.Common.Formatting.ApiBaseFormatters.EventRoute;
using Sydenor.Backend.Event.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Event.Content
{
    public class EventHeaderFormatter
    {
        private readonly EventHeaderViewModel data;

        public EventHeaderFormatter(EventHeaderViewModel data)
        {
            this.data = data;
        }

        /// <summary>
        /// A positive capacity gives a ratio, e.g. 12 registered of 50 gives "12/50"; zero or
        /// negative capacity passes the bare count.
        /// </summary>
        public ApiBaseFormatter RegisteredUsers => data.Capacity > 0
            ? new RegisteredUsers($"{data.ParticipantsCount}/{data.Capacity}")
            : new RegisteredUsers(data.ParticipantsCount);

        /// <summary>
        /// A missing route gives a climb of 0, and the cast to int drops any fractional meters.
        /// </summary>
        public ApiBaseFormatter UpClimb => new Climb((int)(data.Route?.AscendedMeters ?? 0));

        public ApiBaseFormatter DistanceDetailed => new EventDistanceDetailed(data);

        public Coins Coins => new Coins(data.Coins) { ShouldShow = data.Coins > 0 };

        public Experience Experience => new Experience(data.Experience) { ShouldShow = data.Experience > 0 };

        public ApiBaseFormatter RouteName => new EventRoute(data.Route?.Name);
    }
}
