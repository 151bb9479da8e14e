/*
 * Draws a highlight frame around a navigated element using a sliced, white sprite generated at run
 * time and tinted by Color. The frame covers the target rect grown by Expansion on every side, and
 * its border is OutlineWidth plus Expansion wide. Sprites are cached in a static dictionary shared
 * by all instances and keyed by corner radius and Expansion. CreateTexture2D is handed to
 * UIUtils.CreateSprite as the pixel generator.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class NavigationHighlightView : UIImage
    {
        /// <summary>
        /// Initialize builds the sprite with the value this property holds at that moment. A later
        /// change affects AlignWithRect at once, but reaches the sprite only on the next
        /// SetBordersWithRadius call.
        /// </summary>
        public float Expansion { get; set; } = 10;

        private const float OutlineWidth = 3;
        private static readonly Dictionary<(Vector4, float), Sprite> SpriteCache = new Dictionary<(Vector4, float), Sprite>();

        protected override void Initialize()
        {
            base.Initialize();

            // Turning off raycasting stops the frame from catching pointer events meant for the
            // element beneath it.
            ImageComponent.raycastTarget = false;
            ImageComponent.type = Image.Type.Sliced;
            SetBordersWithRadius(Vector4.zero);
            SetColors(UINavigation.DefaultBaseColor);
        }

        public void AlignWithRect(Rect rect)
        {
            // Example: a rect at (100, 50) with size (200, 40) and Expansion 10 gives position
            // (90, 40) and size (220, 60).
            Position = rect.position + -Vector2.one * Expansion;
            Size = rect.size + Vector2.one * (Expansion * 2);

            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
        }

        public void SetBordersWithRadius(Vector4 cornerRadius)
        {
            ImageComponent.sprite = GetSprites(cornerRadius);
        }

        public void SetColors(Color baseColor)
        {
            Color = baseColor;
        }

        private Sprite GetSprites(Vector4 cornerRadius)
        {
            // Expansion is part of the key because the border width and texture both depend on it.
            if (!SpriteCache.ContainsKey((cornerRadius, Expansion)))
                SpriteCache.Add((cornerRadius, Expansion), CreateBorder(cornerRadius, OutlineWidth + Expansion));
            return SpriteCache[(cornerRadius, Expansion)];
        }

        private Sprite CreateBorder(Vector4 cornerRadius, float borderWidth)
        {
            // k holds the sign of each corner radius. Zero corners therefore stay square, while
            // nonzero corners grow by half the border width. Example: radius (8, 0, 8, 0) with
            // border 13 becomes (14.5, 0, 14.5, 0).
            var k = new Vector4(System.Math.Sign(cornerRadius.x), System.Math.Sign(cornerRadius.y), System.Math.Sign(cornerRadius.z), System.Math.Sign(cornerRadius.w));

            return UIUtils.CreateSprite(cornerRadius + k * borderWidth / 2, CreateTexture2D, borderWidth);
        }

        Texture2D CreateTexture2D(int width, int height, Vector4 radius, float borderWidth = 0, bool readable = false)
        {
            var rmin = Mathf.Min(width, height);
            // A zero border width means half of the smaller texture dimension.
            if (borderWidth == 0)
                borderWidth = rmin / 2f;

            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };

            var colors = texture.GetPixels32();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var i = y * width + x;
                    // The two intensity samples use the inner width (border minus Expansion) and
                    // the full border width. Alpha averages the first with half of the second, so
                    // values of 1 and 1 give 0.75, which is 191.
                    var t1r = UIUtils.GetIntensity(x, y, width, height, radius, borderWidth - Expansion);
                    var t2r = UIUtils.GetIntensity(x, y, width, height, radius, borderWidth);
                    var ar = (t1r + t2r * .5f) * .5f;
                    colors[i] = new Color32(255, 255, 255, (byte)(255 * ar));

                }
            }

            texture.SetPixels32(colors);
            // Passing true as the second argument drops the CPU-side pixel copy, so the texture
            // can no longer be read back.
            texture.Apply(false, true);
            return texture;
        }
    }
}
