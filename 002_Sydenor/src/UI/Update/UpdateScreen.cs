/*
 * Shows the pending update: a bulleted changelog in a vertical scroll view under a gradient
 * overlay, the version text, and a download button in the sidebar. Its controller, added in Awake,
 * passes in the changelog in Start and the download status and progress each frame; each of these
 * calls only marks layout dirty. Set builds the text, then waits a frame for the label's fitted
 * height before sizing the scroll content. Navigation links only the close and download buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PeldaRia.Utils;

using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Update.New;

using PeldaRia.UI;

using Sydenor.Backend.Translation;
using Sydenor.Backend.Updater;

using UnityEngine;
using UnityEngine.UI;

using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Update
{
    public class UpdateScreen : BaseUpdateScreen
    {
        private const string LinearGradientPath = "Images/Workouts/linear-gradient";

        private UIImage changelogOverlay;
        private UIScrollView changelogContainer;
        private UILabel changelogLabel;

        private DownloadButtonView downloadButton;
        private UINavigation navigation;

        private UpdateScreenController controller;

        protected override void Awake()
        {
            base.Awake();
            controller = AddComponent<UpdateScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            changelogContainer = ScrollViewFactory.Create(Content.transform);
            changelogContainer.Horizontal = false;

            changelogLabel = UIRect.Create<UILabel>(changelogContainer.Content.transform);
            LabelFactory.Design3.Style(changelogLabel, LabelStyles.Text20Bold, Design3.Text.Muted);
            // The fitter gives the label its preferred height, which AdjustContainerSize reads one
            // frame later.
            changelogLabel.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            changelogLabel.Alignment = TextAnchor.UpperLeft;

            changelogOverlay = UIRect.Create<UIImage>(Content.transform);
            changelogOverlay.name = "changelogOverlay";
            changelogOverlay.Sprite = Resources.Load<Sprite>(LinearGradientPath);
            changelogOverlay.Color = Design3.NonContextual.DarkInkBlue.Default;
            // The overlay ignores raycasts, so clicks and scrolls reach the changelog beneath it.
            changelogOverlay.ImageComponent.raycastTarget = false;

            downloadButton = UIRect.Create<DownloadButtonView>(sideBarBackground.transform);
            // This uses the controller created in Awake; taking a method group from it requires it
            // to exist by this point.
            downloadButton.OnClick = controller.UpdateAction;

            navigation = AddComponent<UINavigation>();
            SetupNavigation();

            // The download button starts in the None status until the controller reports
            // otherwise.
            SetStartStatus();
        }

        private void SetStartStatus()
        {
            downloadButton.UpdateStatus(InstallerFileDownloadStatus.None);
            NeedsLayoutChildren = true;
        }

        public void ShowStatus(InstallerFileDownloadStatus installerStatus)
        {
            downloadButton.UpdateStatus(installerStatus);
            NeedsLayoutChildren = true;
        }

        public void UpdateProgress(float downloadedSize, float totalSize)
        {
            downloadButton.UpdateProgress(downloadedSize, totalSize);
            NeedsLayoutChildren = true;
        }

        public void Set(List<string> changelog, string version)
        {
            versionLabel.Text = string.Format(I18n.General.Get("updateVersion", true), version);

            // Each entry becomes a bullet followed by a blank line; for ["A","B"] this gives "•
            // A", blank, "• B", blank, and Trim then drops the trailing line breaks.
            var text = changelog.Aggregate(new StringBuilder(), (current, message) => current.Append("• ").AppendLine(message).AppendLine()).ToString();

            changelogLabel.Text = text.Trim();
            StartCoroutine(AdjustContainerSize());

            NeedsLayoutChildren = true;
        }

        private IEnumerator AdjustContainerSize()
        {
            // Waits one frame so the fitter has applied the label's height before it is read.
            yield return null;

            changelogContainer.Content.Size = new Vector2(
                370f, /*note: need to set width to something, otherwise unity will not update the size properly, and than will cut the changelogLabel*/
                changelogLabel.Size.y
            );
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            changelogContainer.Size = new Vector2(contentBackground.Width - 96f, contentBackground.Height - 48f);
            changelogContainer.CenterX = contentBackground.Width / 2;
            changelogContainer.Top = 48f;
            changelogLabel.Width = changelogContainer.Width; // HACK: fixes the label width

            // A 400-high gradient spans the bottom of the content area, over the lower part of the
            // changelog.
            changelogOverlay.Size = new Vector2(contentBackground.Width, 400f);
            changelogOverlay.CenterX = contentBackground.Width / 2;
            changelogOverlay.Bottom = contentBackground.Height;

            // The close button is centered on the top-right corner of the content area.
            closeButton.Center = new Vector2(contentBackground.Right, contentBackground.Top);

            downloadButton.Size = new Vector2(sideBarBackground.Width - 80f, 96f);
            downloadButton.CenterX = sideBarBackground.Width / 2f;
            // The download button is inset 40 from the sidebar's sides and bottom.
            downloadButton.Bottom = sideBarBackground.Height - 40f;
            downloadButton.NeedsLayoutChildren = true;
        }

        private void SetupNavigation()
        {
            // When the navigation component is disabled, no graph is built.
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            var close = navigation.Add(closeButton.ButtonComponent);
            var download = navigation.Add(downloadButton.ButtonComponent);
            close.Down(download);

            // Close and download point to each other; download also goes right to close.
            download.Up(close).Right(close);

            navigation.Default = close;
            navigation.UpdateTopology();
        }
    }
}
