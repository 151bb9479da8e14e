/*
 * Address of the quest log detail screen; it carries empty parameters, so it needs no input to
 * build.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.QuestLog.Content
{
    public class QuestLogDetailScreenAddress : BaseScreenAddress
    {
        public QuestLogDetailScreenAddress()
            : base(ScreenType.QuestLogDetailScreen, AddressParameters.Empty)
        {
        }
    }
}
