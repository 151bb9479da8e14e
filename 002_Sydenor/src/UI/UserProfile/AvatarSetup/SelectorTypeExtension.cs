/*
 * Maps each avatar selector type to the asset part type of the same name.
 */
using System;
using PeldaRia.Assetbundles;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public static class SelectorTypeExtension
    {
        /// <summary>
        /// Twelve selector values have a part type; any other value, including an enum member added
        /// later, throws ArgumentOutOfRangeException, so each new selector needs its own case here.
        /// </summary>
        public static PartType ToPartType(this AvatarSelectorType selectorType) 
        {
            switch (selectorType)
            {
                case AvatarSelectorType.BodyType: return PartType.BodyType;
                case AvatarSelectorType.Frame: return PartType.Frame;
                case AvatarSelectorType.Hair: return PartType.Hair;
                case AvatarSelectorType.Jersey: return PartType.Jersey;
                case AvatarSelectorType.Bibs: return PartType.Bibs;
                case AvatarSelectorType.Helmet: return PartType.Helmet;
                case AvatarSelectorType.Glasses: return PartType.Glasses;
                case AvatarSelectorType.Gloves: return PartType.Gloves;
                case AvatarSelectorType.Socks: return PartType.Socks;
                case AvatarSelectorType.Shoes: return PartType.Shoes;
                case AvatarSelectorType.Wheels: return PartType.Wheels;
                case AvatarSelectorType.Watch: return PartType.Watch;
                default: throw new ArgumentOutOfRangeException(nameof(selectorType), selectorType, null);
            }
        }
    }
}
