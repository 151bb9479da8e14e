/*
 * Resolves the weekly goals deep link by pushing the weekly goals detail screen; no data from the
 * message is used.
 */
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowWeeklyGoalsResolver : DeepLinkMessageResolverBase<ShowWeeklyGoalsDeepLinkMessage>
    {
        protected override void Resolve(ShowWeeklyGoalsDeepLinkMessage message)
        {
            Screens.Push(new WeeklyGoalsDetailScreenAddress());
        }
    }
}
