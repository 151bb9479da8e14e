/*
 * Builds the header bar of the profile achievements section: a translated uppercase title on the
 * left and a secondary "show more" button on the right, on the canvas background. SetPreferredSize
 * sizes the button first, because the bar's height is derived from it. LayoutChildren then pins
 * the button to the right inset and gives the title the button's vertical centre.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Achievement {
    public class AchievementsView : UIView {
        private const float ReferenceWidth = 976f;
        private const int   HorizontalInset = 32;
        private const int   VerticalInset = 24;

        private UILabel      titleLabel;

        public SimpleButton ShowAllButton { get; private set; }

        protected override void Initialize() {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Canvas;
            
            titleLabel = LabelFactory.Design3.Create(
                transform,
                "titleLabel",
                LabelStyles.Uppercase24,
                Colors.Design3.Text.Default,
                I18n.Other.Get("profileAchievementsTitle", true));

            ShowAllButton = ButtonFactory.Design3.Create(
                transform,
                "ShowAllButton",
                ButtonStyles.Secondary.Medium,
                I18n.Other.Get("profileBoxShowMoreButton", true));
        }

        public void SetPreferredSize() {
            ShowAllButton.SetPreferredSize();

            Width = ReferenceWidth;
            // The bar is the button height plus a 24 inset above and below. For example, a 48-high
            // button gives 48 + 2 × 24 = 96.
            Height = ShowAllButton.Height + 2 * VerticalInset;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The button's right edge sits 32 in from the right. At the 976 reference width that
            // is 944.
            ShowAllButton.Right   = Width - HorizontalInset;
            ShowAllButton.CenterY = Height / 2f;
            
            // The title is trimmed to its text before placing. Its vertical centre follows the
            // button, so both stay aligned even if Height is set elsewhere.
            titleLabel.TrimSize();
            titleLabel.Left = HorizontalInset;
            titleLabel.CenterY = ShowAllButton.CenterY;
        }
    }
}
