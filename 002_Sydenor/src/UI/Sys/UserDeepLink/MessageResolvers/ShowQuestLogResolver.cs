/*
 * Resolves the quest log deep link by pushing the quest log detail screen onto the screen stack;
 * no message data is used.
 */
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.QuestLog.Content;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowQuestLogResolver : DeepLinkMessageResolverBase<ShowQuestLogDeepLinkMessage>
    {
        protected override void Resolve(ShowQuestLogDeepLinkMessage message)
        {
            Screens.Push(new QuestLogDetailScreenAddress());
        }
    }
}
