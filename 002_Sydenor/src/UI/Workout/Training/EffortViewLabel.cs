/*
 * Draws the effort tag that slides along EffortView: a white tab with an arrow point, and a
 * coloured inner tab showing the percentage and a localized caption. SetEffort sets the text and
 * colour. TrimSize must run after it so the widths follow the new text, as EffortView.UpdateEffort
 * does.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class EffortViewLabel : UIRect
    {
        private const float ViewHeight = 40;
        private UIView backgroundArrow;
        private UIView background;
        private UIView foregroundArrow;
        private UIView foreground;
        private UILabel valueLabel;
        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();
            // Pivot at the middle of the left edge; the arrow's point, 20 px left of its centre at
            // x 20, lands at x 0.
            RectTransform.pivot = new Vector2(0, 0.5f);

            backgroundArrow = UIRect.Create<UIView>(transform);
            // A square of side 40 / √2 ≈ 28.3 turned 45° is a diamond 40 px tall, matching the tag
            // height; the body drawn over its right half leaves the left half as the point.
            backgroundArrow.Size = new Vector2(ViewHeight / Mathf.Sqrt(2), ViewHeight / Mathf.Sqrt(2));
            backgroundArrow.RectTransform.pivot = new Vector2(.5f, .5f);
            backgroundArrow.RectTransform.Rotate(0, 0, 45);
            backgroundArrow.BackgroundColor = Colors.Workouts.White;
            backgroundArrow.name = "backgroundArrow";

            background = UIRect.Create<UIView>(transform);
            background.RectTransform.pivot = new Vector2(0, 0.5f);
            background.Size = new Vector2(100, ViewHeight);
            background.BackgroundColor = Colors.Workouts.White;
            background.CornerRadius = new Vector4(0, 4, 4, 0);
            background.name = "background";

            foregroundArrow = UIRect.Create<UIView>(transform);
            // 2 px smaller and placed 1 px further right, so a thin white edge of the background
            // arrow shows around the coloured point.
            foregroundArrow.Size = new Vector2(ViewHeight / Mathf.Sqrt(2) - 2, ViewHeight / Mathf.Sqrt(2) - 2);
            foregroundArrow.RectTransform.pivot = new Vector2(.5f, .5f);
            foregroundArrow.RectTransform.Rotate(0, 0, 45);
            foregroundArrow.BackgroundColor = Colors.Workouts.Malachite;
            foregroundArrow.name = "foregroundArrow";

            foreground = UIRect.Create<UIView>(transform);
            foreground.RectTransform.pivot = new Vector2(0, 0.5f);
            foreground.Size = new Vector2(background.Width - 3, 36);
            foreground.BackgroundColor = Colors.Workouts.Malachite;
            foreground.CornerRadius = new Vector4(0, 4, 4, 0);
            foreground.name = "foreground";

            valueLabel = LabelFactory.Create(foreground.transform, 20, Fonts.Workouts.Roboto900);
            valueLabel.name = "valueLabel";
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            valueLabel.Color = Colors.Workouts.Black;

            label = LabelFactory.Create(foreground.transform, 16, Fonts.Workouts.Roboto900);
            label.name = "label";
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.Color = Colors.Workouts.Black;
            label.Text = I18n.Workout.Get("effort").ToUpper();
            label.TrimSize();
        }

        public void SetEffort(float effort)
        {
            // Truncates toward zero: effort 0.956 shows 95 %.
            valueLabel.Text = $"{(int) (effort * 100)}%";
            
            float range = EffortView.EffortMax - EffortView.EffortMin;
            // Distance from 100 % in either direction picks the gradient spot: 1.0 gives 0, both
            // 0.8 and 1.2 give 0.5, and 1.4 gives 1.
            Color color1 = Graphics2DUtils.GetLinearGradientColor(Colors.Workouts.PowerGradient,
                Colors.Workouts.PowerGradientLocations, Mathf.Abs(1 - effort) / range);

            foregroundArrow.BackgroundColor = color1;
            foreground.BackgroundColor = color1;
        }

        public void TrimSize()
        {
            valueLabel.TrimSize();
            Height = ViewHeight;
            // Widths follow the text: a 40 px value and a 50 px caption give a 124 px tag, a 108
            // px white body and a 104 px coloured body.
            Width = 4 + valueLabel.Width + 2 + label.Width + 28;
            background.Width = 4 + valueLabel.Width + 2 + label.Width + 12;
            foreground.Width = background.Width - 4;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundArrow.Position = new Vector2(20, 20);
            background.Position = backgroundArrow.Position;
            foregroundArrow.Position = new Vector2(21, 20);
            foreground.Position = foregroundArrow.Position;

            valueLabel.Layout(0, 0.5f, 0, 0.5f, 4, 0, 0, 0);
            // The caption's bottom edge sits 1 px above the value's, and the caption starts 2 px
            // to its right.
            label.Bottom = valueLabel.Bottom - 1;
            label.Left = valueLabel.Right + 2;
        }
    }
}
