/*
 * Resolves the training plan deep link by pushing the detail screen for the message's
 * TrainingPlanId onto the screen stack.
 */
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.TrainingPlan.Content;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowTrainingPlanResolver : DeepLinkMessageResolverBase<ShowTrainingPlanDeepLinkMessage>
    {
        protected override void Resolve(ShowTrainingPlanDeepLinkMessage message)
        {
            Screens.Push(new TrainingPlanDetailScreenAddress(message.TrainingPlanId));
        }
    }
}
