/*
 * Header bar for the profile's achievements section, with an uppercase localized title on the left
 * and a "show all" button on the right, both vertically centered. Owners use the public
 * ShowAllButton to react to clicks. They call SetPreferredSize to fix the bar at the reference
 * width and at a height derived from the button.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsView : UIView
    {
        const float ReferenceWidth = 976f;
        private const int HorizontalInset = 32;
        private const int VerticalInset = 32;

        UILabel titleLabel;
        
        public SimpleButton ShowAllButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Canvas;
            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.Other.Get("profileAchievementsTitle", true));
            ShowAllButton = ButtonFactory.Design3.Create(transform, "ShowAllButton", ButtonStyles.Secondary.Medium, I18n.Other.Get("profileShowAll", true));
        }

        public void SetPreferredSize()
        {
            // The button is sized first because the bar height below is derived from it.
            ShowAllButton.SetPreferredSize();
            
            Width = ReferenceWidth;
            // Adds 32 above and below the button, matching VerticalInset; for example, a 48-high
            // button gives a 112-high bar.
            Height = ShowAllButton.Height + 64;
            
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            ShowAllButton.Right = Width - HorizontalInset;
            ShowAllButton.CenterY = Height / 2;

            // The title is trimmed to its text, then placed on the button's vertical center so
            // both sit on one row.
            titleLabel.TrimSize();
            titleLabel.Left = HorizontalInset;
            titleLabel.CenterY = ShowAllButton.CenterY;
        }
    }
}
