/*
 * Corner radius constants for the UI, with a separate set for workouts.
 */
namespace Sydenor.UI.Common.Consts
{
    public static class Sizes
    {
        public const float CornerRadius = 16f;
        public const float CornerRadiusSmall = 12f;
        public const float CornerRadiusXs = 8f;
        public const float CornerRadius2Xs = 4f;

        public static class Workouts
        {
            public const float CornerRadius = 16f;
            /// <summary>
            /// This is 8, unlike the top-level CornerRadiusSmall of 12, so the two constants are
            /// not interchangeable.
            /// </summary>
            public const float CornerRadiusSmall = 8f;
            public const float CornerRadiusTiny = 4f;
        }
    }
}
