using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Search;

namespace Sydenor.Backend.Workout.Search
{
    /// <summary>
    /// Workout search filter. IsDefault is true when nothing is set to narrow the search.
    /// </summary>
    public readonly struct WorkoutFilterData : ISearchFilterData, IEquatable<WorkoutFilterData>
    {
        // use null if value is not set
        public (int? min, int? max) Duration { get; }
        public string SearchedText { get; }
        public List<string> SelectedTags { get; }
        public bool AllPublic { get; }

        public bool IsDefault => Duration.Item1 == null && Duration.Item2 == null && string.IsNullOrEmpty(SearchedText) && ((SelectedTags == null) || !SelectedTags.Any());

        public static WorkoutFilterData DefaultState => new(null, null, "", new List<string>(), false);

        public WorkoutFilterData(int? minDuration = null, int? maxDuration = null, string searchedText = null, List<string> selectedTags =  null, bool allPublic = false)
        {
            // ignore incorrect minDuration values
            if (minDuration is <= 0)
            {
                minDuration = null;
            }
            
            // ignore incorrect maxDuration values
            if (maxDuration is >= 999)
            {
                maxDuration = null;
            }
            
            Duration = (minDuration, maxDuration);
            SearchedText = searchedText ?? string.Empty;
            // Text and tags are never null after construction, so the default state equals an
            // empty filter.
            SelectedTags = selectedTags ?? new List<string>();
            AllPublic = allPublic;
        }

        public WorkoutFilterData WithAllPublic(bool allPublic)
        {
            return new WorkoutFilterData(Duration.Item1, Duration.Item2, SearchedText, SelectedTags, allPublic);
        }

        public static bool operator ==(WorkoutFilterData left, WorkoutFilterData right) => left.Equals(right);
        public static bool operator !=(WorkoutFilterData left, WorkoutFilterData right) => !(left == right);

        public override bool Equals(object obj)
        {
            return obj is WorkoutFilterData other && Equals(other);
        }

        public bool Equals(WorkoutFilterData other)
        {
            // Tags compare by content and order, but the hash uses the list reference. Equal
            // filters with separate lists can hash differently.
            return (Duration.Equals(other.Duration) && SearchedText == other.SearchedText && (((SelectedTags != null && other.SelectedTags != null) && SelectedTags.SequenceEqual(other.SelectedTags)) || (SelectedTags == null && other.SelectedTags == null)) && AllPublic == other.AllPublic);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Duration, SearchedText, SelectedTags, AllPublic);
        }

        // Bounds in minutes of the short, medium and long duration presets.
        public const int ShortSlotDuration = 30;
        public const int MediumSlotDuration = 60;

        public bool AffectsDuration => Duration.min != null || Duration.max != null;
    }
}
