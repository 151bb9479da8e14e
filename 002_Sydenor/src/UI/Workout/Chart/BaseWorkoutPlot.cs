/*
 * Base plot image that subclasses draw into, with a helper that makes point-filtered, clamped RGBA
 * textures, optionally cleared to transparent.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class BaseWorkoutPlot : UIRawImage
    {
        /// <summary>
        /// Fraction of the plot height kept empty at the top; BaseWorkoutChart subtracts it when
        /// sizing the Y axis.
        /// </summary>
        public virtual float GetUpperInset()
        {
            return 0f;
        }

        protected static Texture2D CreateTexture(int width, int height, bool transparent)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Point
            };

            if (transparent)
            {
                ClearTexture(texture);
            }

            return texture;
        }

        private static void ClearTexture(Texture2D texture)
        {
            var width = texture.width;
            var height = texture.height;
            // A new Color32 array is all zeros, i.e. fully transparent black; Apply uploads the
            // pixels.
            var colorClear = new Color32[width * height];

            texture.SetPixels32(0, 0, width, height, colorClear);
            texture.Apply();
        }
    }
}
