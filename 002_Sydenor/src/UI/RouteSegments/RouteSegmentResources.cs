/*
 * Maps route-segment types and trophies to Resources paths for icons, trophy textures, glow
 * textures and Lottie animations. Trophy lookups first branch on the trophy: null returns null,
 * NewPr uses the PR assets, and ToplistPosition uses the trophy's Value as a position.
 * Position-based lookups accept only 1 to 10 and throw otherwise. Each of positions 1 to 3 gets
 * its own glow and animation, while 4 to 10 share one of each.
 */
using System;
using ArApp.Bff.Model.Response;
using ArApp.Bff.Model.Response.RouteSegments;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.LottieLib;
using UnityEngine;

namespace Sydenor.UI.RouteSegments
{
    public static class RouteSegmentResources
    {
        public const string RouteSegmentTrophyGold = "RouteSegmentTrophyGold";
        public const string RouteSegmentTrophySilver = "RouteSegmentTrophySilver";
        public const string RouteSegmentTrophyBronze = "RouteSegmentTrophyBronze";

        /// <summary>
        /// Any segment type other than Climb, Sprint or Rolling yields a null path.
        /// </summary>
        public static string GetIconPath(RouteSegmentType type) =>
            type switch
            {
                RouteSegmentType.Climb => @"Images/Design3/RRS/icon-segment-climb",
                RouteSegmentType.Sprint => @"Images/Design3/RRS/icon-segment-sprint",
                RouteSegmentType.Rolling => @"Images/Design3/RRS/icon-segment-rolling",
                _ => null
            };

        /// <summary>
        /// For ToplistPosition, trophy.Value goes to the int overload, so a value outside 1 to 10
        /// throws there. Any other trophy type throws here.
        /// </summary>
        public static Texture2D GetTrophyImage(RouteSegmentTrophy trophy) =>
            trophy switch
            {
                null => null,
                {Type:RouteSegmentTrophyType.NewPr} => GetPrTrophyImage(),
                {Type:RouteSegmentTrophyType.ToplistPosition} => GetTrophyImage(trophy.Value),
                _ => throw new ArgumentOutOfRangeException(nameof(trophy), $"Unknown trophy type {trophy.Type}.")
            };

        public static Texture2D GetTrophyGlowImage(RouteSegmentTrophy trophy) =>
            trophy switch
            {
                null => null,
                {Type:RouteSegmentTrophyType.NewPr} => GetPrTrophyGlowImage(),
                {Type:RouteSegmentTrophyType.ToplistPosition} => GetTrophyGlowImage(trophy.Value),
                _ => throw new ArgumentOutOfRangeException(nameof(trophy), $"Unknown trophy type {trophy.Type}.")
            };

        /// <summary>
        /// Each position has its own texture; for example, position 7 loads trophy-7.
        /// </summary>
        public static Texture2D GetTrophyImage(int position)
        {
            if (position is < 1 or > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(position), "Position must be between 1 and 10.");
            }
            return Resources.Load<Texture2D>($@"Images/Design3/RRS/trophy-{position}");
        }

        public static Texture2D GetVoidTrophyImage() =>
            Resources.Load<Texture2D>(@"Images/Design3/RRS/trophy-void");

        public static Texture2D GetPrTrophyImage() =>
            Resources.Load<Texture2D>(@"Images/Design3/RRS/trophy-pr");

        public static Texture2D GetTrophyGlowImage(int position)
        {
            if (position is < 1 or > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(position), "Position must be between 1 and 10.");
            }

            // Only the top three have their own glow. For example, 5 maps to the generic
            // trophy-glow, which is also the glow used for PR trophies.
            var trophyGlowImageName = position switch
            {
                1 => "trophy-1-glow",
                2 => "trophy-2-glow",
                3 => "trophy-3-glow",
                _ => "trophy-glow"
            };

            return Resources.Load<Texture2D>($@"Images/Design3/RRS/{trophyGlowImageName}");
        }

        public static Texture2D GetPrTrophyGlowImage() =>
            Resources.Load<Texture2D>(@"Images/Design3/RRS/trophy-glow");

        public static LottieAnimationAsset GetTrophyAnimation(int position)
        {
            if (position is < 1 or > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(position), "Position must be between 1 and 10.");
            }

            // Positions 1 to 3 get gold, silver and bronze; 4 to 10 share the blue animation.
            var trophyAnimation = position switch
            {
                1 => "trophies-gold",
                2 => "trophies-silver",
                3 => "trophies-bronze",
                _ => "trophies-blue"
            };

            return Resources.Load<LottieAnimationAsset>($@"Images/Animations/{trophyAnimation}");
        }

        /// <summary>
        /// A PR uses the confetti animation rather than a trophy animation.
        /// </summary>
        public static LottieAnimationAsset GetPrTrophyAnimation() =>
            Resources.Load<LottieAnimationAsset>(@"Images/Animations/confetti");
    }
}
