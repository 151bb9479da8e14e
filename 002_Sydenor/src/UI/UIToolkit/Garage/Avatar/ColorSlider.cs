/*
 * A vertical 0–1 slider whose track shows a gradient through a part's available colors; moving it
 * picks the color at that position, shows it in a dot on the dragger and raises
 * SelectedColorChanged with the part. Set rebuilds a 212-sample lookup (sliderColors) and the
 * track texture, and moves to the sample closest to the given color. Until Set runs, value changes
 * raise nothing.
 */
using Sydenor.UI.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Avatar
{
    [UxmlElement]
    public partial class ColorSlider : Slider
    {
        public VisualElement NavigationElement => this.Q(null, "unity-slider__input");
        private const int Height = 212;
        private float[] sliderKeyColorsPositions = new float[]  { 0, 0.5f, 1 };
        private Color[] sliderKeyColors = new Color[] { Color.red,  Color.green, Color.blue };

        private Color[] sliderColors;
        private readonly VisualElement background;
        private readonly VisualElement colorDot;

        private AvatarPartItem currentPart;

        public Action<AvatarPartItem, Color> SelectedColorChanged;

        public ColorSlider()
        {
            direction = SliderDirection.Vertical;
            highValue = 1f;

            colorDot = new VisualElement();
            colorDot.EnableInClassList("colorDot", true);
            this.Q("unity-dragger").Add(colorDot);

            background = this.Q("unity-tracker");
            RegisterValueChangedCallback(ValueChanged);
        }
        
        private void ValueChanged(ChangeEvent<float> evt)
        {
            if (sliderColors is null || sliderColors.Length == 0) return;
            // Maps value to a sample index, clamping the top end: with 212 samples, 0.5 gives
            // floor(106) = 106 and 1.0 gives 212, clamped to 211.
            var color = sliderColors[Mathf.Min(Mathf.FloorToInt(sliderColors.Length * evt.newValue), sliderColors.Length - 1)];
            colorDot.style.backgroundColor = color;
            SelectedColorChanged?.Invoke(currentPart, color);
        }
        
        public void Set(AvatarPartItem part, Color selectedColor)
        {
            var tmpColors = part.AvailableColors.Colors.Select(ColorUtils.FromHex).ToArray();
            // A gradient needs at least two key colors; the throw happens before any state
            // changes.
            if (tmpColors.Length < 2)
            {
                throw new ArgumentOutOfRangeException("keyColors", tmpColors.Length, "Minimum length of keyColors argument is 2!");
            }

            currentPart = part;
            sliderKeyColors = tmpColors;
            sliderKeyColorsPositions = Graphics2DUtils.GetUniformGradientLocations(tmpColors.Length);

            UpdateBackgroundTexture();

            var index = ColorUtils.IndexOfClosest(sliderColors, selectedColor);
            // Inverse of the lookup: index 211 gives 1.0 and index 0 gives 0; a -1 result from
            // IndexOfClosest resets to 0.
            value = index > -1 ? index / (float) (sliderColors.Length - 1) : 0f;
        }

        private void UpdateBackgroundTexture()
        {
            // The first and last key colors are duplicated and, via positions[1] and
            // positions[^2], pinned to 0 and 1, so the gradient ends are solid; e.g. three keys at
            // {0, 0.5, 1} become five stops at {0, 0, 0.5, 1, 1}.
            var colors = new List<Color>() { sliderKeyColors[0] };
            colors.AddRange(sliderKeyColors);
            colors.Add(sliderKeyColors[^ 1]);
            
            var positions = new List<float>() { 0 };
            positions.AddRange(sliderKeyColorsPositions);
            positions.Add(1);
            
            positions[1] = 0;
            positions[^2] = 1;
            
            sliderColors = Graphics2DUtils.CreateLinearGradientPixels(Height, colors.ToArray(), positions.ToArray());
            // Reversed in place; ValueChanged, Set and the texture fill below all index this
            // reversed order.
            Array.Reverse(sliderColors);
            
            void CreateRoundedCorners(Color color, Texture2D texture)
            {
                var pixels = texture.GetPixels32();

                var width = texture.width;
                var height = texture.height;

                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var i = y * width + x;
                        // Scales the texture row to a sample index; with the texture built Height
                        // rows tall this is just y, and since GetPixels32 rows run bottom to top,
                        // sliderColors[0] lands on the bottom row.
                        var g = (y * Height) / height;
                        // Only the generated texture's alpha is kept, so its shape survives while
                        // its color comes from the gradient.
                        pixels[i] = new Color(sliderColors[g].r, sliderColors[g].g, sliderColors[g].b, pixels[i].a / 255f);
                    }
                }

                texture.SetPixels32(pixels);
                texture.Apply();
            }
            
            var texture = UIUtils.CreateTexture2D((int) Mathf.Ceil(20f), (int) Mathf.Ceil(Height), 10f * Vector4.one);
            CreateRoundedCorners(Color.red, texture);
            background.style.backgroundImage = new StyleBackground(texture);
        }
    }
}
