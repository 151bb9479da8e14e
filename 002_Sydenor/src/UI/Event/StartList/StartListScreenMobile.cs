/*
 * Mobile start list screen that only swaps in the mobile title view and sets the bottom margin to
 * 35.
 */
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Event.StartList
{
    public class StartListScreenMobile : StartListScreenBase
    {
        protected override int BottomMargin => 35;

        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewMobile>(transform);
        }
    }
}
