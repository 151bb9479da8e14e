/*
 * Mobile variant of the partner selection screen, which only swaps in the mobile title view.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnersScreenMobile : VirtualPartnersScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }
    }
}
