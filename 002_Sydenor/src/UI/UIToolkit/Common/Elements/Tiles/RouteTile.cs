/*
 * Fills a route tile from a RouteTileViewModel with the title, thumbnail, tags,
 * distance/climb/time/coin attributes, star rating, partner logo, elevation profile and, when
 * requested, video download status. The constructors bind the named template elements once, and
 * Set then writes every part and replaces the click action, which pushes the route's detail
 * screen. Download info comes from RouteVideoManager's cache. While a download is unfinished, a
 * callback registered at one-second intervals re-reads its status and progress.
 * SetCollectionEditMode overrides the base hook to dim the image and move the download tag.
 */
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System;
using System.Linq;
using NLog;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class RouteTile : Tile
    {
        private readonly Label titleLabel;
        private readonly RouteProfile routeProfile;
        private readonly RemoteImage image;
        private readonly BasicRemoteImage partnerLogo;
        private readonly Rating rating;
        private RouteVideoManager videoManager;

        // Video download info
        private readonly VisualElement downloadTag;
        private readonly Label downloadTagLabel;
        private readonly VisualElement downloadProgress;
        private readonly ProgressBar downloadProgressBar;
        private readonly Label downloadProgressStatus;
        private readonly Label downloadProgressValue;

        /// <summary>
        /// Holds the show flag from the last SetDownloadInfo that got past its element check. It
        /// stays true when the manager has no info for the route, and it is not updated when the
        /// template lacks the download elements.
        /// </summary>
        public bool ShowsVideoInfo { get; private set; }

        /// <summary>
        /// Clones the route tile template for the given size and binds to that clone.
        /// </summary>
        public RouteTile(TileSizeType sizeType, RouteTileViewModel data = null)
            : this(UitkTileAssets.GetRouteTile(sizeType).CloneTree(), data)
        {
        }

        public RouteTile(VisualElement root, RouteTileViewModel data = null)
            : base(root)
        {
            // Required elements are looked up with AssertQ; the rating wraps its container
            // element.
            titleLabel =  root.AssertQ<Label>("TitleLabel");
            routeProfile = root.AssertQ<RouteProfile>("RouteProfile");
            image = root.AssertQ<RemoteImage>("Image");
            partnerLogo = root.AssertQ<BasicRemoteImage>("PartnerLogo");
            rating = new Rating(root.AssertQ("Rating"));
            // The download elements are optional: Q returns null when one is absent, the ?. chains
            // leave its children null too, and SetDownloadInfo then skips the whole feature.
            downloadTag = root.Q("DownloadTag");
            downloadTagLabel = downloadTag?.Q<Label>();
            downloadProgress = root.Q("DownloadProgress");
            downloadProgressBar = downloadProgress?.Q<ProgressBar>();
            downloadProgressStatus = downloadProgress?.Q<Label>("StatusLabel");
            downloadProgressValue = downloadProgress?.Q<Label>("ProgressLabel");
            // Without data the tile stays empty until Set is called.
            if (data != null) Set(data);

        }

        public void Set(RouteTileViewModel data)
        {
            // Drops periodic callbacks registered by an earlier Set, so a reused tile stops
            // polling the previous route's download before a new callback may be registered.
            ClearRegisteredUpdateFuncs();
            titleLabel.text = data.Name.ToUpper();
            image.Url = data.Thumbnail;
            // ChallengeTaskCompleted is a nullable bool, so null counts as not completed;
            // completed routes get a faded thumbnail.
            image.style.opacity = data.ChallengeTaskCompleted == true ? 0.25f : 1;
            // The lambda captures data, so a click opens the detail screen of the route given to
            // the latest Set.
            ClickAction = () => Screens.Push(new RouteDetailScreenAddress(data.RouteId, false));
            AddTags(data);
            AddAttributes(data);
            rating.SetStarsRating((float)data.Rating);
            SetPartner(data.Partner);
            // A completed challenge forces full progress (1) on the profile regardless of
            // UserProgress.
            var progress = data.ChallengeTaskCompleted == true ? 1 : data.UserProgress;
            routeProfile.SetData(data.SimplifiedGeometryPoints, data.AscendedMeters, progress);
            SetCaptionTag(data.CaptionTag);
            SetDownloadInfo(data.ShowDetailedVideoInfo, data.RouteId);
            // Called last, after every child has been built, so that clicks are handled at the
            // root, whose handler runs ClickAction.
            Root.DeactivateChildrenPicking();
        }

        public override void SetCollectionEditMode(bool on)
        {
            // Edit mode fades the thumbnail and hides the tag row.
            image.style.opacity = on ? 0.25f : 1f;
            tags.SetDisplay(!on);

            if (downloadTag != null)
            {
                // Moves the download tag from the top right (top 40, right 12) to the top left
                // (top 12, left 12). StyleKeyword.None clears the side not in use so the two
                // horizontal offsets don't conflict.
                downloadTag.style.top = on ? 12 : 40;
                downloadTag.style.right = on ? StyleKeyword.None : 12;
                downloadTag.style.left = on ? 12 : StyleKeyword.None;
            }
        }

        /// <summary>
        /// Appends tags in a fixed order: online riders, AR, one resolution tag, official, private,
        /// then done.
        /// </summary>
        private void AddTags(RouteTileViewModel data)
        {
            tags.SetDisplay(true);

            string onlineRidersText = data.OnlineRidersCount.ToString();

            // The rider count tag is shown only for a positive count.
            if (data.OnlineRidersCount > 0)
            {
                AddTag(onlineRidersText, Colors.Design3.Semantic.Positive800, Colors.Design3.Text.OnColor,
                    "Images/Design3/Tiles/icon-user-bigger", Colors.Design3.Icon.OnColor);
            }

            if (data.Flags.Contains("ar"))
            {
                AddTag("AR");
            }

            // Only the highest resolution flag gets a tag, so a route flagged both 4k and hd shows
            // just 4K.
            if (data.Flags.Contains("4k"))
            {
                AddTag("4K");
            }
            else if (data.Flags.Contains("2k"))
            {
                AddTag("2K");
            }
            else if (data.Flags.Contains("hd"))
            {
                AddTag("HD");
            }

            // The official and private tags pass null text and show only an icon.
            if (data.IsOfficialContent)
            {
                AddTag(null,
                    backgroundColor: Colors.Design3.NonContextual.JonquilYellow.Default,
                    iconPath: "Images/Design3/RouteDetail/icon-official", iconColor: Colors.Design3.Background.Canvas);
            }

            if (data.Accessibility == RouteAccessibility.Private)
            {
                AddTag(null,
                    backgroundColor: Colors.Design3.Background.Canvas,
                    iconPath: "Images/Design3/Tiles/icon-lock");
            }

            // The done tag's text comes from the localized DoneTag key.
            if (data.ChallengeTaskCompleted == true)
            {
                AddTag(I18n.Get("DoneTag"), Colors.Design3.NonContextual.JonquilYellow.Default,
                    Colors.Design3.NonContextual.DarkInkBlue.Default,
                    "Images/Design3/RouteDetail/icon-checkmark", Colors.Design3.NonContextual.DarkInkBlue.Default);
            }
        }

        /// <summary>
        /// Distance, climb and estimated time are always added, in that order; the coin attribute
        /// is added only when the reward is positive.
        /// </summary>
        private void AddAttributes(RouteTileViewModel data)
        {
            AddAttribute(new Distance(data.DistanceMeters).GetFormattedValue(),
                "Images/Design3/Tiles/icon-distance");
            AddAttribute(new Climb(data.AscendedMeters).GetFormattedValue(),
                "Images/Design3/Tiles/icon-elevation");
            // EstimatedTime is given the TimeSpan's total seconds.
            AddAttribute(new EstimatedTime(data.EstimatedTime.TotalSeconds).GetFormattedValue(),
                "Images/Design3/Tiles/icon-eta");
            if (data.CoinsForCompletion > 0)
            {
                AddAttribute(new Coins(data.CoinsForCompletion).GetFormattedValue(),
                    "Images/Design3/Tiles/icon-coin", Colors.Design3.NonContextual.JonquilYellow.Default);
            }
        }

        /// <summary>
        /// A null partner or a null or empty logo URL hides the logo element.
        /// </summary>
        private void SetPartner(PartnerViewModel partnerData)
        {
            var logoUrl = partnerData?.LogoImageUrl;
            if (!string.IsNullOrEmpty(logoUrl))
            {
                partnerLogo.Url = logoUrl;
                partnerLogo.SetDisplay(true);
            }
            else
            {
                partnerLogo.SetDisplay(false);
            }
        }

        // Video download info

        private void SetDownloadInfo(bool show, int routeId)
        {
            // If either download element is missing from the template, nothing is touched and
            // ShowsVideoInfo keeps its previous value.
            if (downloadTag == null || downloadProgress == null) return;
            // Both parts start hidden, so a reused tile never keeps showing the previous route's
            // info when this route has none.
            downloadTag.SetDisplay(false);
            downloadProgress.SetDisplay(false);

            ShowsVideoInfo = show;
            if (!show) return;

            // The manager is resolved from the IoC container on first use and kept for later
            // calls.
            videoManager ??= IoC.Get<RouteVideoManager>();

            var videoInfo = videoManager.GetVideoInfo(routeId);
            if (videoInfo == null) return;  // No video info was found on video manager cache

            downloadTag.SetDisplay(true);
            var videoSize = Units.FormatMemory(videoInfo.Size);
            // The progress panel appears for every status other than Done, paused included.
            var showDownloadProgress = videoManager.GetVideoDownloadStatus(routeId) != RouteVideoDownloadStatus.Done;
            var qualityTag = videoInfo.GetVideoQualityString();
            downloadTagLabel.text = $"{videoSize} - {qualityTag}";
            downloadProgress.SetDisplay(showDownloadProgress);

            if (!showDownloadProgress) return;

            // Re-reads status and progress on each call. Its local downloadProgress shadows the
            // field, which is why the bar and labels are reached through this.
            Action updateProgress = () =>
            {
                var downloadStatus = videoManager.GetVideoDownloadStatus(routeId);
                var downloadProgress = videoManager.GetVideoDownloadProgress(routeId);

                // Running and Paused get localized text; any other status leaves the label empty.
                this.downloadProgressStatus.text = downloadStatus switch
                {
                    RouteVideoDownloadStatus.Running => I18n.Get("RouteVideoDownloadStatusRunning"),
                    RouteVideoDownloadStatus.Paused => I18n.Get("RouteVideoDownloadStatusPaused"),
                    _ => string.Empty
                };
                // Progress is scaled by 100 before it goes to the bar, e.g. 0.42 becomes 42.
                this.downloadProgressBar.value = (float)downloadProgress.Value * 100;
                var downloaded = Units.FormatMemoryParts(downloadProgress.DownloadedBytes);
                var total = Units.FormatMemoryParts(downloadProgress.TotalBytes);
                // FormatMemoryParts yields a number part and a unit part. When both sizes share a
                // unit it is written once, e.g. parts 120 MB and 450 MB give "120 / 450 MB", while
                // 900 KB of 1.2 GB keeps both units.
                var downloadedStr = downloaded[1] == total[1]
                    ? downloaded[0]
                    : $"{downloaded[0]} {downloaded[1]}";
                this.downloadProgressValue.text = $"{downloadedStr} / {total[0]} {total[1]}";
            };
            // Runs every second until the next Set clears it.
            RegisterUpdateFunc(updateProgress, TimeSpan.FromSeconds(1));

            // Runs once right away so the bar and labels are filled before the first tick.
            updateProgress();
        }
    }
}
