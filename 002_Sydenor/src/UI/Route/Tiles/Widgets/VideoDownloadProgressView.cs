/*
 * Progress bar for a video download, with the localized download state on its left and downloaded
 * over total size on its right. Set passes the fraction to the base bar and rebuilds both label
 * texts, and LayoutChildren places the labels over the bar.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;

using PeldaRia.UI;

using UnityEngine;

using static Sydenor.UI.Common.Consts.Colors.Design3.Text;

namespace Sydenor.UI.Route.Tiles.Widgets
{
    public class VideoDownloadProgressView : ProgressBarView
    {
        private UILabel downloadStateLabel;
        private UILabel progressLabel;

        protected override void Initialize()
        {
            base.Initialize();

            downloadStateLabel = LabelFactory.Design3.Create(transform, nameof(downloadStateLabel), LabelStyles.Text16, Colors.Design3.Text.Default);
            progressLabel = LabelFactory.Design3.Create(transform, nameof(progressLabel), LabelStyles.Text16, Colors.Design3.Text.Default);
            progressLabel.Alignment = TextAnchor.MiddleRight;
        }

        /// <summary>
        /// Each FormatMemoryParts result is read here as the number first and the unit second. The
        /// unit on the downloaded side is dropped when both sides share it: parts {"300","MB"} and
        /// {"800","MB"} read "300 / 800 MB", while {"512","MB"} and {"1.2","GB"} read "512 MB / 1.2
        /// GB".
        /// </summary>
        public void Set(RouteVideoDownloadStatus status, RouteVideoDownloadProgress progress)
        {
            Set((float) progress.Value);
            downloadStateLabel.Text = GetDownloadStatusText(status);
            string[] parts = Units.FormatMemoryParts(progress.DownloadedBytes);
            string[] parts2 = Units.FormatMemoryParts(progress.TotalBytes);
            string left = parts[0];
            string leftUnit = parts[1];
            string right = parts2[0];
            string rightUnit = parts2[1];
            string leftReplaced = leftUnit == rightUnit ? left : $"{left} {leftUnit}";
            progressLabel.Text = $"{leftReplaced} / {right} {rightUnit}";
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Moving the labels to last sibling draws them after, and so above, the bar's own
            // children. Both labels are centred vertically and sit 8 from their edge.
            downloadStateLabel.SetAsLastSibling();
            downloadStateLabel.TrimSize();
            downloadStateLabel.CenterY = Height / 2;
            downloadStateLabel.Left = 8f;

            progressLabel.SetAsLastSibling();
            // The progress label spans from the left edge to 8 short of the right edge, and right
            // alignment keeps its text at the right end.
            progressLabel.Width = Width - 8f;
            progressLabel.CenterY = Height / 2;
            progressLabel.Right = Width - 8f;
        }

        /// <summary>
        /// Only Running and Paused have a label; every other status shows an empty string.
        /// </summary>
        private string GetDownloadStatusText(RouteVideoDownloadStatus status)
        {
            return status switch
            {
                RouteVideoDownloadStatus.Running => I18n.Get("RouteVideoDownloadStatusRunning"),
                RouteVideoDownloadStatus.Paused => I18n.Get("RouteVideoDownloadStatusPaused"),
                _ => string.Empty
            };
        }
    }
}
