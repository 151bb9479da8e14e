/*
 * Opens the About screen in response to its deep link and sets whether its rate-us button animates
 * from the message flag.
 */
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Menu;
using PeldaRia.UI;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowAboutAppResolver : DeepLinkMessageResolverBase<ShowAboutAppDeepLinkMessage>
    {
        protected override void Resolve(ShowAboutAppDeepLinkMessage message)
        {
            // CreateScreen picks the desktop, mobile or Apple TV variant; all three are handled
            // through the AboutScreenBase type.
            var aboutScreen = UIScreen.CreateScreen<AboutScreenBase, AboutScreenDesktop, AboutScreenMobile, AboutScreenAppleTv>();
            Screens.Push(aboutScreen);
            aboutScreen.IsRateUsButtonAnimated = message.ShouldAnimateRateButton;
        }
    }
}
