/*
 * Draws one statistic tile: a rounded dark background with an image, a title, a large main value,
 * an optional units badge in a corner, and an optional pair of smaller labelled values.
 * `Initialize` builds the child views once. `Set` fills in text, chooses the badge size and hides
 * the parts that have no data. `LayoutChildren` sizes the tile from the cell size of the enclosing
 * `GridLayoutGroup` and positions the labels at fixed fractions of the background height. The tile
 * must therefore sit under a `GridLayoutGroup`.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using UnityEngine;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticView : UIView
    {
        /// <summary>
        /// The badge is 24 high in both sizes, and the corner radius of 12 is half that height.
        /// Wide badges fit longer unit text.
        /// </summary>
        private static readonly Vector2 normalBadgeSize = new Vector2(24, 24);
        private static readonly Vector2 wideBadgeSize = new Vector2(45, 24);

        public enum BadgeSize
        {
            Normal,
            Wide,
        }

        private UIView background;
        private UIImage valueBackground;
        private UIView badge;
        private UILabel badgeLabel;
        private UILabel titleLabel;
        private UILabel mainValueLabel;
        private UILabel secondaryValueLabel;
        private UILabel mainValueTitleLabel;
        private UILabel secondaryValueTitleLabel;

        protected override void Initialize()
        {
            base.Initialize();
            
            background = UIRect.Create<UIView>(transform);
            background.BackgroundColor = Colors.Black70;
            background.SetCornerRadius(16f);
            // The value image is a child of the background, so it is placed inside the rounded
            // tile.
            valueBackground = UIRect.Create<UIImage>(background.transform);
            
            badge = UIRect.Create<UIView>(transform);
            badge.Size = normalBadgeSize;
            badge.SetCornerRadius(12);
            badge.BackgroundColor = Colors.White10;
            badgeLabel = LabelFactory.Create(badge.transform, 12, Fonts.WorkSansBlack);
            badgeLabel.EnableWordWrapping = false;
            badgeLabel.Color = Colors.Gray;
            
            titleLabel = LabelFactory.Create(background.transform, 16, Fonts.WorkSansBold);
            titleLabel.Color = Colors.White;
            
            mainValueTitleLabel = LabelFactory.Create(background.transform, 12, Fonts.WorkSansBlack);
            mainValueTitleLabel.Color = Colors.White50;
            mainValueLabel = LabelFactory.Create(background.transform, 34, Fonts.DriveMonoExtraBold);
            mainValueLabel.Color = Colors.White;
            
            secondaryValueTitleLabel = LabelFactory.Create(background.transform, 12, Fonts.WorkSansBlack);
            secondaryValueTitleLabel.Color = Colors.White50;
            secondaryValueLabel = LabelFactory.Create(background.transform, 16, Fonts.DriveMonoExtraBold);
            secondaryValueLabel.Color = Colors.White;
        }

        /// <summary>
        /// Only `backgroundImage`, `title`, `mainValue` and `units` are required. `mainValueTitle`
        /// and `secondaryValueTitle` are used only when `secondaryValue` is non-empty.
        /// </summary>
        public void Set(string backgroundImage, string title, string mainValue, string units, BadgeSize badgeSize = BadgeSize.Normal, string secondaryValue = null, string mainValueTitle = null, string secondaryValueTitle = null)
        {
            // The `Sprite` is loaded by `Resources` path; this local shadows the `background`
            // field.
            var background = Resources.Load<Sprite>(backgroundImage);
            
            valueBackground.Sprite = background;
            titleLabel.Text = title;
            mainValueLabel.Text = mainValue;
            badgeLabel.Text = units;
            // Null or empty units deactivate the badge. This method has no branch that activates
            // it again.
            if (string.IsNullOrEmpty(units))
                badge.Active = false;
            else
                badge.Size = badgeSize == BadgeSize.Normal ? normalBadgeSize : wideBadgeSize;
            // With no secondary value, the main-value caption is hidden together with the
            // secondary pair, leaving only the big main value.
            if (string.IsNullOrEmpty(secondaryValue))
            {
                mainValueTitleLabel.Active = false;
                secondaryValueLabel.Active = false;
                secondaryValueTitleLabel.Active = false;
            }
            else
            {
                mainValueTitleLabel.Text = mainValueTitle;
                secondaryValueLabel.Text = secondaryValue;
                secondaryValueTitleLabel.Text = secondaryValueTitle;
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // `GetComponentInParent` returns null without a `GridLayoutGroup` ancestor, and the
            // next line would then throw.
            var gridLayoutGroup = GetComponentInParent<UnityEngine.UI.GridLayoutGroup>();
            // The gap is 1/25 of the cell width. Example: a 139x132 cell gives a gap of 5.56 and a
            // background of 133.44 x 126.44.
            var spacingSize = gridLayoutGroup.cellSize.x / 25f;
            background.Size = new Vector2(gridLayoutGroup.cellSize.x - spacingSize, gridLayoutGroup.cellSize.y - spacingSize);
            valueBackground.Size = new Vector2(72, 60);
            titleLabel.Size = new Vector2(background.Width, 20);
            mainValueTitleLabel.Size = new Vector2(background.Width, 15);
            mainValueLabel.Size = new Vector2(background.Width, 35);
            secondaryValueTitleLabel.Size = new Vector2(background.Width, 15);
            secondaryValueLabel.Size = new Vector2(background.Width, 17);
            
            background.Layout(0f, 1f, 0f, 1f, 0, 0, 0, 0);
            valueBackground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            badge.Layout(1f, 0f, 1f, 0f, 0, 0, 0, 0);
            badgeLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            // The badge label is matched to the badge size chosen in `Set`, so its text is centred
            // in both badge sizes.
            badgeLabel.Size = badge.Size;
            
            // Vertical offsets are fractions of the background height, so the stack scales with
            // the cell. Example: a height of 126.44 puts the title at about 11.9, the main caption
            // at 0.264 and the secondary caption and value at 0.66 and 0.787. The main value stays
            // centred.
            titleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, background.Height * 0.094f, 0, 0);
            mainValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, background.Height * 0.02755f, 0, 0);
            secondaryValueLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, background.Height * 0.7874f, 0, 0);
            mainValueTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, background.Height * 0.26378f, 0, 0);
            secondaryValueTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, background.Height * 0.66f, 0, 0);
        }
    }
}
