/*
 * Draws a five-star rating in half-star steps. The full, half and empty star sprites are loaded
 * once and shared by all instances. SetRating picks the sprite for each star, SetIconSize and
 * TrimSize control star and view sizes, and LayoutChildren places the stars in a row with 4-unit
 * gaps.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Widgets
{
    public class TileRatingView : UIView
    {
        private static Sprite starSpriteFull;
        private static Sprite starSpriteEmpty;
        private static Sprite starSpriteHalf;

        private readonly UIImage[] stars = new UIImage[5];
        private Color color = Colors.Design3.NonContextual.JonquilYellow.Default;
        /// <summary>
        /// Used when the stars are created and in layout. After SetIconSize, the existing stars
        /// keep their old size until TrimSize resizes them.
        /// </summary>
        private float iconSize = 20;

        protected const int Spacing = 4;

        public void SetIconSize(float size)
        {
            iconSize = size;
            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            starSpriteFull ??= Resources.Load<Sprite>("Images/Design3/Tiles/icon-star_full");
            starSpriteEmpty ??= Resources.Load<Sprite>("Images/Design3/Tiles/icon-star_empty");
            starSpriteHalf ??= Resources.Load<Sprite>("Images/Design3/Tiles/icon-star_half");

            for (var i = 0; i < stars.Length; i++)
            {
                var star = UIRect.Create<UIImage>(transform);
                star.Sprite = starSpriteEmpty;
                star.Color = color;
                star.Size = new Vector2(iconSize, iconSize);
                stars[i] = star;
            }
        }

        public void SetRating(float rating)
        {
            // The rating is converted to half-steps, and star i sees totalStars - 2i. E.g. 3.4
            // gives 7: stars 0 to 2 see 7, 5 and 3 (full), star 3 sees 1 (half) and star 4 sees -1
            // (empty). Ratings of 5 or more fill every star; zero or below leaves all empty.
            var totalStars = Mathf.RoundToInt(rating * 2);
            for (var i = 0; i < stars.Length; i++)
            {
                var thisRating = totalStars - i * 2;
                stars[i].Sprite = thisRating > 0 ? thisRating == 1 ? starSpriteHalf : starSpriteFull : starSpriteEmpty;
            }
        }

        public void TrimSize()
        {
            stars.ForEach(x => x.Size = new Vector2(iconSize, iconSize));

            Height = iconSize;
            // The width is five icons plus four gaps of Spacing; e.g. icon size 20 gives 116.
            Width = iconSize * 5 + 4 * 4;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var left = 0f;
            for (var i = 0; i < stars.Length; i++)
            {
                stars[i].Top = 0;
                stars[i].Left = left;
                left += iconSize + Spacing;
            }
        }
    }
}
