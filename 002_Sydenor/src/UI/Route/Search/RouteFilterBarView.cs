/*
 * Turns clicks on route filter bar buttons into a new filter value. Populate adds two
 * route-specific button groups in front of the shared ones. UpdateFilter picks a branch by button
 * kind: virtual range tags, country buttons or standard tags. Each branch builds a fresh
 * RouteFilterData from the current filterState and leaves filterState itself unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using MPCommon.Messages;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.UI.Common.Search;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Route.Search
{
    public class RouteFilterBarView : BaseFilterBarView
    {
        #region Virtual tags
        private const string VirtualSlugPrefix = "virtual-";

        public const string VirtualTagDistanceRange = "virtual-tag-distance-range";

        public const string VirtualTagAscendRange = "virtual-tag-ascend-range";

        public const string VirtualTagCountriesPrefix = "virtual-country-";
        #endregion

        public UnitSystem UnitSystem { get; set; }


        /// <summary>
        /// Both inserts go to index 0, so the later one ends up first: base groups [A, B] become
        /// [Country, A, B] and then [DistanceAscended, Country, A, B].
        /// </summary>
        protected override void Populate(IReadOnlyList<FilterTagGroup> data)
        {
            base.Populate(data);
            filterButtonGroups.Insert(0, new CountryFilterBarButtonGroup());
            filterButtonGroups.Insert(0, new DistanceAscendedFilterBarButtonGroup(UnitSystem));
        }

        protected override ISearchFilterData UpdateFilter(SearchFilterButtonView button)
        {
            var vf = (RouteFilterData) filterState;
            // Virtual filters
            if (button.FilterTag.StartsWith(VirtualSlugPrefix))
            {
                // Clicking a virtual range tag resets only that range to (null, null) and keeps
                // the other range, the text, the tags and the countries.
                var ascended = vf.Ascended;
                var distance = vf.Distance;
                switch (button.FilterTag)
                {
                    // Distance Range
                    case VirtualTagDistanceRange:
                        return new RouteFilterData((null, null), ascended, vf.SearchedText, vf.SelectedTags, vf.Countries);
                    // Ascend Range
                    case VirtualTagAscendRange:
                        return new RouteFilterData(distance, (null, null), vf.SearchedText, vf.SelectedTags, vf.Countries);
                }
            }
            // Convert vf.Countries to a format that mass manipulation functions like add/remove will be used
            else if (button is CountryFilterButtonExtraCrossView cf)
            {
                // ToList copies, so toggling never alters the current filter's country list;
                // Remove drops only the first match and does nothing if the country is absent.
                var countries = vf.Countries.ToList();
                if (button.Selected)
                {
                    countries.Add(cf.Country);
                }
                else
                {
                    countries.Remove(cf.Country);
                }

                return new RouteFilterData(vf.Distance, vf.Ascended, vf.SearchedText, vf.SelectedTags, countries);
            }
            // Standard Tags
            else
            {
                // Entries whose trimmed text passes IsNullOrEmpty are dropped before the toggle,
                // so they are not carried into the new filter.
                var addTags = vf.SelectedTags
                    .Where(x => !x.Trim().IsNullOrEmpty())
                    .ToList();

                if (button.Selected)
                {
                    addTags.Add(button.FilterTag);
                }
                else
                {
                    addTags.Remove(button.FilterTag);
                }
                
                return new RouteFilterData(vf.Distance, vf.Ascended, vf.SearchedText, addTags, vf.Countries);
            }

            // Reached for any tag with the virtual prefix other than the two range tags, and
            // returns an unchanged copy of the current filter.
            return new RouteFilterData(vf.Distance, vf.Ascended, vf.SearchedText, vf.SelectedTags, vf.Countries);
        }
    }
}
