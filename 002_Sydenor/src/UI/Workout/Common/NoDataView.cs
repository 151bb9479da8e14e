/*
 * Shows an empty-state illustration with an optional text label centred under it. Initialize
 * creates the image, and the first SetLabel call creates the label, which later calls reuse.
 * TrimSize sizes the view to its content, capping the width at MaxWidth when MaxWidth is positive.
 * LayoutChildren centres the image-and-label block vertically and each piece horizontally.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Factories;
using UnityEngine;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Common
{
    public class NoDataView : UIRect
    {
        /// <summary>
        /// Gap between the image and the label; it counts toward the content height only when a
        /// label exists.
        /// </summary>
        private const float Spacing = 24;

        /// <summary>
        /// Zero or less means the width has no cap.
        /// </summary>
        public float MaxWidth { get; set; }

        private UIImage image;
        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();

            this.image = UIRect.Create<UIImage>(this.transform, null);
            this.image.Sprite = Resources.Load<Sprite>("Images/Workouts/ilu-empty-state-no-data");
            // Shown at half its native pixel size.
            this.image.Size = this.image.NativeSize / 2f;
        }

        public void SetLabel(string text)
        {
            if (!this.label)
            {
                this.label = LabelFactory.Create(this.transform, 16, Consts.FontTypeFace.Proportional);
                this.label.HorizontalOverflow = HorizontalWrapMode.Wrap;
                this.label.Alignment = TextAnchor.MiddleCenter;
                this.label.Font = Consts.Fonts.Workouts.Roboto400;
                this.label.FontSize = 18;
                this.label.Color = Consts.Colors.Workouts.Light;
            }
            this.label.Text = text;
            // Trims only the label; the view's own size changes only in TrimSize.
            this.TrimLabelSize();
            this.NeedsLayoutChildren = true;
        }

        public void TrimSize()
        {
            this.TrimLabelSize();
            var contentWidth = this.GetContentWidth();
            if (this.MaxWidth > 0 && contentWidth > this.MaxWidth)
            {
                this.Width = this.MaxWidth;
            }
            else
            {
                this.Width = contentWidth;
            }
            this.Height = this.GetContentHeight();
        }

        private void TrimLabelSize()
        {
            if (!this.label)
            {
                return;
            }

            this.label.TrimSize();
            // The label is first sized to its text and trimmed again to MaxWidth when wider, where
            // the wrap mode set in SetLabel breaks the text into lines.
            if (this.MaxWidth > 0 && this.label.Width > this.MaxWidth)
            {
                this.label.TrimSize(this.MaxWidth);
            }
        }

        private float GetContentWidth()
        {
            return this.label ? Mathf.Max(this.image.Width, this.label.Width) : this.image.Width;
        }

        private float GetContentHeight()
        {
            var height = this.image.Height;
            if (this.label)
            {
                height += this.label.Height + Spacing;
            }
            return height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.image.CenterX = this.Width * 0.5f;
            // E.g. Height 300 with 200 of content puts the image's top at 50, centring the block.
            this.image.Top = (this.Height - this.GetContentHeight()) / 2;

            if (this.label)
            {
                this.label.CenterX = this.Width * 0.5f;
                this.label.Top = this.image.Bottom + Spacing;
            }
        }
    }
}
