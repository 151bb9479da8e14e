/*
 * Resamples a Texture2D into a new RGBA32 texture of the requested size, then smooths it with
 * separable box blurs; each pass runs horizontally and then vertically over the same buffer.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Utils
{
    /// <summary>
    /// Blurred copies of textures for tile and detail backgrounds.
    /// </summary>
    public static class TextureBlur
    {
        /// <summary>
        /// The source scaled to the given size, then blurred with three box passes of the given
        /// radius in pixels each way (close to a gaussian).
        /// </summary>
        public static Texture2D GetBlurredTexture(Texture image, Vector2Int size, float blurAmount)
        {
            var source = image as Texture2D;
            // Sizes below 1 are raised to 1, so the buffer is never empty.
            int width = Mathf.Max(1, size.x), height = Mathf.Max(1, size.y);
            var pixels = new Color[width * height];
            // Anything that is not a Texture2D leaves the buffer at default Color values, all
            // zero, so the result is transparent black.
            if (source != null)
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        pixels[y * width + x] = source.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);

            // Rounded to whole pixels; an amount below 0.5 gives radius 0, which skips blurring
            // entirely.
            int radius = Mathf.RoundToInt(blurAmount);
            for (int pass = 0; pass < 3 && radius > 0; pass++)
            {
                pixels = BoxBlur(pixels, width, height, radius, 1, 0);
                pixels = BoxBlur(pixels, width, height, radius, 0, 1);
            }

            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        private static Color[] BoxBlur(Color[] pixels, int width, int height, int radius, int dx, int dy)
        {
            var result = new Color[pixels.Length];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color sum = Color.clear;
                    for (int k = -radius; k <= radius; k++)
                    {
                        // Samples past the border are clamped to the edge pixel, which weights
                        // edge pixels more heavily.
                        int sx = Mathf.Clamp(x + k * dx, 0, width - 1), sy = Mathf.Clamp(y + k * dy, 0, height - 1);
                        sum += pixels[sy * width + sx];
                    }
                    // Averages the 2r+1 samples; radius 2 divides a sum of 5 colours by 5.
                    result[y * width + x] = sum / (2 * radius + 1);
                }
            return result;
        }
    }
}
