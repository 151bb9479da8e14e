/*
 * Lookup tables and bounds that Scaler combines to build its reference resolutions. UserScaling
 * holds the divisors for the user's size preference; larger factors give smaller reference
 * resolutions and therefore a larger UI. DefaultScalings chooses the DPI strategy for phones and
 * tablets and Expand for TVs and PCs. DefaultResolutions and DefaultDPIs are the per-platform
 * inputs to those two strategies. Every table has an entry for each ScalingPlatformType, which
 * Scaler relies on because it indexes the tables without checking.
 */
using System.Collections.Generic;
using Sydenor.Backend.Common.ScreenSystem;
using UnityEngine;

namespace Sydenor.UI.Common.ScreenSystem
{
    public static class ScalingConstants
    {
        /// <summary>
        /// These are lower bounds only: Scaler raises each axis to at least these values after
        /// scaling. Training uses the larger pair.
        /// </summary>
        public static Vector2Int MinScalingReferenceResolution => new Vector2Int(1040, 570); 
        public static Vector2Int MinTrainingScalingReferenceResolution => new Vector2Int(1300, 670); 
        
        /// <summary>
        /// M = 1 leaves the template untouched. Example: XS divides by 0.72, so 1920 becomes 2666
        /// and the UI appears smaller.
        /// </summary>
        public static readonly Dictionary<ScalingModifier, float> UserScaling = new Dictionary<ScalingModifier, float>() {
            { ScalingModifier.XS, 0.72f },
            { ScalingModifier.S, 0.85f },
            { ScalingModifier.M, 1f },
            { ScalingModifier.L, 1.15f },
            { ScalingModifier.XL, 1.3f }
        };
        
        public static readonly Dictionary<ScalingUtils.ScalingPlatformType, ScalingUtils.ScalingStrategy> DefaultScalings =
            new Dictionary<ScalingUtils.ScalingPlatformType, ScalingUtils.ScalingStrategy>
            {
                { ScalingUtils.ScalingPlatformType.Phone, ScalingUtils.ScalingStrategy.DPI },
                { ScalingUtils.ScalingPlatformType.Tablet, ScalingUtils.ScalingStrategy.DPI },
                { ScalingUtils.ScalingPlatformType.TV, ScalingUtils.ScalingStrategy.Expand },
                { ScalingUtils.ScalingPlatformType.SmallPC, ScalingUtils.ScalingStrategy.Expand },
                { ScalingUtils.ScalingPlatformType.BigPC, ScalingUtils.ScalingStrategy.Expand }
            };

        public static readonly Dictionary<ScalingUtils.ScalingPlatformType, Vector2Int> DefaultResolutions =
            new Dictionary<ScalingUtils.ScalingPlatformType, Vector2Int>
            {
                { ScalingUtils.ScalingPlatformType.Phone, new Vector2Int(1600, 900) },
                { ScalingUtils.ScalingPlatformType.Tablet, new Vector2Int(1920, 1080) },
                { ScalingUtils.ScalingPlatformType.TV, new Vector2Int(2560, 1440) },
                { ScalingUtils.ScalingPlatformType.SmallPC, new Vector2Int(1920, 1080) },
                { ScalingUtils.ScalingPlatformType.BigPC, new Vector2Int(2560, 1440) }
            };

        /// <summary>
        /// Scaler divides these values by 2.54 before using them as the default density in the DPI
        /// strategy.
        /// </summary>
        public static readonly Dictionary<ScalingUtils.ScalingPlatformType, float> DefaultDPIs =
            new Dictionary<ScalingUtils.ScalingPlatformType, float>
            {
                { ScalingUtils.ScalingPlatformType.Phone, 4 },
                { ScalingUtils.ScalingPlatformType.Tablet, 6 },
                { ScalingUtils.ScalingPlatformType.TV, 10 },
                { ScalingUtils.ScalingPlatformType.SmallPC, 8 },
                { ScalingUtils.ScalingPlatformType.BigPC, 10 }
            };
    }
}
