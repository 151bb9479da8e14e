/*
 * Shows one chip whose visibility and selection both follow a caller-supplied predicate on the
 * filter state, with the tag used as both name and slug.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Search;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class SingleButtonFilterGroup : SearchFilterGroup
    {
        private readonly SearchFilterButton button;
        private readonly Func<ISearchFilterData, bool> condition;
        
        public SingleButtonFilterGroup(string tag, string text, Func<ISearchFilterData, bool> shouldShowButton)
        {
            condition = shouldShowButton;
            button = AddButton(tag, text, tag);
            PossibleButtons = new List<SearchFilterButton> { button };
        }
        
        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            // showOnlyCheckedTags is ignored; true shows the chip as selected, and false hides and
            // deselects it.
            var state = condition.Invoke(filterState);
            
            button.Selected = state;
            button.SetDisplay(state);
        }
    }
}
