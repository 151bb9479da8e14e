/*
 * Shows a rating as five star icons followed by a bold number and an optional subtle count in
 * parentheses. Initialize builds these children once, with the number reading "-" and the count
 * hidden. Set picks a full, half or empty sprite for each star, updates the texts and flags a
 * relayout. LayoutChildren then places the stars from the left edge and puts the value and count
 * labels after them, 16 units apart, all centred vertically.
 */
namespace Sydenor.UI.Common.Formatting.Views
{
    using Sydenor.UI.Common.Consts;
    using Sydenor.UI.Common.Factories;
    using global::PeldaRia.UI;
    using UnityEngine;

    public class RatingView : UIRect
    {
        /// <summary>
        /// These sprites are static, so they are loaded on the first Initialize and shared by every
        /// RatingView.
        /// </summary>
        private static Sprite starSpriteFull;
        private static Sprite starSpriteEmpty;
        private static Sprite starSpriteHalf;
        private const int StarCount = 5;
        private const float NumberIndent = 16f;
        private const int StarSize = 32;
        
        private Color color = Colors.Design3.NonContextual.JonquilYellow.Default;
        private UILabel valueLabel;
        private UILabel countLabel;
        private readonly UIImage[] stars = new UIImage[StarCount];
        
        protected override void Initialize()
        {
            base.Initialize();
            starSpriteFull ??= Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-star_full");
            starSpriteEmpty ??= Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-star_empty");
            starSpriteHalf ??= Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-star_half");

            valueLabel = LabelFactory.Design3.Create(transform, "valueLabel", Styles.LabelStyles.Text24Bold, color, "-");
            valueLabel.EnableWordWrapping = false;
            
            for (int i = 0; i < StarCount; i++)
            {
                var star = UIRect.Create<UIImage>(transform);
                star.Sprite = starSpriteEmpty;
                star.Color = color;
                star.Size = new Vector2(StarSize, StarSize);
                stars[i] = star;
            }
            
            countLabel = LabelFactory.Design3.Create(transform, "countLabel", Styles.LabelStyles.Text24, Colors.Design3.Text.Subtle);
            countLabel.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The offset (Height - StarSize) / 2 centres the 32-unit star row vertically within
            // the view.
            global::PeldaRia.UI.GridLayout.LayoutGroup(stars, new Vector2(0f, (Height - StarSize) * 0.5f), 0f, 0f);
            valueLabel.TrimSize();
            countLabel.TrimSize();
            valueLabel.CenterY = countLabel.CenterY = Height * 0.5f;

            // The labels are positioned from the last star's right edge, so the star row must be
            // laid out first.
            valueLabel.Left = stars[^1].Right + NumberIndent;
            countLabel.Left = valueLabel.Right + NumberIndent;
        }

        public void Set(float rating, int? count = null)
        {
            // The rating is doubled and rounded into half-star units. For example, 3.7 gives 7,
            // and star i compares 7 - 2i: stars 0 to 2 are full, star 3 (value 1) is half, star 4
            // (value -1) is empty. Halves round to even, so 3.25 becomes 6 and shows three full
            // stars.
            var ratingScore = Mathf.RoundToInt(rating * 2f);
            for (var i = 0; i < stars.Length; i++)
            {
                var index = ratingScore - i * 2;
                var star = stars[i];

                star.Sprite = index > 0 ? index switch
                {
                    1 => starSpriteHalf,
                    _ => starSpriteFull
                } : starSpriteEmpty;
            }

            // The number always shows one decimal place, formatted with the current culture's
            // decimal separator.
            valueLabel.Text = rating.ToString("F1");
            countLabel.Active = count.HasValue;

            if (count.HasValue)
            {
                // For example, a count of 12 is shown as "(12x)".
                countLabel.Text = "(" + count.Value + "x)";
            }
            
            // A relayout is needed because the new texts change the label widths and therefore the
            // count label's position.
            NeedsLayoutChildren = true;
        }
    }
}
