/*
 * Value type holding the user's workout search filter: an optional duration range in minutes, free
 * text, selected tags and whether to search all public workouts. The constructor normalises input:
 * out-of-range durations become unset, and null text or tags become empty. FromAddress and
 * UpdateAddress store the filter as named address parameters and read it back, and SearchQuery
 * turns it into request parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Search;

namespace Sydenor.Backend.Workout.Search
{
    public readonly struct WorkoutFilterData : ISearchFilterData, IEquatable<WorkoutFilterData>
    {
        // use null if value is not set
        public (int? min, int? max) Duration { get; }
        public string SearchedText { get; }
        public List<string> SelectedTags { get; }
        public bool AllPublic { get; }

        /// <summary>
        /// AllPublic is not considered, so a filter whose only setting is AllPublic still counts as
        /// default.
        /// </summary>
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
            SelectedTags = selectedTags ?? new List<string>();
            AllPublic = allPublic;
        }

        public WorkoutFilterData WithAllPublic(bool allPublic)
        {
            // The new value reuses the same SelectedTags list instance rather than a copy.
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
            // Tags must match in the same order, so [a, b] differs from [b, a]; a null tag list
            // equals only another null list.
            return (Duration.Equals(other.Duration) && SearchedText == other.SearchedText && (((SelectedTags != null && other.SelectedTags != null) && SelectedTags.SequenceEqual(other.SelectedTags)) || (SelectedTags == null && other.SelectedTags == null)) && AllPublic == other.AllPublic);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Duration, SearchedText, SelectedTags, AllPublic);
        }

        // Bounds in minutes of the short, medium and long duration presets.
        public const int ShortSlotDuration = 30;
        public const int MediumSlotDuration = 60;

        /// <summary>
        /// True when either bound is set; by this point the constructor has already cleared
        /// out-of-range bounds.
        /// </summary>
        public bool AffectsDuration => Duration.min != null || Duration.max != null;

        /// <summary>
        /// Parameter keys under which UpdateAddress writes the filter and FromAddress reads it.
        /// </summary>
        private const string MinDurationParamName = "search-min-duration";
        private const string MaxDurationParamName = "search-max-duration";
        private const string TextParamName = "search-text";
        private const string TagsParamName = "search-tags";
        private const string AllPublicParamName = "search-all-public";

        /// <summary>
        /// Reads the filter that UpdateAddress wrote; an address without it gives the default state.
        /// </summary>
        public static WorkoutFilterData FromAddress(IAddressable address)
        {
            int? min = address.TryGetParameter<int>(MinDurationParamName, out var m) ? m : null;
            int? max = address.TryGetParameter<int>(MaxDurationParamName, out var mx) ? mx : null;
            address.TryGetParameter(TextParamName, out string text);
            // A missing or empty tags value gives an empty list rather than one empty tag; "a,b"
            // gives [a, b].
            var tags = address.TryGetParameter(TagsParamName, out string t) && !string.IsNullOrEmpty(t) ? t.Split(',').ToList() : new List<string>();
            address.TryGetParameter<bool>(AllPublicParamName, out var allPublic);
            // Passing through the constructor applies its normalisation again, so a stored minimum
            // of 0 reads back as unset and a null text as empty.
            return new WorkoutFilterData(min, max, text, tags, allPublic);
        }

        /// <summary>
        /// The address with this filter's values; unset durations are removed from it.
        /// </summary>
        public IAddressable UpdateAddress(IAddressable address)
        {
            // Both duration keys are removed first, so bounds from an earlier filter do not
            // survive when this one leaves them unset. Text, tags and the public flag are always
            // written, even when empty.
            address = address.WithoutParameter(MinDurationParamName).WithoutParameter(MaxDurationParamName)
                .WithUpdatedParameter(TextParamName, SearchedText ?? string.Empty)
                .WithUpdatedParameter(TagsParamName, string.Join(",", SelectedTags ?? new List<string>()))
                .WithUpdatedParameter(AllPublicParamName, AllPublic);
            if (Duration.min is { } min) address = address.WithUpdatedParameter(MinDurationParamName, min);
            return Duration.max is { } max ? address.WithUpdatedParameter(MaxDurationParamName, max) : address;
        }
    }
}
