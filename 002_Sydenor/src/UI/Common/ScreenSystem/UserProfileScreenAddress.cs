using System.Collections.Generic;
using Sydenor.Backend.ContentProvider;

namespace Sydenor.UI.Common.ScreenSystem
{
    /// <summary>
    /// The user's profile; showStatistics marks the opening that asks for the riding statistics.
    /// </summary>
    public class UserProfileScreenAddress : BaseScreenAddress
    {
        public const string ShowStatisticsParam = "show-statistics";

        public UserProfileScreenAddress(bool showStatistics)
            : base(ScreenType.UserProfile, new AddressParameters(new Dictionary<string, object> { { ShowStatisticsParam, showStatistics } }))
        {
        }

        public bool ScrollToStatistiscs => Parameters.TryGetValue(ShowStatisticsParam, out bool show) && show;
    }
}
