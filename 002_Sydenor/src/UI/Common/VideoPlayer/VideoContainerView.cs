/*
 * Shows a video's thumbnail with a round play button centred on it, inside a detail-page
 * container. Populate fills the title and thumbnail URL from the container data. LayoutChildren
 * places the 840 by 480 thumbnail at the left margin, 64 units down. Pressing the button pushes a
 * video player screen and hands it the video URLs, and GetBorderNodes makes the button reachable
 * by UI navigation.
 */
using NLog;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.VideoPlayer {
    public class VideoContainerView : SingleDataContainerView<DetailPageDataVideoContainer<VideoViewModel>> {
        private readonly Vector2Int videoSize = new Vector2Int(840, 480);

        private UICachedRawImageView videoView;
        private SimpleButton playButton;

        protected override void Initialize() {
            base.Initialize();
            videoView = UIRect.Create<UICachedRawImageView>(transform, "videoView");
            playButton = ButtonFactory.Design3.Create(transform, "playButton", ButtonStyles.VideoButton, null,
                Resources.Load<Sprite>("Images/Design3/VideoPlayer/icon-play"), true, OpenFullscreenVideo);
            playButton.Size = new Vector2(120, 120);
            // A radius of 60 on a 120 by 120 button makes it a circle.
            playButton.SetCornerRadius(60);
            // The height reserves 64 above the video, its 480 height and 80 below, for 624 in all.
            Height = 64f + videoSize.y + 80f;
        }

        protected override void Populate() {
            base.Populate();
            SetTitles(ContentContainer.Data.Title);
            videoView.Url = ContentContainer.Data.ThumbnailUrl;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            videoView.Position = new Vector2(LeftMargin, 64f);
            videoView.Size = videoSize;
            playButton.Center = videoView.Center;
        }

        private void OpenFullscreenVideo() {
            VideoPlayerScreen screen =
                (VideoPlayerScreen) UIController.Instance.ScreensController.Push(
                    new BasicScreenAddress(ScreenType.VideoPlayerScreen));
            // A delegate to AddComponent is passed rather than an instance, so the controller is
            // only created when the screen invokes it.
            screen.Set(ContentContainer.Data.VideoUrls, screen.AddComponent<SxVideoPlayerScreenController>);
        }

        // Navigation

        public override bool HasNodes() {
            return true;
        }

        public override NavBox GetBorderNodes(UINavigation navigation) {
            NavBox baseBox = base.GetBorderNodes(navigation);
            // The play button becomes a navigation node alongside the base container's border
            // nodes.
            return new NavBox(navigation.Add(playButton.ButtonComponent), baseBox);
        }
    }
}
