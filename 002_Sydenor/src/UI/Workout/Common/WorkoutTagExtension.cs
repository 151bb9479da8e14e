/*
 * Maps a workout tag's difficulty slug to the matching Design3 difficulty color.
 */
using Sydenor.Backend.Workout.Model;
using Sydenor.UI;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public static class WorkoutTagExtension
    {
        private const string EasySlug = "easy";
        private const string MediumSlug = "medium";
        private const string HardSlug = "hard";

        public static Color GetColor(this WorkoutTagViewModel tagViewModel)
        {
            if (tagViewModel == null || string.IsNullOrEmpty(tagViewModel.Slug))
                return Color.white;

            // Matching is exact and case-sensitive. A null tag, an empty slug or any other slug
            // falls back to white.
            return tagViewModel.Slug switch
            {
                EasySlug => Colors.Design3.Difficulty.Easy,
                MediumSlug => Colors.Design3.Difficulty.Medium,
                HardSlug => Colors.Design3.Difficulty.Hard,
                _ => Color.white,
            };
        }
    }
}
