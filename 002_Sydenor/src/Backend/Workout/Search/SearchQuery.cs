/*
 * Turns a workout filter into the immutable parameter set that WorkoutManager.SearchAsync sends to
 * the search endpoint. It has value equality, so two queries with the same terms compare equal.
 * Durations are converted from minutes to seconds, tags become one comma-separated string and
 * paging gets defaults; a separate factory builds a query limited to official workouts.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Workout.Search
{
    public class SearchQuery : IEquatable<SearchQuery>
    {
        public string SearchTerm { get; }
        public int? MinDurationSeconds { get; }
        public int? MaxDurationSeconds { get; }
        public string Tags { get; }
        public int? Limit { get; }
        public int? Offset { get; }
        public string SearchRange { get; }

        public SearchQuery(WorkoutFilterData filter, int? offset = null, int? limit = null)
            : this(
                filter.SearchedText,
                filter.SelectedTags,
                filter.Duration.Item1,
                filter.Duration.Item2,
                filter.AllPublic,
                offset,
                limit)
        {
        }

        private SearchQuery(
            string searchTerm,
            IEnumerable<string> tags,
            int? minDurationMinutes,
            int? maxDurationMinutes,
            bool allPublic = false,
            int? offset = null,
            int? limit = null)
        {
            SearchTerm = searchTerm;
            Tags = string.Join(",", tags);
            // Minutes become seconds, so 30 becomes 1800; an unset bound stays null.
            MinDurationSeconds = minDurationMinutes is { } m ? m * 60 : null;
            MaxDurationSeconds = maxDurationMinutes is { } mx ? mx * 60 : null;
            // Unset paging falls back to the shared default limit and offset 0, so a query with
            // explicit defaults equals one with omitted values.
            Limit = limit ?? Api.RequestPagination.DefaultRequestItemsLimit;
            Offset = offset ?? 0;
            // A filter can produce only these two ranges; the official-only factory below adds a
            // third.
            SearchRange = allPublic ? "public" : "ownedAndOfficial";
        }

        /// <summary>
        /// Search term, tags and durations stay null, so the query carries only range and paging.
        /// </summary>
        private SearchQuery(string range, int? offset, int? limit)
        {
            SearchRange = range;
            Limit = limit ?? Api.RequestPagination.DefaultRequestItemsLimit;
            Offset = offset ?? 0;
        }

        public static SearchQuery CreateSydenorOfficialSearchQuery(int? offset = null, int? limit = null)
        {
            return new SearchQuery("onlyOfficial", offset, limit);
        }

        public bool Equals(SearchQuery other)
        {
            if (other == null) return false;
            // No == operator is declared on this class, so this is a reference check.
            if (this == other) return true;

            return SearchTerm == other.SearchTerm
                   && MinDurationSeconds == other.MinDurationSeconds
                   && MaxDurationSeconds == other.MaxDurationSeconds
                   && Tags == other.Tags
                   && Limit == other.Limit
                   && Offset == other.Offset
                   && SearchRange == other.SearchRange;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SearchQuery)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same seven properties that Equals compares, so equal queries get equal
            // hashes.
            return HashCode.Combine(SearchTerm, MinDurationSeconds, MaxDurationSeconds, Tags, SearchRange, Limit, Offset);
        }
    }
}
