/*
 * Circular download button that mirrors a route video download. Initialize applies the style, adds
 * a radial progress bar and sets the default download icon and text. Set maps each status to an
 * icon, a label text and a tooltip, and shows the progress bar only while Running. When the status
 * is Done, Set also disables the button and hides its background and border. LayoutChildren keeps
 * the progress bar over the icon image.
 */
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets
{
    public class DownloadRouteButton : SimpleButton
    {
        private UIRadialProgressBar progressBar;

        /// <summary>
        /// Captured in Start, after styling, so that Set can restore the background that it clears
        /// for Done.
        /// </summary>
        private Color defaultButtonColor;

        /// <summary>
        /// Optional callback. Set passes it the tooltip for the status, or null when that status
        /// has none.
        /// </summary>
        public Action<string> SetTooltipText { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            ButtonFactory.Design3.Style(this, ButtonStyles.Tertiary.XLarge.With(height: 48));

            ButtonLayout = SimpleButtonLayout.LayoutType.IconCircular;

            progressBar = Create<UIRadialProgressBar>(transform, "progressBar");
            var progressFillSprite = Resources.Load<Sprite>("Images/Design3/DownloadRoute/icon-progress_fill");
            progressBar.SetGraphics(progressFillSprite, null, Colors.Design3.Icon.Active, Colors.Design3.Icon.Active);
            
            Icon = Resources.Load<Sprite>("Images/Design3/DownloadRoute/icon-download");
            Text = I18n.Get("DownloadRouteButtonDownload");
            
            this.AddAddressableButtonAnalytics();
        }

        protected override void Start()
        {
            base.Start();
            defaultButtonColor = BackgroundColor;
        }

        public void Set(RouteVideoDownloadStatus status, RouteVideoDownloadProgress progress)
        {
            // Any status not listed throws NotImplementedException. The same holds for the text
            // and tooltip switches below.
            var iconPath = status switch
            {
                RouteVideoDownloadStatus.None => "Images/Design3/DownloadRoute/icon-download",
                RouteVideoDownloadStatus.Cancelled => "Images/Design3/DownloadRoute/icon-download",
                RouteVideoDownloadStatus.Cancelling => "Images/Design3/DownloadRoute/icon-download",
                RouteVideoDownloadStatus.Failed => "Images/Design3/DownloadRoute/icon-download",
                RouteVideoDownloadStatus.Pausing => "Images/Design3/DownloadRoute/icon-pause",
                RouteVideoDownloadStatus.Paused => "Images/Design3/DownloadRoute/icon-pause",
                RouteVideoDownloadStatus.Done => "Images/Design3/DownloadRoute/icon-download_complete",
                RouteVideoDownloadStatus.Running => "Images/Design3/DownloadRoute/icon-progress_outline",
                _ => throw new NotImplementedException(),
            };
            Icon = Resources.Load<Sprite>(iconPath);

            progressBar.Active = status == RouteVideoDownloadStatus.Running;
            // A null progress empties the bar.
            progressBar.Value  = (float)(progress?.Value ?? 0);
            
            Text = status switch
            {
                RouteVideoDownloadStatus.None => null,
                RouteVideoDownloadStatus.Cancelled => I18n.Get("DownloadRouteButtonDownload"),
                RouteVideoDownloadStatus.Cancelling => I18n.Get("DownloadRouteButtonDownload"),
                RouteVideoDownloadStatus.Failed => I18n.Get("DownloadRouteButtonDownload"),
                RouteVideoDownloadStatus.Pausing => I18n.Get("DownloadRouteButtonPaused"),
                RouteVideoDownloadStatus.Paused => I18n.Get("DownloadRouteButtonPaused"),
                RouteVideoDownloadStatus.Done => I18n.Get("DownloadRouteButtonDownloaded"),
                RouteVideoDownloadStatus.Running => $"{progress?.DownloadedBytes / 1_000_000} / {progress?.TotalBytes / 1_000_000} MB",
                _ => throw new NotImplementedException(),
            };
            ButtonLayout = string.IsNullOrEmpty(Text) ? SimpleButtonLayout.LayoutType.IconOnly : SimpleButtonLayout.LayoutType.IconLeftOfText;

            SetTooltipText?.Invoke(status switch
            {
                RouteVideoDownloadStatus.None => I18n.Get("DownloadRouteButtonTooltip"),
                RouteVideoDownloadStatus.Cancelled => null,
                RouteVideoDownloadStatus.Cancelling => null,
                RouteVideoDownloadStatus.Failed => null,
                RouteVideoDownloadStatus.Pausing => null,
                RouteVideoDownloadStatus.Paused => I18n.Get("DownloadRouteButtonResumeTooltip"),
                RouteVideoDownloadStatus.Done => null,
                RouteVideoDownloadStatus.Running => I18n.Get("DownloadRouteButtonPauseTooltip"),
                _ => throw new NotImplementedException(),
            });
            
            // Only Done locks the button. Any other status makes it interactive again and restores
            // the border and the saved background colour.
            var isDone = status == RouteVideoDownloadStatus.Done;

            Interactable   = !isDone;
            RaycastTarget = !isDone;

            // If Border returns null, the border step is skipped.
            var border = this.Border(false);
            if (border != null)
                border.Border.Active = !isDone;
            
            BackgroundColor = isDone ? Colors.Clear : defaultButtonColor;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The bar takes the image's size, centre and slot in the sibling order, so it stays
            // tied to the icon across layouts.
            progressBar.Size   = image.Size;
            progressBar.Center = image.Center;
            progressBar.SetSiblingIndex(image.GetSiblingIndex());
        }
    }
}
