/*
 * Shows a five-star rating as a row of image children, each showing either the base star or the
 * filled star. SetRating turns a score into a count of filled stars by dividing it by 20. The
 * color properties recolor each star according to the sprite it currently shows. LayoutChildren
 * places the stars left to right with Spacing between them. Stars are found by child index, so
 * they must stay the view's first five children, in order.
 */
using System;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class RatingView : UIRect
    {
        private const string BaseIconPath = "Images/Workouts/Icons/icon-star-base";
        private const string FillIconPath = "Images/Workouts/Icons/icon-star-filled";

        protected const int MinRating = 1;
        protected const int MaxRating = 5;

        private const int DefaultIconSize = 16;
        private const int DefaultSpacing = 0;

        private UnityEngine.Color baseColor = Colors.Workouts.Light;
        private UnityEngine.Color fillColor = Colors.Workouts.Jonquil;

        private Vector2 iconSize = new Vector2(DefaultIconSize, DefaultIconSize);

        private Sprite baseSprite;
        private Sprite fillSprite;

        private int spacing;

        public Vector2 IconSize
        {
            get => iconSize;
            set
            {
                iconSize = value;
                // Resizes every existing star and requests a relayout, because star positions
                // depend on star widths.
                UpdateIconSize();
            }
        }

        public int Spacing
        {
            get => spacing;
            set
            {
                spacing = value;
                // Only flags a relayout; LayoutChildren applies the new gap on its next pass.
                NeedsLayoutChildren = true;
            }
        }

        public Color BaseColor
        {
            get => baseColor;
            set
            {
                baseColor = value;
                // Recolors the stars in place without changing which of them are filled.
                SetColors();
            }
        }

        public Color FillColor
        {
            get => fillColor;
            set
            {
                fillColor = value;
                SetColors();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            baseSprite = Resources.Load<Sprite>(BaseIconPath);
            fillSprite = Resources.Load<Sprite>(FillIconPath);
            // Creates exactly MaxRating stars, all empty; GetIcon depends on them being the first
            // children, in creation order.
            for (var i = 0; i < MaxRating; i++)
            {
                var icon = UIRect.Create<UIImage>(transform);
                icon.Sprite = baseSprite;
                icon.Color = baseColor;
                icon.Size = IconSize;
            }
        }

        public void SetRating(int rating)
        {
            // Integer division by 20, then a clamp to 1–5. A score of 73 gives 3 filled stars, 0
            // or 19 still gives 1, and 100 or more gives 5.
            rating /= 20; // Repackage rating in range of 1-5
            rating = Math.Max(rating, MinRating);
            rating = Math.Min(rating, MaxRating);
            for (var i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                // Stars below the rating index are filled and the rest are reset to base, so a
                // lower rating clears stars filled earlier.
                icon.Sprite = i < rating ? fillSprite : baseSprite;
                icon.Color = i < rating ? fillColor : baseColor;
            }
        }

        public void TrimSize()
        {
            Height = IconSize.y;
            // Fits the row exactly: five icons plus four gaps. With 16-pixel icons and spacing 4
            // the result is 96 by 16.
            Width = IconSize.x * MaxRating + Spacing * (MaxRating - 1);
        }

        private void UpdateIconSize()
        {
            for (var i = 0; i < MaxRating; i++)
            {
                GetIcon(i).Size = IconSize;
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var left = 0f;
            for (var i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                icon.Left = left;
                // Each star starts at the previous star's right edge plus Spacing, so stars of
                // different widths still line up.
                left = icon.Right + Spacing;
            }
        }

        private void SetColors()
        {
            for (var i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);

                // Picks the color by comparing sprites, so the fill state set by SetRating is read
                // back from the icon itself.
                icon.Color = icon.Sprite == baseSprite ? BaseColor : FillColor;
            }
        }

        protected UIImage GetIcon(int index)
        {
            // Depends on the child at this index carrying a UIImage; any child inserted before the
            // stars would shift every index.
            return transform.GetChild(index).GetComponent<UIImage>();
        }
    }
}
