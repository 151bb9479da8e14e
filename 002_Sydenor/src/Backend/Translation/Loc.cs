/*
 * Key constants built with nameof, so Loc.SearchFiltersButton is the string "SearchFiltersButton".
 * Renaming a constant also changes the key looked up, and the translations must then match the new
 * name.
 */
namespace Sydenor.Backend.Translation
{
    /// <summary>
    /// Translation keys that callers name as Loc.X; each key is its own name.
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// nameof keeps each value a compile-time constant, usable wherever a const string is
        /// required.
        /// </summary>
        public const string SearchFilterDuration = nameof(SearchFilterDuration);
        public const string SearchFiltersButton = nameof(SearchFiltersButton);
        public const string SearchWorkoutsInputFieldDefault = nameof(SearchWorkoutsInputFieldDefault);
        public const string SearchWorkoutsNoResults = nameof(SearchWorkoutsNoResults);
        public const string SearchWorkoutsNoResultsTryNonOfficial = nameof(SearchWorkoutsNoResultsTryNonOfficial);
        public const string SearchWorkoutsScreenCollections = nameof(SearchWorkoutsScreenCollections);
        public const string SearchWorkoutsTryNonOfficial = nameof(SearchWorkoutsTryNonOfficial);
    }
}
