/*
 * A slider whose background is painted with a color gradient and whose value maps to a color
 * sampled from that gradient. SetGradient and SetColors store key colors and positions and flag
 * the background for rebuilding. Size changes also set the flag, and the rebuild runs in Update or
 * through UpdateBackgroundTextureIfNeeded. The rebuild fills sliderColors, reversed for
 * right-to-left or top-to-bottom directions, and ColorValue reads and writes the value through
 * indices into that array. SetGradient yields a 256-entry ramp, while SetColors yields one entry
 * per color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Utils;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class UIColorSlider : UISlider
    {
        protected Color[] sliderKeyColors = { Color.red, Color.green, Color.blue };
        private float[] sliderKeyColorsPositions = { 0, 0.5f, 1 };
        protected const int GradientMaxColorCount = 256;
        /// <summary>
        /// Filled only by UpdateBackgroundTexture, so ColorValue needs a rebuild to have run first.
        /// </summary>
        protected Color[] sliderColors;
        protected bool useGradientPositions;
        private bool needsUpdateBackgroundTexture;

        protected bool Reverse => Direction is Slider.Direction.RightToLeft or Slider.Direction.TopToBottom;

        /// <summary>
        /// Half the handle as a fraction of the slide area, for example a 20 handle in a 200 slide
        /// area gives 0.05. The end colors are held across this margin so that the handle's centre
        /// at each end shows the end color.
        /// </summary>
        protected virtual float SliderMargins => HandleSize * 0.5f / HandleSlideAreaLength;

        public Action<Color> ColorChanged { get; set; }

        /// <summary>
        /// The size along the slider's direction.
        /// </summary>
        public float Length
        {
            get => Horizontal ? Width : Height;
            set
            {
                if (Horizontal)
                    Width = value;
                else
                    Height = value;
            }
        }

        protected float HandleSlideAreaLength => Horizontal ? HandleSlideArea.Width : HandleSlideArea.Height;

        public Color ColorValue
        {
            get
            {
                // With 256 colors, Value 0.5 gives index 128. Value 1 gives 256, which is clamped
                // to 255.
                var colorValueIndex = Mathf.FloorToInt(sliderColors.Length * (Reverse ? 1 - Value : Value));
                return sliderColors[Math.Min(colorValueIndex, sliderColors.Length - 1)];
            }
            set
            {
                var index = ColorUtils.IndexOfClosest(sliderColors, value);
                if (index > -1)
                {
                    // Maps the first entry to 0 and the last to 1, for example index 51 of 256
                    // gives 0.2. Reverse mirrors the getter, which reads the reversed array at 1 -
                    // Value.
                    Value = (float)index / (sliderColors.Length - 1);
                    if (Reverse)
                        Value = 1 - Value;
                }
            }
        }

        /// <summary>
        /// Sets the gradient of color slider.
        /// </summary>
        /// <param name="keyColors">Colors used in key gradient, minimum length of this array has to be 2.</param>
        /// <param name="keyColorsPositions">Positions of keyColors, from 0 to 1. By default the colors are evenly spread across the gradient.</param>
        public void SetGradient(Color[] keyColors, float[] keyColorsPositions = null)
        {
            if (keyColors.Length < 2)
                throw new ArgumentOutOfRangeException(nameof(keyColors), keyColors.Length, "Minimum length of keyColors argument is 2!");

            if (keyColorsPositions != null && keyColors.Length != keyColorsPositions.Length)
                throw new ArgumentException(
                    $"Length of {nameof(keyColors)}:{keyColors.Length}, doesn't match length of {nameof(keyColorsPositions)}:{keyColorsPositions.Length}, length of these arrays must be the same!");

            // Selects the 256-entry smooth ramp instead of one entry per key color.
            useGradientPositions = true;
            sliderKeyColors = keyColors;
            if (keyColorsPositions == null)
                keyColorsPositions = Graphics2DUtils.GetUniformGradientLocations(keyColors.Length);
            sliderKeyColorsPositions = keyColorsPositions;
            needsUpdateBackgroundTexture = true;
        }

        /// <summary>
        /// Set individual colors of a color slider.
        /// </summary>
        public void SetColors(params Color[] colors)
        {
            useGradientPositions = false;
            sliderKeyColors = colors;
            sliderKeyColorsPositions = Graphics2DUtils.GetUniformGradientLocations(colors.Length);
            needsUpdateBackgroundTexture = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The fill is hidden because the gradient background already shows the whole range.
            Fill.Active = false;
        }

        protected override UIView CreateHandle()
        {
            var handle = base.CreateHandle();
            handle.BackgroundColor = Color.white;
            handle.AddComponent<MouseOverPointer>();
            return handle;
        }

        protected override void Update()
        {
            base.Update();

            UpdateBackgroundTextureIfNeeded();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            UpdateHandleSize();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            needsUpdateBackgroundTexture = true;
        }

        public void UpdateBackgroundTextureIfNeeded()
        {
            if (needsUpdateBackgroundTexture)
                UpdateBackgroundTexture();
        }

        protected virtual void UpdateHandleSize()
        {
            Handle.SetCornerRadius(HandleSize * 0.5f);
        }

        protected virtual void UpdateBackgroundTexture()
        {
            needsUpdateBackgroundTexture = false;

            // The layout has not given the slide area a size yet. The flag is cleared anyway, and
            // the next dimension change sets it again.
            if (HandleSlideAreaLength == 0)
                return;

            // keyColors, except first and last are duplicated:
            List<Color> keyColorsAddedFirstAndLast = new() { sliderKeyColors.First() };
            keyColorsAddedFirstAndLast.AddRange(sliderKeyColors);
            keyColorsAddedFirstAndLast.Add(sliderKeyColors.Last());

            // keyColorsPositions + added 0,1 + adjustments for slider margins:
            List<float> keyColorsPositionsAddedFirstAndLast = new() { 0 };
            keyColorsPositionsAddedFirstAndLast.AddRange(sliderKeyColorsPositions);
            keyColorsPositionsAddedFirstAndLast.Add(1);
            // The duplicated end colors are moved inward to the margins, overriding the given
            // first and last positions. For example, keys at 0, 0.5 and 1 with a margin of 0.05
            // become 0, 0.05, 0.5, 0.95 and 1.
            keyColorsPositionsAddedFirstAndLast[1] = SliderMargins;
            keyColorsPositionsAddedFirstAndLast[^2] = 1 - SliderMargins;

            sliderColors = Graphics2DUtils.CreateLinearGradientPixels(
                useGradientPositions ? GradientMaxColorCount : sliderKeyColors.Length,
                keyColorsAddedFirstAndLast.ToArray(),
                keyColorsPositionsAddedFirstAndLast.ToArray());

            // Reversing the array lets index 0 stay at the left or bottom pixel in every
            // direction.
            if (Reverse)
                Array.Reverse(sliderColors);

            var adjustedBackgroundThickness = BackgroundThickness * 0.5f;
            Texture2D texture = UIUtils.CreateTexture2D((int)Mathf.Ceil(Background.Width), (int)Mathf.Ceil(Background.Height), adjustedBackgroundThickness * Vector4.one);

            Color[] pixels = texture.GetPixels();
            var width = texture.width;
            var height = texture.height;

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var i = y * width + x;
                    // Scales the pixel coordinate to a gradient index. With width 100 and 256
                    // colors, x 50 gives 128 and x 99 gives 253, so the index stays below the
                    // count.
                    var gradientIndex = (Horizontal ? x : y) * (useGradientPositions ? GradientMaxColorCount : sliderKeyColors.Length) / (Horizontal ? width : height);
                    // Keeps the template texture's alpha, so only the color changes and the
                    // texture's shape is preserved.
                    pixels[i] = new Color(sliderColors[gradientIndex].r, sliderColors[gradientIndex].g, sliderColors[gradientIndex].b, pixels[i].a);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();

            // Destroy the old texture, but ONLY if it's not a shared, cached texture:
            Sprite oldSprite = Background.BackgroundSprite;
            if (oldSprite != null && oldSprite.texture != null && oldSprite.texture.GetInstanceID() < 0)
                Destroy(oldSprite.texture);

            // The new sprite replaces the background after the old texture has been handled.
            Background.BackgroundSprite = texture.CreateSprite();
        }
    }
}
