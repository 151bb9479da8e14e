using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.Achievement.Content
{
    /// <summary>
    /// Achievements screen address. It always carries empty parameters.
    /// </summary>
    public class AchievementsScreenAddress : BaseScreenAddress
    {
        /// <summary>
        /// Creates a new screen address.
        /// </summary>
        public AchievementsScreenAddress() : base(ScreenType.AchievementsScreen, AddressParameters.Empty)
        {
        }
    }
}
