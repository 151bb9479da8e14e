/*
 * Draws a pill-shaped card with a small upper-case muted title stacked on a larger value; both
 * labels stay on one line and end in an ellipsis. Derived widgets add buttons on the right by
 * extending SetPreferredSize and LayoutChildren. SetTitle and SetValue resize through the virtual
 * SetPreferredSize, so that extra width is included.
 */
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Sydenor.UI.Workout.Content.Widgets {
    public class ActionButtonsWidget : SimpleButton {
        private const float MaxValueLabelWidth = 400f;

        protected UILabel titleLabel;
        protected UILabel valueLabel;

        protected override void Initialize() {
            base.Initialize();
            RightInset = 16f;
            LeftInset = 40f;
            Space = 40f;
            BackgroundColor = Colors.Design3.Background.Canvas;

            // Removes the base button's own click component, so the card itself is display-only
            // and interaction comes from child buttons.
            ButtonComponent.Destroy();
            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", 
                LabelStyles.Text16Bold.With(fontStyle: FontStyles.UpperCase), Colors.Design3.Text.Muted);
            titleLabel.OverflowMode = TextOverflowModes.Ellipsis;
            titleLabel.EnableWordWrapping = false;

            valueLabel = LabelFactory.Design3.Create(transform, "valueLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Default);
            valueLabel.OverflowMode = TextOverflowModes.Ellipsis;
            valueLabel.EnableWordWrapping = false;
        }

        /// <summary>
        /// Width fits the wider label, with the value capped at 400, plus 56 of insets; for
        /// example, a 120-wide title and a 500-wide value give 456. Height is fixed at 112, and the
        /// radius of 56 makes both ends round.
        /// </summary>
        public override void SetPreferredSize() {
            valueLabel.TrimSize();
            if (valueLabel.Width > MaxValueLabelWidth) {
                valueLabel.Width = MaxValueLabelWidth;
            }
            titleLabel.TrimSize();
            
            Width = Mathf.Max(titleLabel.Width, valueLabel.Width) + RightInset + LeftInset;
            Height = 112;
            SetCornerRadius(Height * 0.5f);
            NeedsLayoutChildren = true;
        }

        public void SetTitle(string title) {
            titleLabel.Text = title;
            SetPreferredSize();
        }

        public void SetValue(string value) {
            valueLabel.Text = value;
            SetPreferredSize();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // Places the shared edge so the two labels form one block centred on the card. With a
            // 20-high title, a 30-high value and height 112, space is 5 and the edge sits at 51,
            // which splits a 50-high block centred on 56 into 20 and 30.
            var space = (valueLabel.Height - titleLabel.Height) * 0.5f;
            titleLabel.Left = LeftInset;
            titleLabel.Bottom = Height * 0.5f - space;
            valueLabel.Left = LeftInset;
            valueLabel.Top = titleLabel.Bottom;
        }
    }
}
