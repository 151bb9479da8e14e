/*
 * Shows scan progress as a small figure that slides along a progress bar, with the percentage
 * printed below it. Initialize builds the three children and fixes the view's size. LayoutChildren
 * stacks them vertically and moves the figure to the bar's filled point. The Value setter stores
 * the new percentage, updates the label text and flags a relayout. The two position setters let a
 * caller place the view by where its bar should sit rather than by the view's own center.
 */
using Caliburn.Micro;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Device {
    public class AutoscanProgressView : UIView {
        const string LoadingBikerPath = "Images/loadingBiker";

        const int ContentWidth = 355;
        const int Space = 10;
        const int Space2 = 31;

        UIImage image;
        UIProgressBar bar;
        UILabel percentLabel;

        protected override void Initialize() {
            base.Initialize();

            Width = ContentWidth;

            image = UIRect.Create<UIImage>(transform, "image");
            image.Sprite = Resources.Load<Sprite>(LoadingBikerPath);            
            // Drawn at half its native pixel size, and the bar takes whatever width the image
            // leaves, e.g. a 100-wide image gives a 255-wide bar.
            image.Size = image.NativeSize / 2;

            bar = ProgressBarFactory.Create(transform);
            bar.name = "bar";
            bar.Width = Width - image.Width;

            percentLabel = LabelFactory.Create(transform, 54, Sydenor.UI.Common.Consts.FontTypeFace.Monospaced);
            percentLabel.name = "percentLabel";
            percentLabel.Size = new Vector2(355, 38);
            percentLabel.Alignment = TextAnchor.MiddleCenter;

            // Total height is the three stacked children plus both gaps, so LayoutChildren fits
            // them exactly.
            Height = image.Height + Space + bar.Height + Space2 + percentLabel.Height;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            image.Top = 0;
            bar.Top = image.Bottom + Space;
            percentLabel.Top = bar.Bottom + Space2;

            // Centers the figure on the end of the filled part, e.g. bar.Value 0.5 puts it at the
            // bar's midpoint.
            image.CenterX = bar.Left + bar.Width * bar.Value;
            bar.CenterX = Width * 0.5f;

            percentLabel.CenterX = Width * 0.5f;

            // Forces the bar to relayout now so its fill matches the Value just set.
            bar.NeedsLayoutChildren = true;
            bar.LayoutChildrenIfNeeded();
        }

        public float ProgressBarCenterX
        {
            // Shifts the whole view by the bar's offset from the view center, so the bar's center
            // lands on the given x.
            set{ CenterX = value + (Width * 0.5f - bar.CenterX); }
        }

        public float ProgressBarCenterY
        {
            set{ CenterY = value + (Height * 0.5f - bar.CenterY); }
        }

        public float Value
        {
            set
            {
                // Expects a percentage from 0 to 100; the bar takes a 0 to 1 fraction, so 45
                // becomes 0.45.
                bar.Value = value * 0.01f;
                percentLabel.Text = Backend.Utils.Units.PercentFormatter.Format(value, UnitFormat.Style2);
                NeedsLayoutChildren = true;

            }
        }
    }
}
