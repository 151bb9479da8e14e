using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.VideoPlayer;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;


namespace Sydenor.UI.UIToolkit.Detail
{
    /// <summary>
    /// Thumbnail button that opens the preview's video URLs in the full-screen player screen.
    /// </summary>
    public class VideoPreview : DetailContainerScript
    {
        private readonly Button videoButton;
        private readonly RemoteImage videoImage;
        private VideoViewModel data;

        /// <summary>
        /// Calls the root-only constructor first, so the loaded handler is registered before the
        /// container is handed over.
        /// </summary>
        public VideoPreview(VisualElement root, DetailPageDataVideoContainer<VideoViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public VideoPreview(VisualElement root) : base(root)
        {
            RegisterContainerLoaded<DetailPageDataVideoContainer<VideoViewModel>>(Set);
            
            videoButton = root.AssertQ<Button>("VideoButton");
            videoImage = videoButton.AssertQ<RemoteImage>();

            // Clicks before Set runs, or with no video URLs, do nothing because of the guard in
            // OpenFullscreenVideo.
            videoButton.Clicked(OpenFullscreenVideo, "videopreviewbutton");
        }

        public void Set(DetailPageDataVideoContainer<VideoViewModel> container)
        {
            // Assumes container.Data is not null; a null value throws on the next line.
            data = container.Data;
            videoImage.Url = data.ThumbnailUrl;
        }

        private void OpenFullscreenVideo()
        {
            if (data?.VideoUrls == null)
            {
                return;
            }

            // The cast yields null if the pushed screen is not a VideoPlayerScreen, and Set then
            // throws.
            VideoPlayerScreen screen = ScreenSystem.Screens.Push(new BasicScreenAddress(ScreenType.VideoPlayerScreen)) as VideoPlayerScreen;
            screen.Set(data.VideoUrls, screen.AddComponent<SxVideoPlayerScreenController>);
        }
    }
}
