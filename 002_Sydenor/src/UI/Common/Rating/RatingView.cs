/*
 * Shows a row of MaxRating star images, with the first stars tinted to mark a rating. Initialize
 * creates the stars at half their sprite's native size. GetStarImage reaches them by child index,
 * so they must be the view's first children. TrimSize sizes the view from the star size and Space,
 * and LayoutChildren spreads the stars evenly across whatever width the view ends up with.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Rating
{
    public class RatingView : UIRect
    {
        public const int MaxRating = 5;
        private const int space = 4;
        
        private static readonly Color SetColor = Colors.Yellow;
        private static readonly Color UnsetColor = Colors.White;

        protected virtual string StarPath => "Images/Icons/icon-star";

        protected virtual string HoveredStarPath => null;

        /// <summary>
        /// Used only by TrimSize; LayoutChildren derives the actual gap from the current width.
        /// </summary>
        protected virtual int Space { get; } = space;

        protected override void Initialize()
        {
            base.Initialize();

            for (int i = 0; i < MaxRating; i++)
            {
                var star = UIRect.Create<UIImageView>(transform);
                star.name = "starImage";
                star.Image.Sprite = Resources.Load<Sprite>(StarPath);
                star.Image.Size = star.Image.NativeSize / 2f;
                star.Size = star.Image.NativeSize / 2f;
            }
            TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var starWidth = GetStarImage(0).Width;
            var allStarsWidth = MaxRating * starWidth;
            // The leftover width is shared across the MaxRating - 1 gaps: Width 120 with 20-wide
            // stars gives (120 - 100) / 4 = 5, so the star lefts are 0, 25, 50, 75 and 100.
            var padding = (Width - allStarsWidth) / (MaxRating - 1);

            for (int i = 0; i < MaxRating; i++)
            {
                var star = GetStarImage(i);
                star.Left = i * (starWidth + padding);
                star.CenterY = 0.5f * Height;
            }
        }

        public void TrimSize()
        {
            var star = GetStarImage(0);
            Height = star.Height;
            // Five stars of width 20 with the default Space of 4 give 5 * 20 + 4 * 4 = 116.
            Width = MaxRating * star.Width + (MaxRating - 1) * Space;
        }

        public void SetRating(int rating)
        {
            for (int i = 0; i < MaxRating; i++)
            {
                var star = GetStarImage(i);
                // A rating of 3 colors indices 0 to 2; a rating of 0 or less clears every star,
                // and any rating above MaxRating fills them all.
                star.Color = i < rating ? SetColor : UnsetColor;
                // When a hovered sprite is defined, filled stars also switch to it and empty stars
                // go back to StarPath.
                if(HoveredStarPath != null)
                    star.Image.Sprite = i < rating ? Resources.Load<Sprite>(HoveredStarPath) : Resources.Load<Sprite>(StarPath);
            }
        }

        protected UIImageView GetStarImage(int index) => transform.GetChild(index).GetComponent<UIImageView>();
    }
}
