using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Common.Scaling
{
    /// <summary>
    /// Constants for platform and reference resolution specific values.
    /// </summary>
    public static class ScalingConstants
    {
        /// <summary>
        /// Static container for Level 5 user scaling modifiers, one for each scaling setting.
        /// </summary>
        public static readonly Dictionary<ScalingUtils.ScalingModifier, float> UserScaling = new Dictionary<ScalingUtils.ScalingModifier, float>
        {
            {ScalingUtils.ScalingModifier.XS, 0.72f},
            {ScalingUtils.ScalingModifier.S, 0.85f},
            {ScalingUtils.ScalingModifier.M, 1f},
            {ScalingUtils.ScalingModifier.L, 1.15f},
            {ScalingUtils.ScalingModifier.XL, 1.3f},
        };

        /// <summary>
        /// Static container for the scaling strategy associated with each platform.
        /// </summary>
        public static readonly Dictionary<ScalingUtils.ScalingPlatformType, ScalingUtils.ScalingStrategy> DefaultScalings =
            new Dictionary<ScalingUtils.ScalingPlatformType, ScalingUtils.ScalingStrategy>
            {
                {ScalingUtils.ScalingPlatformType.Phone, ScalingUtils.ScalingStrategy.DPI},
                {ScalingUtils.ScalingPlatformType.Tablet, ScalingUtils.ScalingStrategy.DPI},
                {ScalingUtils.ScalingPlatformType.TV, ScalingUtils.ScalingStrategy.Expand},
                {ScalingUtils.ScalingPlatformType.SmallPC, ScalingUtils.ScalingStrategy.Expand},
                {ScalingUtils.ScalingPlatformType.BigPC, ScalingUtils.ScalingStrategy.Expand},
            };

        /// <summary>
        /// Static container for reference resolutions corresponding to each platform.
        /// </summary>
        public static readonly Dictionary<ScalingUtils.ScalingPlatformType, Vector2> DefaultResolutions =
            new Dictionary<ScalingUtils.ScalingPlatformType, Vector2>
            {
                {ScalingUtils.ScalingPlatformType.Phone, new Vector2(1600, 900)},
                {ScalingUtils.ScalingPlatformType.Tablet, new Vector2(1920, 1080)},
                {ScalingUtils.ScalingPlatformType.TV, new Vector2(2560, 1440)},
                {ScalingUtils.ScalingPlatformType.SmallPC, new Vector2(1920, 1080)},
                {ScalingUtils.ScalingPlatformType.BigPC, new Vector2(2560, 1440)},
            };

        /// <summary>
        /// Static container for reference screen dpis corresponding to each platform.
        /// </summary>
        public static readonly Dictionary<ScalingUtils.ScalingPlatformType, float> DefaultDPIs =
            new Dictionary<ScalingUtils.ScalingPlatformType, float>
            {
                {ScalingUtils.ScalingPlatformType.Phone, 4f},
                {ScalingUtils.ScalingPlatformType.Tablet, 6f},
                {ScalingUtils.ScalingPlatformType.TV, 10f},
                {ScalingUtils.ScalingPlatformType.SmallPC, 8f},
                {ScalingUtils.ScalingPlatformType.BigPC, 10f},
            };

        /// <summary>
        /// This is the lower bound for reference resolution.
        /// Set this value as low as possible without making the UI look wide-screeny.
        /// </summary>
        public static Vector2 MinScalingReferenceResolution => new Vector2(1040, 570);
    }
}
