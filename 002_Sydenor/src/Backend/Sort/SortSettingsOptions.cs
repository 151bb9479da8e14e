/*
 * Describes which sort keys a list screen offers and which key and order it starts with. It
 * provides ready-made sets for routes and workouts and maps each key to a localized label.
 * Relevance sorting is represented by a null key: the constructor drops it from SupportedSortKeys,
 * and GetSortKeyText gives it no label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Translation;

namespace Sydenor.Backend.Sort
{
    public class SortSettingsOptions
    {
        public SortOrder DefaultSortOrder { get; }
        public string DefaultSortKey { get; }

        public SortSettingsOptions(List<string> sortKeys, string defaultSortKey = null, SortOrder defaultSortOrder = SortOrder.Descending)
        {
            // Checked before null entries are removed, so a list holding only nulls passes and
            // yields an empty SupportedSortKeys.
            if (sortKeys == null || sortKeys.Count == 0)
            {
                throw new ArgumentException("Sort key values cannot be null or empty", nameof(sortKeys));
            }
            // Null keys, which is what the Default entries are, get filtered out. The route set's
            // eight entries become seven supported keys, and the workout set's four become three.
            SupportedSortKeys = sortKeys.Where(x => x != null).ToList();
            // Not checked against sortKeys. The workout set leaves it null, meaning relevance.
            DefaultSortKey = defaultSortKey;
            DefaultSortOrder = defaultSortOrder;
        }
        public IReadOnlyList<string> SupportedSortKeys { get; }

        public static SortSettingsOptions DefaultRouteSortSettings { get; } = new SortSettingsOptions(
            new List<string>
            {
                //sorting by relevance does not need an actual sort key
                RouteSortKeys.Default,

                RouteSortKeys.Rating,
                RouteSortKeys.Distance,
                RouteSortKeys.Duration,
                RouteSortKeys.Elevation,
                RouteSortKeys.OnlineRiders,
                RouteSortKeys.Name,
                RouteSortKeys.DatePublished,
            },
            RouteSortKeys.Rating,
            SortOrder.Descending);
        
        public static SortSettingsOptions DefaultWorkoutSortSettings { get; } = new SortSettingsOptions(
            new List<string>
            {
                WorkoutSortKeys.Default,
                WorkoutSortKeys.Duration,
                WorkoutSortKeys.Difficulty,
                WorkoutSortKeys.Latest,
            }, 
            defaultSortOrder: SortOrder.Descending);

        /// <summary>
        /// Returns the translated label for a route or workout key. Null, the Default keys and any
        /// unknown key all fall to the default branch and return null. The route and workout
        /// duration keys are different strings, "eta" and "duration", so they get separate labels.
        /// </summary>
        public static string GetSortKeyText(string sortKey)
        {
            switch (sortKey)
            {
                case RouteSortKeys.Rating:
                    return I18n.Get("SortOrderTypeRating");
                case RouteSortKeys.Distance:
                    return I18n.Get("SortOrderTypeDistance");
                case RouteSortKeys.Duration:
                    return I18n.Get("SortOrderTypeEstimatedTime");
                case RouteSortKeys.Elevation:
                    return I18n.Get("SortOrderTypeElevation");
                case RouteSortKeys.OnlineRiders:
                    return I18n.Get("SortOrderTypeOnlineRiders");
                case RouteSortKeys.Name:
                    return I18n.Get("SortOrderTypeName");
                case RouteSortKeys.DatePublished:
                    return I18n.Get("SortOrderTypeDatePublished");
                case WorkoutSortKeys.Duration:
                    return I18n.Get("WorkoutSortOrderTypeDuration");
                case WorkoutSortKeys.Difficulty:
                    return I18n.Get("WorkoutSortOrderTypeDifficulty");
                case WorkoutSortKeys.Latest:
                    return I18n.Get("WorkoutSortOrderTypeLatest");
                default:
                    //No text for default sorting (relevance)
                    return null;
            }
        }

        public static class RouteSortKeys
        {
            /// <summary>
            /// Null stands for relevance sorting, which sends no sort key; it is dropped from
            /// SupportedSortKeys and has no label.
            /// </summary>
            public const string Default = null;
            public const string Rating = "rating";
            public const string Distance = "distance";
            public const string Duration = "eta";
            public const string Elevation = "elevation";
            public const string OnlineRiders = "onlineRiders";
            public const string Name = "name";
            public const string DatePublished = "published_at";
        }

        public static class WorkoutSortKeys
        {
            public const string Default = null;
            public const string Duration = "duration";
            public const string Difficulty = "difficulty";
            public const string Latest = "latest";

        }
    }
}
