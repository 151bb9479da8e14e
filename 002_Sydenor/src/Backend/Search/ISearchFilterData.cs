/*
 * Exposes the tags currently selected in a search filter.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Search
{
    public interface ISearchFilterData
    {
        List<string> SelectedTags { get; }
    }
}
