using PeldaRia.UI.Util;
using System;
using UnityEngine;

namespace Sydenor.UI.Common {
    public static class UIUtils {
        /// <summary>
        /// Phones use a smaller reference height, so the same screen gives a larger scale.
        /// </summary>
        public static float DefaultHeight => Platform.IsPhone ? 576 : 768;

        /// <summary>
        /// should only be used for outdimensioning of mobiles (adapting zoom to phone screen dimensions while actual resolution for ui is larger)
        /// </summary>
        public static float GetScale(float globalUIScale) => Screen.height / DefaultHeight * globalUIScale;

        /// <summary>
        /// Left safe-area offset as a fraction of screen width; always 0 on non-mobile platforms.
        /// </summary>
        public static float GetRelativeNotchOffset() =>
            Platform.IsMobile ? UnityEngine.Device.Screen.safeArea.position.x / Platform.ScreenResolution.x : 0f;

        /// <summary>
        /// Left safe-area inset in UI units at the reference height (0 where there is no cutout on the left).
        /// </summary>
        public static float GetSafeLeftOffset() =>
            ScreenSystem.SafeAreaHelper.GetRelativeLeftOffset() * DefaultHeight * Screen.width / Screen.height;


        public static void OpenUrl(string url) => Application.OpenURL(url);

        public static void OpenUrl(Uri url) => Application.OpenURL(url.ToString());

        /// <summary>
        /// Smallest rectangle containing both inputs.
        /// </summary>
        public static Rect Encompass(Rect a, Rect b) {
            float xMin = Mathf.Min(a.xMin, b.xMin);
            float yMin = Mathf.Min(a.yMin, b.yMin);
            float xMax = Mathf.Max(a.xMax, b.xMax);
            float yMax = Mathf.Max(a.yMax, b.yMax);

            return new(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        /// <summary>
        /// A texture from encoded image bytes (PNG, JPEG); null when the bytes are no image.
        /// </summary>
        public static Texture2D CreateTexture(byte[] data, bool readable = false) {
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            return data != null && texture.LoadImage(data, !readable) ? texture : null;
        }

        public static Sprite CreateSprite(byte[] data, Vector4 border = default) {
            var texture = CreateTexture(data);
            return texture == null ? null : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, border);
        }

        /// <summary>
        /// A sliced sprite of a rounded rectangle outline; the radii are (top left, top right, bottom
        /// right, bottom left).
        /// </summary>
        public static Sprite CreateSprite(Vector4 radius, float borderWidth) => CreateSprite(radius, CreateTexture2D, borderWidth);

        public static Sprite CreateSprite(Vector4 radius, Func<int, int, Vector4, float, bool, Texture2D> createTexture, float borderWidth) {
            float left = Mathf.Max(radius.x, radius.w, borderWidth), right = Mathf.Max(radius.y, radius.z, borderWidth);
            float top = Mathf.Max(radius.x, radius.y, borderWidth), bottom = Mathf.Max(radius.w, radius.z, borderWidth);
            int width = Mathf.CeilToInt(left + right) + 1, height = Mathf.CeilToInt(top + bottom) + 1;
            var texture = createTexture(width, height, radius, borderWidth, false);
            return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100, 0,
                SpriteMeshType.FullRect, new Vector4(left, bottom, right, top));
        }

        public static Sprite CreateSprite(int width, int height, Vector4 radius, float borderWidth) =>
            Sprite.Create(CreateTexture2D(width, height, radius, borderWidth), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));

        /// <summary>
        /// A white rounded rectangle with alpha coverage; a zero border width fills the shape.
        /// </summary>
        public static Texture2D CreateTexture2D(int width, int height, Vector4 radius, float borderWidth = 0, bool readable = false) {
            if (borderWidth == 0)
                borderWidth = Mathf.Min(width, height) / 2f;
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            var colors = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    colors[y * width + x] = new Color32(255, 255, 255, (byte)(255 * GetIntensity(x, y, width, height, radius, borderWidth)));
            texture.SetPixels32(colors);
            texture.Apply(false, !readable);
            return texture;
        }

        /// <summary>
        /// Coverage (0..1) of pixel (x, y) by the band of the given width inside the outline of a
        /// rounded rectangle; y counts from the bottom.
        /// </summary>
        public static float GetIntensity(int x, int y, int width, int height, Vector4 radius, float borderWidth) {
            float px = x + 0.5f, py = y + 0.5f;
            bool isLeft = px < width / 2f, isTop = py > height / 2f;
            float r = isTop ? (isLeft ? radius.x : radius.y) : (isLeft ? radius.w : radius.z);
            float cx = isLeft ? r : width - r, cy = isTop ? height - r : r;
            float distance;
            if (r > 0 && (isLeft ? px < cx : px > cx) && (isTop ? py > cy : py < cy))
                distance = r - Vector2.Distance(new Vector2(px, py), new Vector2(cx, cy));
            else
                distance = Mathf.Min(Mathf.Min(px, width - px), Mathf.Min(py, height - py));
            return Mathf.Clamp01(distance + 0.5f) * Mathf.Clamp01(borderWidth - distance + 0.5f);
        }
    }
}
