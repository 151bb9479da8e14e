/*
 * Declares the platform, strategy and modifier enums that key the scaling tables, and maps the
 * running device to a platform type.
 */
using PeldaRia.UI.Util;

namespace Sydenor.UI.Common.Scaling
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

        public enum ScalingModifier
        {
            XS,
            S,
            M,
            L,
            XL
        }

        public static ScalingPlatformType GetScalingPlatform()
        {
            // Checks run in this order, so TV wins over phone or tablet, and any device that
            // matches none of them counts as SmallPC.
            if (Platform.IsTvOs)
                return ScalingPlatformType.TV;
            if (Platform.IsPhone)
                return ScalingPlatformType.Phone;
            if (Platform.IsTablet)
                return ScalingPlatformType.Tablet;
            if (Platform.IsBigDesktop)
                return ScalingPlatformType.BigPC;
            return ScalingPlatformType.SmallPC;
        }
    }
}
