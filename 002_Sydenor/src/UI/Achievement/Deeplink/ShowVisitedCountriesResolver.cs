/*
 * Handles the visited-countries deep link by creating and showing a VisitedCountriesInfoDialog,
 * whose controller then loads the countries itself.
 */
using Sydenor.Backend.Achievement.Deeplink;
using Sydenor.UI.Achievement.Dialog;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Sys.UserDeepLink;
using PeldaRia.UI;

namespace Sydenor.UI.Achievement.Deeplink
{
    public class ShowVisitedCountriesResolver : DeepLinkMessageResolverBase<ShowVisitedCountriesDeeplinkMessage>
    {
        protected override void Resolve(ShowVisitedCountriesDeeplinkMessage message)
        {
            UIRect.Create<VisitedCountriesInfoDialog>().ShowDialog();
        }
    }
}
