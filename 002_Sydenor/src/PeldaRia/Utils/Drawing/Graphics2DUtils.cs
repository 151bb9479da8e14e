using System;
using PeldaRia.UI.Animations;
using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    /// <summary>
    /// Gradients as pixels and textures. Colours stand at their locations from 0 to 1 (evenly spread
    /// when none are given) and blend linearly between them.
    /// </summary>
    public static class Graphics2DUtils
    {
        public static Sprite CreateSprite(this Texture2D texture) =>
            Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

        public static float[] GetUniformGradientLocations(int count)
        {
            var locations = new float[count];
            for (var i = 0; i < count; i++)
            {
                locations[i] = count == 1 ? 0 : (float)i / (count - 1);
            }
            return locations;
        }

        public static Color GetLinearGradientColor(Color[] colors, float[] locations, float t)
        {
            locations ??= GetUniformGradientLocations(colors.Length);
            if (t <= locations[0])
            {
                return colors[0];
            }
            for (var i = 1; i < colors.Length; i++)
            {
                if (t <= locations[i])
                {
                    var span = locations[i] - locations[i - 1];
                    return Color.Lerp(colors[i - 1], colors[i], span <= 0 ? 1 : (t - locations[i - 1]) / span);
                }
            }
            return colors[colors.Length - 1];
        }

        /// <summary>
        /// count pixels running from the first colour to the last.
        /// </summary>
        public static Color[] CreateLinearGradientPixels(int count, Color[] colors, float[] locations = null)
        {
            var pixels = new Color[count];
            for (var i = 0; i < count; i++)
            {
                pixels[i] = GetLinearGradientColor(colors, locations, count == 1 ? 0 : (float)i / (count - 1));
            }
            return pixels;
        }

        /// <summary>
        /// count pixels from one colour to the other, spaced along the easing curve.
        /// </summary>
        public static Color[] GetEasedLinearGradient(int count, Color from, Color to, EasingFunction.Ease ease)
        {
            var pixels = new Color[count];
            for (var i = 0; i < count; i++)
            {
                pixels[i] = Color.Lerp(from, to, EasingFunction.Evaluate(ease, count == 1 ? 0 : (float)i / (count - 1)));
            }
            return pixels;
        }

        /// <summary>
        /// The first colour on the left.
        /// </summary>
        public static Texture2D CreateHorizontalLinearGradientTexture(int width, int height, Color[] colors, float[] locations = null) =>
            CreateLinearGradientTexture(width, height, new Vector2(0, 0), new Vector2(width - 1, 0), colors, locations);

        /// <summary>
        /// The first colour at the bottom row.
        /// </summary>
        public static Texture2D CreateVerticalLinearGradientTexture(int width, int height, Color[] colors, float[] locations = null) =>
            CreateLinearGradientTexture(width, height, new Vector2(0, 0), new Vector2(0, height - 1), colors, locations);

        /// <summary>
        /// The gradient runs from the start pixel to the end pixel; beyond them it keeps the end colours.
        /// </summary>
        public static Texture2D CreateLinearGradientTexture(int width, int height, Vector2 start, Vector2 end, Color[] colors, float[] locations = null)
        {
            var direction = end - start;
            var lengthSquared = Mathf.Max(direction.sqrMagnitude, 1e-6f);
            return CreateTexture(width, height, (x, y) => GetLinearGradientColor(colors, locations, Vector2.Dot(new Vector2(x, y) - start, direction) / lengthSquared));
        }

        /// <summary>
        /// A square texture of size pixels; the gradient runs outwards from startRadius to endRadius,
        /// in fractions of half the size.
        /// </summary>
        public static Texture2D CreateRadialGradientTexture(int size, Color[] colors, float[] locations, float startRadius, float endRadius)
        {
            var center = (size - 1) / 2f;
            var half = Mathf.Max(size / 2f, 1);
            var span = Mathf.Max(endRadius - startRadius, 1e-6f);
            return CreateTexture(size, size, (x, y) =>
                GetLinearGradientColor(colors, locations, (new Vector2(x - center, y - center).magnitude / half - startRadius) / span));
        }

        private static Texture2D CreateTexture(int width, int height, Func<int, int, Color> color)
        {
            var pixels = new Color[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    pixels[y * width + x] = color(x, y);
                }
            }
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
