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
            Platform.IsMobile ? Device.Screen.safeArea.position.x / Platform.ScreenResolution.x : 0f;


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
    }
}
