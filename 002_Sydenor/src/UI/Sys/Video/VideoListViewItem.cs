/*
 * A list row for a downloadable video, showing a name, size, quality and status labels, two action
 * buttons and a thin progress bar along the bottom. Initialize builds the children once. Each text
 * setter updates a child, resizes it to its content, and sets NeedsLayoutChildren so that
 * LayoutChildren repositions everything on the next pass. Button clicks are forwarded to the
 * LeftButtonClicked and RightButtonClicked delegates that the owner assigns; while a delegate is
 * unset, its click does nothing.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Sys.Video {

    public class VideoListViewItem : UIListViewItem {

        /// <summary>
        /// Used as the left offset of the name and size labels, the right margin of RightButton,
        /// and the gap added beside LeftButton.
        /// </summary>
        private const int Inset = 20;

        private UILabel nameLabel;
        private UILabel sizeLabel;
        private UILabel qualityLabel;
        private UILabel statusLabel;
        private UIProgressBar downloadProgressBar;
        
        public UIButton LeftButton { get; private set; }
        public UIButton RightButton { get; private set; }

        public System.Action LeftButtonClicked { get; set; }
        public System.Action RightButtonClicked { get; set; }
        
        protected override void Initialize() {
            base.Initialize();

            nameLabel               = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            nameLabel.name          = "nameLabel";
            nameLabel.Color         = Colors.White;
            nameLabel.Alignment     = TextAnchor.MiddleLeft;
            // The name label gets a fixed width in LayoutChildren, so long names wrap and are cut
            // off at its 40-unit height. The other labels overflow horizontally instead.
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            sizeLabel               = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            sizeLabel.name          = "sizeLabel";
            sizeLabel.Color         = Colors.White;
            sizeLabel.Alignment     = TextAnchor.MiddleLeft;
            sizeLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            qualityLabel               = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            qualityLabel.name          = "qualityLabel";
            qualityLabel.Color         = Colors.White;
            qualityLabel.Alignment     = TextAnchor.MiddleLeft;
            qualityLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            statusLabel             = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            statusLabel.name        = "statusLabel";
            statusLabel.Color       = Colors.White;
            statusLabel.Alignment   = TextAnchor.MiddleLeft;
            statusLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            // The buttons start with no text. SetLeftButtonText and SetRightButtonText size them
            // with SetPreferredWidth, and that width feeds the name label's width.
            LeftButton = ButtonFactory.CreateBlue(transform, null, size: ButtonSize.Plain, style: ButtonStyle.Plain);
            LeftButton.OnClick.AddListener(OnLeftButtonClicked);
            RightButton = ButtonFactory.CreateOrange(transform, null, size: ButtonSize.Plain, style: ButtonStyle.Plain);
            RightButton.OnClick.AddListener(OnRightButtonClicked);
            
            downloadProgressBar = UIRect.Create<UIProgressBar>(transform, "downloadProgressBar");
            downloadProgressBar.Height = 5;
            downloadProgressBar.BackgroundColor = Colors.Clear;
            downloadProgressBar.FillView.BackgroundColor = Colors.Yellow;

            Separator.Hidden = true;
        }

        public void SetName(string name) {
            nameLabel.Text = name;
            NeedsLayoutChildren = true;
        }

        public void SetStatus(string status) {
            statusLabel.Text = status;
            statusLabel.TrimSize();
            NeedsLayoutChildren = true;
        }
        
        public void SetSize(string size) {
            sizeLabel.Text = size;
            sizeLabel.TrimSize();
            NeedsLayoutChildren = true;
        }
        
        public void SetQuality(string quality) {
            qualityLabel.Text = quality;
            qualityLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetLeftButtonText(string text) {
            LeftButton.Text = text;
            LeftButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Changing interactability leaves the button's size alone, so no relayout is requested
        /// here or in SetRightButtonInteractable.
        /// </summary>
        public void SetLeftButtonInteractable(bool interactable) {
            LeftButton.Interactable = interactable;
        }

        public void SetRightButtonText(string text) {
            RightButton.Text = text;
            RightButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }

        public void SetRightButtonInteractable(bool interactable) {
            RightButton.Interactable = interactable;
        }

        /// <summary>
        /// The progress setters skip the relayout request because the bar's width is reset to the
        /// row width in every layout pass.
        /// </summary>
        public void SetDownloadProgress(float value) {
            downloadProgressBar.Value = value;
        }

        public void SetDownloadProgressActive(bool active) {
            downloadProgressBar.Active = active;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            // The name label takes the row width minus both button widths minus 80. For example, a
            // row 800 wide with buttons 150 and 120 wide gives 800 - (80 + 270) = 450.
            nameLabel.Size = new Vector2(Width - (80 + LeftButton.Width + RightButton.Width), 40);
            nameLabel.Layout(0, 0.35f, 0, 0.5f, Inset);
            // Size, quality and status share the 0.75 line below the name, at offsets 20, 180 and
            // 340.
            sizeLabel.Layout(0, 0.75f, 0, 0.5f, Inset);
            qualityLabel.Layout(0, 0.75f, 0, 0.5f, 180);
            statusLabel.Layout(0, 0.75f, 0, 0.5f, 340);
            // RightButton must be laid out before LeftButton, because the next line reads
            // RightButton.Left.
            RightButton.Layout(1, 0.5f, 1, 0.5f, 0, right: Inset);
            // The offset is the distance from the row's right edge to RightButton's left edge,
            // plus Inset. With a width of 800 and RightButton.Left at 660, it is 800 - 660 + 20 =
            // 160.
            LeftButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, Width - RightButton.Left + Inset);
            
            // The bar spans the full row width and is anchored at the bottom centre.
            downloadProgressBar.Width = Width;
            downloadProgressBar.Layout(0.5f, 1, 0.5f, 1);
        }

        private void OnLeftButtonClicked() {
            LeftButtonClicked?.Invoke();
        }

        private void OnRightButtonClicked() {
            RightButtonClicked?.Invoke();
        }
    }
}
