/*
 * Classifies the running device into a platform bucket and names the two scaling strategies;
 * ScalingConstants tables are keyed by these enums.
 */
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Common.ScreenSystem
{
    public static class ScalingUtils
    {
        public enum ScalingPlatformType
        {
            Phone,
            Tablet,
            SmallPC,
            BigPC,
            TV
        }

        public enum ScalingStrategy
        {
            DPI,
            Expand
        }

        /// <summary>
        /// Checks run in a fixed order (TV, phone, tablet, big desktop), so the first match wins.
        /// Any device matching none of them is treated as SmallPC.
        /// </summary>
        public static ScalingPlatformType GetScalingPlatform()
        {
            if (Platform.IsTvOs)
            {
                return ScalingPlatformType.TV;
            }

            if (Platform.IsPhone)
            {
                return ScalingPlatformType.Phone;
            }

            if (Platform.IsTablet)
            {
                return ScalingPlatformType.Tablet;
            }

            if (Platform.IsBigDesktop)
            {
                return ScalingPlatformType.BigPC;
            }

            //default case
            return ScalingPlatformType.SmallPC;
        }
    }
}
