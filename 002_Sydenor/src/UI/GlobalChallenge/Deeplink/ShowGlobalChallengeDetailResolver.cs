/*
 * Handles a show-global-challenge-detail deep link by navigating to the global challenge detail
 * screen; no field of the message is read.
 */
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.GlobalChallenge.Content;
using Sydenor.Backend.GlobalChallenge.DeepLink;
using static Sydenor.UI.Common.ScreenSystem.Screens;
using Sydenor.UI.Sys.UserDeepLink;


namespace Sydenor.UI.GlobalChallenge.Deeplink {


    public class ShowGlobalChallengeDetailResolver : DeepLinkMessageResolverBase<ShowGlobalChallengeDetailDeepLinkMessage> {

        protected override void Resolve(ShowGlobalChallengeDetailDeepLinkMessage message) {
            Screens.NavigateTo(new GlobalChalleneDetailScreenAddress());
        }
    }
}
