/*
 * Shows a single pill-shaped button that switches between two looks: a status label (update,
 * install, try again), or a progress display made of an icon, a radial fill bar and a
 * "downloaded/total" size text. UpdateProgress and UpdateStatus change the content. Both then call
 * SetPreferredSize, which stretches the button to this view's size and places the label.
 * LayoutChildren then sizes the icon and lays the progress bar over it. Clicks are passed on
 * through OnClick.
 */
using System;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using SydenorColors = Sydenor.UI.Common.Consts.Colors;
using I18n = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.Update.New {
    public class DownloadButtonView : UIRect {
        // events
        public Action OnClick;

        // components
        private Common.Buttons.SimpleButton downloadButton;
        protected UIRadialProgressBar videoDownloadProgressBar;

        // assets
        private const string ProgressIconPath = "Images/Icons/DownloadProgressOutline";
        private const string ProgressFillIconPath = "Images/Icons/DownloadProgressFill";
        private Sprite progressIcon;

        #region UIRect

        /// <summary>
        /// This is null until Initialize has created the button.
        /// </summary>
        public Button ButtonComponent => downloadButton?.ButtonComponent;

        protected override void Initialize() {
            base.Initialize();
            
            progressIcon = Resources.Load<Sprite>(ProgressIconPath);
            downloadButton = Common.Factories.ButtonFactory.Design3.Create(transform, "downloadButton", Common.Styles.ButtonStyles.Accent.Large);
            // The lambda reads OnClick when the click happens, so a handler assigned after
            // Initialize is still called.
            downloadButton.Action += () => {
                OnClick?.Invoke();
            };
            downloadButton.LeftInset = 48;
            downloadButton.RightInset = 48;
            // we need same font size as updater screen and small dialog
            downloadButton.Label.FontSize = 28;

            // Being a child of the button, the bar moves with it and is placed over the icon in
            // LayoutChildren.
            videoDownloadProgressBar = Create<UIRadialProgressBar>(downloadButton.transform, "videoDownloadProgressBar");
            videoDownloadProgressBar.SetGraphics(Resources.Load<Sprite>(ProgressFillIconPath), null, SydenorColors.Black, SydenorColors.Black);
        }
        
        /// <summary>
        /// Setting the icon switches SetPreferredSize to its icon-plus-text layout, and the bar
        /// fills by the downloaded fraction, so 25 MB of 100 MB gives 0.25.
        /// </summary>
        public void UpdateProgress(float downloadedBytes, float totalBytes) {
            downloadButton.Icon = progressIcon;
            downloadButton.Image.Color = SydenorColors.Black;
            downloadButton.Label.Text = Backend.Utils.Units.FormatMemory(downloadedBytes)
                                        + "/"
                                        + Backend.Utils.Units.FormatMemory(totalBytes);
            videoDownloadProgressBar.Active = true;
            videoDownloadProgressBar.Value = (float) downloadedBytes / totalBytes;
            
            SetPreferredSize();
        }
        
        public void UpdateStatus(InstallerFileDownloadStatus downloadStatus) {
            NeedsLayoutChildren = true;
            
            // DownloadInProgress returns before the icon and bar are cleared, so the progress look
            // stays until another status arrives.
            switch (downloadStatus) {
                case InstallerFileDownloadStatus.DownloadInProgress:
                    return;
                case InstallerFileDownloadStatus.Downloaded:
                    downloadButton.Label.Text = I18n.General.Get("installButton").ToUpper();
                    break;
                // None and any value not listed fall back to the update label.
                case InstallerFileDownloadStatus.None:
                default:
                    downloadButton.Label.Text = I18n.General.Get("updateButton").ToUpper();
                    break;
                case InstallerFileDownloadStatus.Failed:
                    downloadButton.Label.Text = I18n.General.Get("tryAgainButton").ToUpper();
                    break;
            }
            
            downloadButton.Icon = null;
            videoDownloadProgressBar.Active = false;
            
            SetPreferredSize();
        }
        
        private void SetPreferredSize() {
            downloadButton.Size = Size;
            // A radius of half the height rounds the ends fully, so a height of 96 gets a radius
            // of 48.
            downloadButton.SetCornerRadius(Height / 2f);
            downloadButton.Label.TrimSize();
            
            // The label is centred when there is no icon, and placed after the icon when there is
            // one.
            if (downloadButton.Icon == null) {
                downloadButton.Label.Center = downloadButton.Size / 2;
            }
            else {
                downloadButton.Image.CenterY = Height / 2f;
                downloadButton.Image.Left = 48;
                downloadButton.Label.CenterY = Height / 2f;
                // Once the icon has its 48-unit width, the label starts at 48 + 48 + 32 = 128.
                downloadButton.Label.Left = downloadButton.Image.Right + 32;
            }
            
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            if (downloadButton.Icon == null) {
                // With no icon, the image is collapsed to zero so it takes no space.
                downloadButton.Image.Size = Vector2.zero;
            } else {
                downloadButton.Image.Size = new Vector2(48, 48);
                videoDownloadProgressBar.Size = downloadButton.Image.Size;
                videoDownloadProgressBar.Position = downloadButton.Image.Position;
            }
        }
        #endregion
    }
}
