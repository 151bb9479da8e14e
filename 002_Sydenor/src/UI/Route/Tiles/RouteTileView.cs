/*
 * Shows one route as a tile. Set copies a RouteTileContainer's model into the title, background,
 * elevation profile, attribute rows, rating and a set of tags, and LayoutChildren places the
 * rating, profile, download bar and toggle button. When the model asks for detailed video info and
 * the RouteVideoManager knows the route's video, the tile switches to a download mode: until the
 * video is finished, a progress bar and a pause/resume button replace the profile and the size and
 * quality tags. Unity's InvokeRepeating polls the download state through
 * UpdateVideoDownloadStatus. OnEnable and Set start that polling, and Set, OnDisable, OnDestroy
 * and the poll itself cancel it.
 */
using Sydenor.UI.Common.Consts;
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.Route.Content;
using Sydenor.UI.Route.Tiles.Widgets;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Route.Tiles
{
    public class RouteTileView : AdvancedTileView, ISettableTile<RouteTileContainer>
    {
        /// <summary>
        /// Tags are created once in Initialize; after that, Set only changes their text and their
        /// Active flags for each route.
        /// </summary>
        private TileTagView liveRidersTag;
        private TileTagView videoQualityTag;
        private TileTagView videoSizeTag;
        private TileTagView arTag;
        private TileTagView challengeDoneTag;
        private TileTagView officialTag;
        private TileTagView privateTag;
        private TileRatingView ratingView;
        private TileRouteProfileView profileView;
        private VideoDownloadProgressView videoDownloadProgressView;
        private SimpleButton toggleDownloadButton;

        private RouteVideoManager videoManager;

        /// <summary>
        /// The icon sprites are static and loaded on first use, so all tiles share one instance of
        /// each; see DownloadIconSprite and PauseIconSprite.
        /// </summary>
        private static Sprite downloadIconSprite;
        private static Sprite pauseIconSprite;

        /// <summary>
        /// Used as the gap between the rating row and the title, as the inset of the download bar
        /// and toggle button from the tile edges, and as the bar's height.
        /// </summary>
        private const float RatingViewTitleMargin = 24;

        /// <summary>
        /// True when the route's challenge task is completed; it forces background dimming through
        /// DimBackground.
        /// </summary>
        private bool challengeOverlay;

        /// <summary>
        /// False while Set is running, or after Set received a container without a model.
        /// ContentReady reports ready only when this flag and the base flag are both true.
        /// </summary>
        private bool contentReady;

        /// <summary>
        /// Large tiles use a rating icon size of 28 and a profile height of 60; other tiles use 20
        /// and 50.
        /// </summary>
        private float RatingViewIconSize => LargeTile ? 28 : 20;

        private float ProfileHeigth => LargeTile ? 60 : 50;

        protected override bool DimBackground => challengeOverlay || base.DimBackground;

        public override bool ContentReady => base.ContentReady && contentReady;

        public float RatingViewTop => ratingView != null ? ratingView.Top : 0;

        /// <summary>
        /// Retypes the base Data; the getter yields null when the stored data isn't a
        /// RouteTileContainer.
        /// </summary>
        public new RouteTileContainer Data
        {
            get => base.Data as RouteTileContainer;
            set => base.Data = value;
        }

        /// <summary>
        /// Loads the sprite from Resources on first access and caches it in the static field. A
        /// failed load leaves the field null, so the load is tried again on the next access.
        /// </summary>
        private static Sprite DownloadIconSprite
        {
            get
            {
                if (downloadIconSprite == null)
                {
                    downloadIconSprite = Resources.Load<Sprite>("Images/Design3/Tiles/icon-download");
                }

                return downloadIconSprite;
            }
        }

        private static Sprite PauseIconSprite
        {
            get
            {
                if (pauseIconSprite == null)
                {
                    pauseIconSprite = Resources.Load<Sprite>("Images/Design3/Tiles/icon-pause");
                }

                return pauseIconSprite;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Resolved once per tile from the Caliburn.Micro IoC container; every status query and
            // download command below goes through this instance.
            videoManager = IoC.Get<RouteVideoManager>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The texts "0", "HD" and "1 GB" are only initial values; Set writes the real text in
            // every branch that makes these tags active.
            liveRidersTag = AddTag("Images/Design3/Tiles/icon-user-bigger", "0",
                Colors.Design3.Semantic.Positive800, Colors.Design3.Text.OnColor, Colors.Design3.Icon.OnColor);
            videoQualityTag = AddTag(null, "HD", Colors.Design3.NonContextual.DarkInkBlue.Default);
            videoSizeTag = AddTag(null, "1 GB", Colors.Design3.NonContextual.DarkInkBlue.Default);
            arTag = AddTag(null, "AR", Colors.Design3.NonContextual.DarkInkBlue.Default);
            challengeDoneTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("DoneTag"),
                Colors.Design3.NonContextual.JonquilYellow.Default, Colors.Design3.NonContextual.DarkInkBlue.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default);
            officialTag = AddTag("Images/Design3/RouteDetail/icon-official", null,
                Colors.Design3.NonContextual.JonquilYellow.Default, null, Colors.Design3.Background.Canvas);
            privateTag = AddTag("Images/Design3/Tiles/icon-lock", null, Colors.Design3.Background.Canvas);

            ratingView = UIRect.Create<TileRatingView>(transform, nameof(ratingView));
            profileView = UIRect.Create<TileRouteProfileView>(transform, nameof(profileView));
            videoDownloadProgressView = UIRect.Create<VideoDownloadProgressView>(transform, nameof(videoDownloadProgressView));
            // The button starts with the download icon and calls ToggleVideoDownload when pressed.
            toggleDownloadButton = ButtonFactory.Design3.Create(transform, nameof(toggleDownloadButton), ButtonStyles.Secondary.LargeRoundIcon,
                null, DownloadIconSprite, true, ToggleVideoDownload);
            toggleDownloadButton.DisableNavigation();
        }

        public void Set(RouteTileContainer dataContainer, UnitSystem unitSystem)
        {
            // Polling left over from the previous route is stopped first, so a reused tile never
            // shows progress for the old route. contentReady stays false until the end of Set.
            CancelInvoke(nameof(UpdateVideoDownloadStatus));
            contentReady = false;

            RouteTileViewModel data = dataContainer.Data;
            // A container without a model only clears the partner logo. Data, the tags and the
            // profile keep their previous state, and contentReady stays false.
            if (data is null)
            {
                SetPartnerLogo(null);
                return;
            }

            Data = dataContainer;

            // The detail page is flagged when this tile's container address belongs to the
            // long-term challenge page.
            RouteDetailScreenAddress detailPageAddress = new RouteDetailScreenAddress(data.RouteId,
                dataContainer.Address.IsOfScreen(AddressRegistry.DetailAddress.LongTermChallenge.Page));
            SetDetailPageAddress(detailPageAddress);

            SetBackgroundImage(data.Thumbnail);
            SetTitle(data.Name);
            profileView.Set(data.SimplifiedGeometryPoints?.ToList(), data.UserProgress, data.AscendedMeters);

            string videoQuality;
            RouteTileFormatter formatter;
            // Download mode needs both the model flag and video info known to the manager;
            // otherwise the ordinary tag set below is used.
            if (data.ShowDetailedVideoInfo && videoManager.GetVideoInfo(data.RouteId) != null)
            {
                RouteVideoInfo videoInfo = videoManager.GetVideoInfo(data.RouteId);

                string videoSize = Sydenor.Backend.Utils.Units.FormatMemory(videoInfo.Size);
                // Any status other than Done counts as downloading here, including Paused, so a
                // paused video still shows the bar and the button.
                bool downloading = videoManager.GetVideoDownloadStatus(data.RouteId) != RouteVideoDownloadStatus.Done;

                videoSizeTag.Set(videoSize);
                videoQuality = videoInfo.GetVideoQualityString();
                videoQualityTag.Set(videoQuality);

                // While downloading, the progress bar and toggle button take the place of the
                // profile and the size and quality tags. The quality tag also stays hidden when
                // its string is empty. In this mode the live riders, AR, official and private tags
                // are always hidden.
                videoSizeTag.Active = !downloading;
                videoQualityTag.Active = !downloading && !string.IsNullOrEmpty(videoQuality);
                toggleDownloadButton.Active = downloading;
                liveRidersTag.Active = false;
                arTag.Active = false;
                officialTag.Active = false;
                privateTag.Active = false;
                profileView.Active = !downloading;
                videoDownloadProgressView.Active = downloading;

                if (downloading)
                {
                    RouteVideoDownloadStatus status = videoManager.GetVideoDownloadStatus(data.RouteId);
                    videoDownloadProgressView.Set(status, videoManager.GetVideoDownloadProgress(data.RouteId));
                    // The button shows the pause icon while the download runs and the download
                    // icon otherwise. Polling then starts at once and repeats every second.
                    toggleDownloadButton.Icon = status == RouteVideoDownloadStatus.Running ? PauseIconSprite : DownloadIconSprite;
                    InvokeRepeating(nameof(UpdateVideoDownloadStatus), 0, 1);
                }
            }
            else
            {
                challengeDoneTag.Set(I18n.Get("DoneTag"));
                liveRidersTag.Set(data.OnlineRidersCount.ToString());
                // Quality comes from the route flags here, through GetVideoQualityString, rather
                // than from video info; a null result hides the tag.
                videoQuality = GetVideoQualityString(data);
                videoQualityTag.Set(videoQuality);

                videoQualityTag.Active = !string.IsNullOrEmpty(videoQuality);
                // Example: 0 online riders hides the live tag, while 3 riders show it with the
                // text "3".
                liveRidersTag.Active = data.OnlineRidersCount > 0;
                arTag.Active = data.Flags.Contains("ar");
                officialTag.Active = data.IsOfficialContent;
                privateTag.Active = data.Accessibility == ArApp.Bff.Model.Response.RouteAccessibility.Private;
                videoSizeTag.Active = false;
                profileView.Active = true;
                videoDownloadProgressView.Active = false;
                toggleDownloadButton.Active = false;
            }

            // Attributes are cleared first so a reused tile doesn't pile up rows. They are added
            // in the order length, climb, estimated time, coins.
            formatter = new RouteTileFormatter(data);
            ClearAttributes();
            AddAttribute(formatter.Length);
            AddAttribute(formatter.UpClimb);
            AddAttribute(formatter.EstimatedTime);
            AddAttribute(formatter.Coins);

            ratingView.SetRating((float) data.Rating);

            // A completed challenge both shows the done tag and dims the background through
            // challengeOverlay.
            challengeDoneTag.Active = data.ChallengeTaskCompleted == true;
            challengeOverlay = data.ChallengeTaskCompleted == true;

            SetPartnerLogo(data.Partner);

            // Layout is deferred: setting this flag lets LayoutChildren place the rating, profile
            // and download controls for the new content.
            NeedsLayoutChildren = true;

            contentReady = true;
        }

        /// <summary>
        /// Only Running and Paused downloads are toggled; no model, no video info or any other
        /// status does nothing. The icon isn't changed here; the next UpdateVideoDownloadStatus
        /// tick sets it from the new status.
        /// </summary>
        private void ToggleVideoDownload()
        {
            RouteTileViewModel data = Data?.Data;
            if (data is null)
            {
                return;
            }

            if (videoManager.GetVideoInfo(data.RouteId) is null)
            {
                return;
            }

            RouteVideoDownloadStatus status = videoManager.GetVideoDownloadStatus(data.RouteId);
            switch (status)
            {
                case RouteVideoDownloadStatus.Running:
                    videoManager.PauseVideoDownload(data.RouteId);
                    break;

                case RouteVideoDownloadStatus.Paused:
                    videoManager.ResumeVideoDownloadAsync(data.RouteId);
                    break;
            }
        }

        /// <summary>
        /// Statuses other than Running and Paused leave the current icon unchanged.
        /// </summary>
        private void SetDownloadIcon(RouteVideoDownloadStatus downloadStatus)
        {
            switch (downloadStatus)
            {
                case RouteVideoDownloadStatus.Running:
                    toggleDownloadButton.Icon = PauseIconSprite;
                    break;

                case RouteVideoDownloadStatus.Paused:
                    toggleDownloadButton.Icon = DownloadIconSprite;
                    break;
            }
        }

        /// <summary>
        /// Runs repeatedly through InvokeRepeating. It cancels itself when there is no manager or
        /// model, or when the model doesn't ask for detailed video info. For example, a tile
        /// enabled with an ordinary route stops polling on its first tick at 0 s.
        /// </summary>
        private void UpdateVideoDownloadStatus()
        {
            RouteTileViewModel data = Data?.Data;
            if (videoManager is null || data is null || !data.ShowDetailedVideoInfo)
            {
                CancelInvoke(nameof(UpdateVideoDownloadStatus));
                return;
            }

            int? routeId = Data?.Data?.RouteId;
            if (!routeId.HasValue)
            {
                return;
            }

            RouteVideoDownloadStatus status = videoManager.GetVideoDownloadStatus(Data.Data.RouteId);
            // On completion the tile returns to its normal layout: polling stops, the bar and
            // button hide, the profile and size tag show, and the quality tag shows only if Set
            // gave it text.
            if (status == RouteVideoDownloadStatus.Done)
            {
                CancelInvoke(nameof(UpdateVideoDownloadStatus));

                toggleDownloadButton.Active = false;
                videoDownloadProgressView.Active = false;
                profileView.Active = true;
                videoQualityTag.Active = videoQualityTag.HasText;
                videoSizeTag.Active = true;

                NeedsLayoutChildren = true;

                return;
            }

            // Until the download is done, each tick refreshes the bar and the button icon with the
            // current status and progress.
            videoDownloadProgressView.Set(status, videoManager.GetVideoDownloadProgress(Data.Data.RouteId));
            SetDownloadIcon(status);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            CancelInvoke(nameof(UpdateVideoDownloadStatus));
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            CancelInvoke(nameof(UpdateVideoDownloadStatus));
        }

        /// <summary>
        /// Polling restarts on every enable at a 0.25 s interval, because OnDisable cancelled it.
        /// When Set finds a download, it replaces this with a 1 s interval.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            InvokeRepeating(nameof(UpdateVideoDownloadStatus), 0, 0.25f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            LayoutPartnerLogo();
            LayoutRating();
            LayoutProfile();

            // The bar spans the tile width minus 24 on each side, is 24 tall and sits 24 above the
            // bottom edge; for example, a 600-wide tile gets a 552-wide bar.
            videoDownloadProgressView.Width = Width - RatingViewTitleMargin * 2;
            videoDownloadProgressView.Height = RatingViewTitleMargin;
            videoDownloadProgressView.CenterX = Width / 2f;
            videoDownloadProgressView.Bottom = Height - RatingViewTitleMargin;

            // The button keeps its preferred size and is pinned 24 from the top and right edges.
            toggleDownloadButton.SetPreferredSize();
            toggleDownloadButton.Top = RatingViewTitleMargin;
            toggleDownloadButton.Right = Width - RatingViewTitleMargin;
        }

        /// <summary>
        /// Rating icons are sized for the tile before trimming, so the trimmed width fits the
        /// icons. The rating starts 24 right of a visible partner logo, or else at the title inset.
        /// Its bottom sits 24 above the title's top, or at -24 when there is no title label.
        /// </summary>
        private void LayoutRating()
        {
            ratingView.SetIconSize(RatingViewIconSize);
            ratingView.TrimSize();
            if (partnerLogo != null && partnerLogo.Active)
            {
                ratingView.Left = partnerLogo.Right + RatingViewTitleMargin;
            }
            else
            {
                ratingView.Left = TitleInset.x;
            }

            ratingView.Bottom = (titleLabel != null ? titleLabel.Top : 0) - RatingViewTitleMargin;
        }

        /// <summary>
        /// The profile fills the full width and sits against the bottom edge, 60 tall on large
        /// tiles and 50 on others.
        /// </summary>
        private void LayoutProfile()
        {
            profileView.Width = Width;
            profileView.Height = ProfileHeigth;
            profileView.Left = 0;
            profileView.Bottom = Height;
        }

        /// <summary>
        /// Picks the highest quality flag, checking 4k, then 2k, then hd. Example: flags containing
        /// both "hd" and "4k" give "4K"; flags with none of the three give null.
        /// </summary>
        public static string GetVideoQualityString(RouteTileViewModel route)
        {
            if (route.Flags.Contains("4k"))
            {
                return "4K";
            }
            if (route.Flags.Contains("2k"))
            {
                return "2K";
            }
            if (route.Flags.Contains("hd"))
            {
                return "HD";
            }

            return null;
        }
    }
}
