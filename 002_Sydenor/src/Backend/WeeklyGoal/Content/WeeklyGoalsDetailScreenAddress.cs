/*
 * Address of the weekly goals detail screen, made from its screen type with empty parameters.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.WeeklyGoal.Content
{
    public class WeeklyGoalsDetailScreenAddress : BaseScreenAddress
    {
        public WeeklyGoalsDetailScreenAddress()
            : base(ScreenType.WeeklyGoalsDetailScreen, AddressParameters.Empty)
        {
        }
    }
}
