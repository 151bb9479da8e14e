/*
 * Maps a climb category to its summit icon's path under Unity's Resources folder and loads it as a
 * Texture2D. Any type outside the six listed categories throws ArgumentOutOfRangeException.
 */
using System;
using Sydenor.Backend.Route.RouteClimbs.Model;
using UnityEngine;

namespace Sydenor.UI.Training.Climbs
{
    public static class RouteClimbsResources
    {
        public static string GetIconPath(RouteClimb.ClimbType type)
        {
            var category = type switch
            {
                RouteClimb.ClimbType.Cat1 => "1",
                RouteClimb.ClimbType.Cat2 => "2",
                RouteClimb.ClimbType.Cat3 => "3",
                RouteClimb.ClimbType.Cat4 => "4",
                RouteClimb.ClimbType.Cat5 => "5",
                RouteClimb.ClimbType.Hc => "hc",
                _ => throw new ArgumentOutOfRangeException(nameof(type), $"Unknown climb type {type}.")
            };
            
            return "Images/Design3/Climbs/icon-summit-climb-" + category;
        }
        
        public static Texture2D GetIcon(RouteClimb.ClimbType type)
        {
            // Resources.Load returns null when no asset exists at the path.
            return Resources.Load<Texture2D>(GetIconPath(type));
        }
    }
}
