/*
 * Rebuilds the country filter chips from the route filter state, with every chip selected. Each
 * country gets one chip with the slug "country-<two letter code>", its translated name and a flag
 * sprite built from the country. PossibleButtons then becomes a copy of Buttons.
 */
using System;
using System.Linq;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.UI.Common;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class CountrySearchFilterGroup : SearchFilterGroup
    {
        public CountrySearchFilterGroup()
        {
            Slug = "countries";
        }

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            if (filterState is not RouteFilterData data)
            {
                throw new System.ArgumentException("Route specific filter group must be set by RouteFilterData");
            }
            UpdateButtons(data, showOnlyCheckedTags);
        }

        public void UpdateButtons(RouteFilterData filterState, bool showOnlyCheckedTags)
        {
            Buttons.Clear();
            PossibleButtons?.Clear();

            // A null state can only arrive through this public overload, because the override
            // throws before it gets here.
            if (filterState != null)
            {
                filterState.Countries.ForEach(x =>
                {
                    AddButton($"country-{x.TwoLetterCode}", x.Translate(), $"country-{x.TwoLetterCode}", x.CreateSprite());
                });
            }
            Buttons.ForEach(x => x.Selected = true);
            PossibleButtons = Buttons.ToList();
        }
    }
}
