/*
 * Holds the quality level constants 0 to 5 and computes a render resolution for a requested width.
 * The computed resolution keeps the display's aspect ratio and, unless forced, never exceeds the
 * display width. A separate routine writes display, screen, native resolution and safe area
 * details to the log for diagnostics.
 */
using PeldaRia.UI.Util;
using PeldaRia.Logging;
using UnityEngine;
using NLog;

namespace Sydenor.UI.Sys.GraphicQuality
{
    public static class GraphicsQuality
    {
        public const int VeryLow = 0;
        public const int Low = 1;
        public const int Normal = 2;
        public const int High = 3;
        public const int VeryHigh = 4;
        public const int Auto = 5;

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// The reason output is set on every return path to a short text naming which of the three
        /// branches produced the size.
        /// </summary>
        public static Vector2Int GetScreenResolutionFromWidth(int width, bool forceLargeResolution, out string reason)
        {
            Vector2 nativResolution = global::PeldaRia.UI.Util.Platform.NativeScreenResolution;
            Vector2Int nativeXY = new Vector2Int((int)nativResolution.x, (int)nativResolution.y);

            // A zero native dimension is treated as unknown. The requested width is then kept, and
            // the height comes from the current window's aspect ratio, so width 1280 on a 1600x900
            // window gives 1280x720.
            if (nativeXY.x == 0 || nativeXY.y == 0)
            {
                Vector2 currentWindowsScreen = global::PeldaRia.UI.Util.Platform.ScreenResolution;
                float ratio = currentWindowsScreen.x / currentWindowsScreen.y;
                Log.Warn($"Unknown native display resolution, using current aspect ratio ({currentWindowsScreen}).");
                reason = $"unknown native display resolution, using current aspect";

                return new Vector2Int(width, Mathf.RoundToInt(width / ratio));
            }

            // Without forceLargeResolution a width wider than the display is not honoured, and the
            // native size is returned as is. For example, 2560 requested on a 1920x1080 display
            // gives 1920x1080.
            if (!forceLargeResolution && width > nativeXY.x)
            {
                reason = $"requested width({width}) is larger than display width ({nativeXY.x})";
                return nativeXY;
            }

            // Float division keeps the fractional ratio. With a 1920x1080 display and width 1280
            // the ratio is 1.777…, so the height is 720.
            float aspectRatio = nativeXY.x / (float)nativeXY.y;
            int height = Mathf.RoundToInt(width / aspectRatio);
            reason = $"standard aspect calculation for height";
            return new Vector2Int(width, height);
        }

        /// <summary>
        /// Writes per-display system and rendering sizes, the monitor layout on desktop, Screen and
        /// current resolution sizes, the native resolution and the safe area to the log. It changes
        /// no state.
        /// </summary>
        static void LogScreenInfo()
        {
            // Multiple displays
            for (int i = 0; i < Display.displays.Length; i++)
            {
                Display display = Display.displays[i];
                Log.Info($"Display {i}, display.systemWidth: {display.systemWidth}, display.systemHeight:{display.systemHeight}, display.renderingWidth: {display.renderingWidth}, display.renderingHeight: {display.renderingHeight}");
            }

            // Multiple display.
            if (global::PeldaRia.UI.Util.Platform.IsDesktop)
            {
                var monitors = new System.Collections.Generic.List<DisplayInfo>();
                Screen.GetDisplayLayout(monitors);
                for (int i = 0; i < monitors.Count; i++)
                {
                    DisplayInfo displayInfo = monitors[i];
                    Log.Info($"Display info {i}, name: {displayInfo.name}, displayInfo.width: {displayInfo.width}, displayInfo.height:{displayInfo.height}");
                }
            }

            Log.Info($"Screen.width: {Screen.width}, Screen.height: {Screen.height}, Screen.currentResolution.width: {Screen.currentResolution.width}, Screen.currentResolution.height: {Screen.currentResolution.height}");

            // Access native screen resolution
            Vector2 nativResolution = global::PeldaRia.UI.Util.Platform.NativeScreenResolution;
            Log.Info($"GetDisplaySize(): {nativResolution.x} x {nativResolution.y}");

            // Access safe area
            Log.Info($"SafeArea: {(global::PeldaRia.UI.Util.Platform.SafeArea)}");
        }
    }
}
