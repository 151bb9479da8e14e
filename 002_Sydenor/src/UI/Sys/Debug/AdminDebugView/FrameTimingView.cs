/*
 * Shows four frame-rate readings (main thread, render thread, GPU and minimum) in a 240×64 rounded
 * box, colors each reading by the sign of its highlight value, and doubles as a button that
 * toggles unlimited FPS. Awake attaches a FrameTimingViewController, and Initialize builds the
 * labels and the click handler. LayoutChildren arranges the labels in a two-by-two grid. The
 * toggle state lives only in this view and starts false, so the first click on each instance
 * requests unlimited FPS.
 */
using PeldaRia.UI;
using UnityEngine;
using TMPro;
using Button = UnityEngine.UI.Button;
using Sydenor.UI.Sys.GraphicQuality;
using Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
    public class FrameTimingView : UIView
    {
        private UILabel mainThreadLabel;
        private UILabel renderThreadLabel;
        private UILabel gpuLabel;
        private UILabel minLabel;
        
        private Button button;
        /// <summary>
        /// Holds the last value sent to GraphicsQualityController; it is never read back from that
        /// controller.
        /// </summary>
        private bool isUnlimitedFps;

        protected override void Awake()
        {
            base.Awake();
            // Attached to the same GameObject; this view keeps no reference to it.
            this.AddComponent<FrameTimingViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.Size = new UnityEngine.Vector2(240, 64);
            this.BackgroundColor = Colors.Black70;
            this.SetCornerRadius(12);
            // Rows come from vertical alignment, because every label spans the full box height.
            // The top-aligned main thread and GPU labels form the upper row, and the
            // bottom-aligned render thread and minimum labels form the lower row.
            this.mainThreadLabel = this.CreateLabel(24, 10, 24);
            this.mainThreadLabel.name = "mainThreadLabel";
            this.mainThreadLabel.VerticalAlignment = VerticalAlignmentOptions.Top;

            this.renderThreadLabel = this.CreateLabel(24, 10, 24);
            this.renderThreadLabel.name = "renderThreadLabel";
            this.renderThreadLabel.VerticalAlignment = VerticalAlignmentOptions.Bottom;

            this.gpuLabel = this.CreateLabel(24, 10, 24);
            this.gpuLabel.name = "gpuLabel";
            this.gpuLabel.VerticalAlignment = VerticalAlignmentOptions.Top;

            this.minLabel = this.CreateLabel(24, 10, 24);
            this.minLabel.name = "minLabel";
            this.minLabel.VerticalAlignment = VerticalAlignmentOptions.Bottom;

            // The Button makes the whole box clickable.
            this.button = this.AddComponent<Button>();
            this.button.onClick.AddListener(this.OnButtonClick);
        }

        public void SetMainThreadFps(double value, int highlight = 0)
        {
            // F0 rounds to a whole number, e.g. 16.7 is shown as MT:17. The color depends only on
            // the sign of highlight, so 3 and 1 both give green.
            this.mainThreadLabel.Text = string.Format("MT:{0:F0}", value);
            this.mainThreadLabel.Color = this.GetColor(highlight);
        }

        public void SetRenderThreadFps(double value, int highlight = 0)
        {
            this.renderThreadLabel.Text = string.Format("RT:{0:F0}", value);
            this.renderThreadLabel.Color = this.GetColor(highlight);
        }

        public void SetGpuFps(double value, int highlight = 0)
        {
           
            this.gpuLabel.Text = string.Format("GPU:{0:F0}", value);
            this.gpuLabel.Color = this.GetColor(highlight);
        }

        /// <summary>
        /// Set the minimum fps.
        /// </summary>
        /// <param name="value">Minimum fps.</param>
        public void SetMinFps(double value, int highlight = 0)
        {
            this.minLabel.Text = string.Format("MIN:{0:F0}", value);
            this.minLabel.Color = this.GetColor(highlight);
        }

        /// <summary>
        /// Return the color to hightlight the text.
        /// </summary>
        /// <param name="highlight">Greater that 0 for green, less than 0 for orange, 0 for white.</param>
        /// <returns>The color.</returns>
        private Color GetColor(int highlight)
        {
            if (highlight > 0)
            {
                return Colors.Green;
            }
            else if (highlight < 0)
            {
                return Colors.Orange;
            }
            return Colors.White;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Every label gets half the width (240 / 2 = 120) and the full height. The left column
            // is pinned with Left = 0 and the right column with Right = Width.
            float dimension = 2;

            this.mainThreadLabel.Width = this.Width / dimension;
            this.mainThreadLabel.Height = this.Height;
            this.mainThreadLabel.Left = 0;
            // Top = 5 for the top-aligned labels and Bottom = Height - 5 for the bottom-aligned
            // ones keep the text 5 units in from the box edges.
            this.mainThreadLabel.Top = 5;

            this.renderThreadLabel.Width = this.Width / dimension;
            this.renderThreadLabel.Height = this.Height;
            this.renderThreadLabel.Left = 0;
            this.renderThreadLabel.Bottom = this.Height - 5;

            this.gpuLabel.Width = this.Width / dimension;
            this.gpuLabel.Height = this.Height;
            this.gpuLabel.Right = this.Width;
            this.gpuLabel.Top = 5;

            this.minLabel.Width = this.Width / dimension;
            this.minLabel.Height = this.Height;
            this.minLabel.Right = this.Width;
            this.minLabel.Bottom = this.Height - 5;
        }

        private void OnButtonClick()
        {
            // Flips the local flag and applies it through the shared GraphicsQualityController.
            // While unlimited FPS is on, a 4-wide green border shows.
            this.isUnlimitedFps = !isUnlimitedFps;
            GraphicsQualityController.SharedInstance.SetUnlimitedFps(this.isUnlimitedFps);
            this.SetGreenBorder(this.isUnlimitedFps);
        }

        private void SetGreenBorder(bool value)
        {
            this.BorderWidth = value ? 4 : 0;
            this.BorderColor = value ? Color.green : Color.clear;
        }

        private UILabel CreateLabel(float fontSize, float fontSizeMin, float FontSizeMax)
        {
            UILabel label = UIRect.Create<UILabel>(this.transform);
            label.HorizontalAlignment = HorizontalAlignmentOptions.Center;
            label.VerticalAlignment = VerticalAlignmentOptions.Middle;
            label.Color = Colors.White;
            label.FontSize = fontSize;
            label.FontSizeMin = fontSizeMin;
            label.FontSizeMax = FontSizeMax;
            // The font is chosen by the start size cast to int, so 24.5 would pick the size-24
            // font. Autosizing then varies the shown size between fontSizeMin and FontSizeMax.
            label.Font = Fonts.GetFont((int) label.FontSize, FontTypeFace.Monospaced);
            label.EnableAutoSizing = true;
            label.EnableWordWrapping = false;
            label.OverflowMode = TextOverflowModes.Overflow;
            return label;
        }
    }
}
