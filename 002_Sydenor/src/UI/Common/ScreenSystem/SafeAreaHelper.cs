/*
 * Reports how far the device safe area is inset from the left and right screen edges, as a
 * fraction of the screen width. Non-mobile platforms always report zero. On iOS each side is
 * reported only in the matching landscape orientation. BaseScreen uses the left value to work out
 * its layout offset.
 */
using Sydenor.UI.Common.Screens;
using UnityEngine;
using NLog;
using Sydenor.Backend.Common.ScreenSystem;
using PeldaRia.UI.Util;
using Screen = UnityEngine.Device.Screen;

namespace Sydenor.UI.Common.ScreenSystem
{
    public static class SafeAreaHelper
    {
        public static bool IsCutoutOnTheLeft => GetRelativeLeftOffset() > 0f;
        public static bool IsCutoutOnTheRight => GetRelativeRightOffset() > 0f;
        
        public static float GetRelativeLeftOffset()
        {
            if (!Platform.IsMobile)
            {
                return 0;
            }
            
            var safeArea = Screen.safeArea;
            var screenWidth = Screen.width;
            
            // On iOS, a left inset counts only when the device is in LandscapeLeft; any other
            // orientation gives 0.
            if(Platform.IsIos && Screen.orientation != ScreenOrientation.LandscapeLeft)
            {
                return 0;
            }
            
            // Example: a safe area starting at x = 88 on a screen 2400 px wide gives 88 / 2400 ≈
            // 0.037.
            return safeArea.x / screenWidth;
        }
        
        public static float GetRelativeRightOffset()
        {
            if (!Platform.IsMobile)
            {
                return 0;
            }
            
            var safeArea = Screen.safeArea;
            var screenWidth = Screen.width;
            
            // Mirrors the left case: on iOS a right inset counts only in LandscapeRight.
            if(Platform.IsIos && Screen.orientation != ScreenOrientation.LandscapeRight)
            {
                return 0;
            }
            
            // The gap between the safe area's right edge and the screen edge. Example: xMax 2312
            // on a 2400 px screen gives (2400 - 2312) / 2400 ≈ 0.037.
            return (screenWidth - safeArea.xMax) / screenWidth;
        }
    }
}
