/*
 * Address of the achievements screen, carrying no parameters (AddressParameters.Empty).
 */
using Sydenor.Backend.ContentProvider;
namespace Sydenor.Backend.Career.Achievements.Content
{
    public class AchievementsScreenAddress : BaseScreenAddress
    {
        public AchievementsScreenAddress() : base(ScreenType.AchievementsScreen, AddressParameters.Empty)
        {
        }
    }
}
