/*
 * Info cell that shows one value in a white, 24-point, weight-700 Roboto label beneath the base
 * view's title. SetValue replaces the text and requests layout. Layout spans the label across the
 * width minus 24 on each side and centers it between the title's bottom and 8 units above the
 * view's bottom.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Info
{
    public class LabelInfoView : BaseInfoView
    {
        const int LabelFontSize = 24;
        const int BottomMargin = 8;
        const int HorizontalMargin = 24;

        UILabel valueLabel;

        protected override void Initialize()
        {
            base.Initialize();
            
            // The factory creates the label at size 16; LabelFontSize overrides this below.
            valueLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            valueLabel.name = "valueLabel";
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            valueLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            valueLabel.Alignment = TextAnchor.MiddleLeft;
            valueLabel.Font = Fonts.Workouts.Roboto700;
            valueLabel.FontSize = LabelFontSize;
            valueLabel.Color = Colors.Workouts.White;
        }

        public void SetValue(string value)
        {
            valueLabel.Text = value;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            valueLabel.TrimSize();
            // TrimSize fits the label to its text, then the width is forced to the inner width;
            // longer text overflows without wrapping.
            valueLabel.Width = Width - 2 * HorizontalMargin;
            valueLabel.Left = HorizontalMargin;
            // Example: a title bottom of 40 and a height of 120 give a center of (40 + 112) / 2 =
            // 76.
            valueLabel.CenterY = (titleLabel.Bottom + Height - BottomMargin)/2;
        }
    }
}
