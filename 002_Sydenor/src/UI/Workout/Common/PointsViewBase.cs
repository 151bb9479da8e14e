/*
 * Base view that shows a number next to an icon whose sprite path each subclass supplies;
 * subclasses can also override the label colour. SetStyle picks the font and icon size, and
 * SetIconLocation puts the icon on the left or right. TrimSize sizes the view to the label, gap
 * and icon, and LayoutChildren then places them. AnimateChange counts the shown number from the
 * current amount to a new one: Update writes the animation's value through Set each frame until
 * the completion callback sets the final amount.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Workout.Common
{
    public abstract class PointsViewBase : UIRect
    {
        public enum StyleType
        {
            Normal,
            Small,
            Medium,
            Tiny
        }

        public enum IconLocation
        {
            Left,
            Right
        }

        private const int NormalFontSize = 20;
        private const int SmallFontSize = 16;
        private const int MediumFontSize = 18;
        private const int TinyFontSize = 14;
        
        private const int NormalIconSize = 32;
        private const int MediumIconSize = 24;
        private const int SmallIconSize = 16;
        
        private const int DefaultSpace = 8;
        
        private UILabel pointsLabel;
        private UIImage coinImage;
        private FloatAnimation changeAmountAnimation;
        /// <summary>
        /// The last value passed to Set, used as the starting point of the next AnimateChange;
        /// SetExperienceRange leaves it unchanged.
        /// </summary>
        private int amount;
        private IconLocation iconLocation = IconLocation.Right;

        protected abstract string GetIconPath();

        public float Space { get; set; }
        public bool ShowSign { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            pointsLabel = LabelFactory.Design3.Create(transform, "pointsLabel", LabelStyles.Text20Bold, GetDefaultColor());
            pointsLabel.Alignment = TextAnchor.MiddleRight;
            pointsLabel.EnableWordWrapping = false;

            coinImage = UIRect.Create<UIImage>(transform);
            coinImage.name = "coinImage";
            coinImage.Sprite = Resources.Load<Sprite>(GetIconPath());
            coinImage.PreserveAspect = true;

            Space = DefaultSpace;
            SetStyle(StyleType.Normal);
        }

        protected virtual Color GetDefaultColor() => Colors.Design3.Text.Default;

        public void SetIconLocation(IconLocation location)
        {
            iconLocation = location;
            NeedsLayoutChildren = true;
        }

        public void SetStyle(StyleType style)
        {
            pointsLabel.FontSize = GetFontSize(style);

            var iconSize = GetIconSize(style);
            coinImage.Size = new Vector2(iconSize, iconSize);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Changes only the text; the view keeps its size until TrimSize is called.
        /// </summary>
        public void Set(int amount)
        {
            this.amount = amount;
            pointsLabel.Text = FormatPoints(amount);
        }

        protected override void Update()
        {
            base.Update(); 
            if (changeAmountAnimation != null)
            {
                // The value is truncated to an int. Because Set also updates amount, starting a
                // new AnimateChange mid-animation begins from the number on screen.
                Set((int) (float) changeAmountAnimation.GetValue());
            }
        }

        public void AnimateChange(int newAmount)
        {
            // Replaces any running animation. Its completion callback clears the field so Update
            // stops, then shows the exact newAmount.
            changeAmountAnimation = new FloatAnimation(amount, newAmount, 1, () =>
            {
                changeAmountAnimation = null;
                Set(newAmount);
            });
        }

        public void SetExperienceRange(int rangeFrom, int rangeTo)
        {
            pointsLabel.Text = FormatPoints(rangeFrom) + " - " + FormatPoints(rangeTo);
        }

        public void SetColor(Color color)
        {
            pointsLabel.Color = color;
        }

        public void TrimSize()
        {
            pointsLabel.TrimSize();
            
            // A 40-wide label, the default spacing of 8 and a 32-wide icon give width 80. Height
            // is the taller of the label and the icon.
            var width = pointsLabel.Width + Space + coinImage.Width;
            var height = Mathf.Max(pointsLabel.Height, coinImage.Height);
            Size = new Vector2(width, height);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Label and icon are both centred on the view's middle row, and whichever comes first
            // starts at x = 0.
            if (iconLocation == IconLocation.Right)
            {
                pointsLabel.Left = 0;
                pointsLabel.CenterY = Height / 2;

                coinImage.Left = pointsLabel.Right + Space;
                coinImage.CenterY = pointsLabel.CenterY;
            }
            else
            {
                coinImage.Left = 0;
                coinImage.CenterY = Height / 2;

                pointsLabel.Left = coinImage.Right + Space;
                pointsLabel.CenterY = coinImage.CenterY;
            }
        }

        private static int GetFontSize(StyleType style)
        {
            return   style switch
            {
                StyleType.Normal => NormalFontSize,
                StyleType.Small => SmallFontSize,
                StyleType.Medium => MediumFontSize,
                StyleType.Tiny => TinyFontSize,
                _ => NormalFontSize
            };
        }
        
        /// <summary>
        /// Tiny shares Small's 16-pixel icon while keeping its own smaller font.
        /// </summary>
        private static int GetIconSize(StyleType style)
        {
            return   style switch
            {
                StyleType.Normal => NormalIconSize,
                StyleType.Small => SmallIconSize,
                StyleType.Medium => MediumIconSize,
                StyleType.Tiny => SmallIconSize,
                _ => NormalIconSize
            };
        }

        private string FormatPoints(int value)
        {
            // ShowSign only adds a leading "+"; the number itself is formatted by
            // CareerHelper.FormatExperience.
            return (ShowSign ? "+" : string.Empty) + CareerHelper.FormatExperience(value);
        }
    }
}
