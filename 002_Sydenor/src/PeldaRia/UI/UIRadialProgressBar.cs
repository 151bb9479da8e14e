/*
 * Stacks two lazily created child images, a background and a radial fill, and sizes both to this
 * view on layout. Value is stored only as the fill image's fill amount, with no field of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A ring filled clockwise from the top by Value, from 0 to 1, over an optional background image.
    /// </summary>
    public class UIRadialProgressBar : UIView
    {
        private UIImage backgroundImage;
        private UIImage fillImage;

        private UIImage BackgroundImage => backgroundImage != null ? backgroundImage : backgroundImage = Create<UIImage>(transform, "background");

        private UIImage FillImage
        {
            get
            {
                // On first access the image is set up as a 360° radial fill starting empty, so
                // Value reads 0 before it is ever set.
                if (fillImage == null)
                {
                    fillImage = Create<UIImage>(transform, "fill");
                    fillImage.ImageType = Image.Type.Filled;
                    fillImage.FillMethod = Image.FillMethod.Radial360;
                    fillImage.FillOrigin = (int)Image.Origin360.Top;
                    fillImage.FillClockwise = true;
                    fillImage.FillAmount = 0f;
                }

                return fillImage;
            }
        }

        public float Value
        {
            get => FillImage.FillAmount;
            set => FillImage.FillAmount = Mathf.Clamp01(value);
        }

        public void SetGraphics(Sprite fill, Sprite background, Color fillColor, Color backgroundColor)
        {
            BackgroundImage.Sprite = background;
            BackgroundImage.Color = backgroundColor;
            // A null background sprite deactivates the background image instead of showing a plain
            // colour.
            BackgroundImage.Active = background != null;
            FillImage.Sprite = fill;
            FillImage.Color = fillColor;
            // The fill may have been created before the background through Value. Moving it last
            // keeps it drawn on top.
            FillImage.SetAsLastSibling();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            BackgroundImage.Position = Vector2.zero;
            BackgroundImage.Size = Size;
            FillImage.Position = Vector2.zero;
            FillImage.Size = Size;
        }
    }
}
