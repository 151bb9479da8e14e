/*
 * One page of workout search results: the items, plus the optional total count and header title
 * that WorkoutManager.SearchAsync passes on, null when the response had none.
 */
using System.Collections.Generic;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.Search.Model
{
    public class WorkoutSearchResult
    {
        public IReadOnlyList<IContentData> Items { get; }
        public int? TotalCount { get; }
        public string ResultsHeaderTitle { get; }

        public WorkoutSearchResult(List<IContentData> items, int? totalCount = null, string resultsHeaderTitle = null)
        {
            Items = items;
            TotalCount = totalCount;
            ResultsHeaderTitle = resultsHeaderTitle;
        }
    }
}
