using PeldaRia.Logging;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Sys.GraphicQuality
{
    public static class GraphicsQualityUtils
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        ///     What is calculated and returned is the actual resolution that we want our video player to be, e.g. 720p. We are
        ///     calculating the height because we come from the width. The video resolution must be with the same aspect ratio as
        ///     the display's aspect ratio. We will be stretching a frame with a 16:9(for example) aspect ratio inside a frame
        ///     with a 4:3 (for example) aspect ratio. So while we return a Vector2Int for convenience, this is not the actual
        ///     "resolution" of the screen. We will make the frame we calculate smaller if needed to fit within the device's
        ///     resolution.
        /// </summary>
        public static Vector2Int GetScreenResolutionFromWidth(int width, bool forceLargeResolution, out string reason)
        {
            var nativeResolution = Platform.NativeScreenResolution;
            var nativeResolutionInt = new Vector2Int((int) nativeResolution.x, (int) nativeResolution.y);

            // A zero in either component would make the aspect ratio divide by zero, so fall back
            // to the current screen resolution instead.
            if (nativeResolutionInt.x == 0 || nativeResolutionInt.y == 0)
            {
                // this shouldn't ever really happen but just as a safeguard, use the current aspect ratio.
                var currentResolution = Platform.ScreenResolution;
                // Dividing width by height gives the aspect ratio as a float only if the
                // resolution components are floats; the result rounds the height, e.g. width 1280
                // at aspect 1.6 gives 800.
                var currentAspect = currentResolution.x / currentResolution.y; //width/height

                Log.Warn("Unknown native display resolution, using current aspect ratio ({CurrentScreenRes})", currentResolution);
                reason = "unknown native display resolution, using current aspect";
                return new Vector2Int(width, Mathf.RoundToInt(width / currentAspect));
            }

            // Without forcing, a request wider than the display returns the native resolution
            // itself, ignoring the requested width.
            if (!forceLargeResolution && width > nativeResolutionInt.x)
            {
                reason = $"requested width({width}) is larger than display width ({nativeResolutionInt.x})";
                return nativeResolutionInt;
            }

            // Cast to float before dividing so integer division does not truncate the ratio, e.g.
            // 2560x1600 gives 1.6 instead of 1.
            var displayAspect = (float) nativeResolutionInt.x / nativeResolutionInt.y; //width/height.
            // Height follows the display aspect, not the video's, e.g. width 1280 on a 1920x1080
            // display gives 1280 / 1.777... = 720.
            var height = Mathf.RoundToInt(width / displayAspect);

            reason = "standard aspect calculation for height";
            return new Vector2Int(width, height);
        }
    }
}
