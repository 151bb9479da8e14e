/*
 * Handles show-spotlight deep link messages by navigating to the spotlight detail screen. The
 * message's URI is not read, so every link with this action opens the same parameterless detail
 * screen.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Spotlight.Content.Container;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;
using UnityEngine.SceneManagement;
using Logger = NLog.Logger;

#nullable enable

namespace Sydenor.Backend.Spotlight.Content.Deeplink
{
    public class ShowSpotlightResolver : DeepLinkMessageResolverBase<ShowSpotlightDeepLinkMessage>
    {
        protected override void Resolve(ShowSpotlightDeepLinkMessage message)
        {
            Screens.NavigateTo(new SpotlightDetailScreenAddress());
        }
    }
}
