/*
 * Resolves a show-video deep link by pushing the video player screen and giving it a one-item URL
 * list. It also passes a factory that adds a Unity video player controller to the screen. A null
 * or empty URL does nothing.
 */
using System.Collections.Generic;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Video.DeepLink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.VideoPlayer;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Video.DeepLink
{
    public class ShowVideoResolver : DeepLinkMessageResolverBase<ShowVideoDeepLinkMessage>
    {
        protected override void Resolve(ShowVideoDeepLinkMessage message)
        {
            if (string.IsNullOrEmpty(message.VideoUrl)) return;

            var controller = (VideoPlayerScreen)Screens.Push(new BasicScreenAddress(ScreenType.VideoPlayerScreen));
            controller.Set(new List<string>() { message.VideoUrl }, controller.AddComponent<UnityVideoPlayerScreenController>);
        }
    }
}
