/*
 * Shows one filter chip that summarises the route ascent-range filter, converting meters to feet
 * under English units and keeping meters otherwise. The constructor creates the button with
 * placeholder text. UpdateButtons is called with the current filter state and accepts only
 * RouteFilterData. When the ascent range is not in effect, it hides and deselects the chip.
 * Otherwise it shows the chip as selected, with text built by CreateText from the min/max pair.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Search;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Translation;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class ElevationSearchFilterGroup : SearchFilterGroup
    {
        private readonly SearchFilterButton buttonElevation;
        private readonly UnitSystem unitSystem;
        /// <summary>
        /// Expression-bodied, so the translation is fetched again on each use rather than cached.
        /// </summary>
        private string ElevationStr => I18n.Get(@"SearchFilterElevation");


        public ElevationSearchFilterGroup(UnitSystem unitSystem)
        {
            this.unitSystem = unitSystem;
            Slug = "virtual-tag-ascend-range";
            // The text is a placeholder until the first UpdateButtons call; the name, slug and
            // group Slug all share the same tag string.
            buttonElevation = AddButton("virtual-tag-ascend-range", ElevationStr + " 0+ m", "virtual-tag-ascend-range");
            PossibleButtons = new List<SearchFilterButton> { buttonElevation };
        }

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            if (filterState is not RouteFilterData data)
            {
                // Any other kind of filter data is rejected with an exception instead of being
                // ignored.
                throw new ArgumentException(@"Route specific filter group must be set by RouteFilterData");
            }

            UpdateButtons(data);
        }

        private void UpdateButtons(RouteFilterData filterState)
        {
            if (!filterState.AffectsAscend)
            {
                buttonElevation.SetDisplay(false);
                buttonElevation.Selected = false;
                return;
            }

            buttonElevation.SetDisplay(true);
            buttonElevation.Selected = true;
            // Item1 is the lower and Item2 the upper ascent bound, both in meters; either may be
            // null.
            buttonElevation.Text = CreateText(filterState.Ascended.Item1, filterState.Ascended.Item2);
        }

        /// <summary>
        /// Both bounds give "label a - b unit", only a minimum gives "label &gt; a unit", only a
        /// maximum gives "label &lt; b unit", and neither gives an empty string; with English units
        /// and min 100, 100 m converts to about 328.08 ft, which f0 prints as "328 ft".
        /// </summary>
        private string CreateText(int? min, int? max)
        {
            var result = @"";
            var unit = GetAscendedUnit(unitSystem);
            var str = ElevationStr;

            if (min.HasValue == true && max.HasValue == true)
            {
                result = $"{str} {ConvertAscended(min.Value, unitSystem):f0} - {ConvertAscended(max.Value, unitSystem):f0} {unit}";
            }
            else if (min.HasValue == true)
            {
                result = $"{str} > {ConvertAscended(min.Value, unitSystem):f0} {unit}";
            }
            else if (max.HasValue == true)
            {
                result = $"{str} < {ConvertAscended(max.Value, unitSystem):f0} {unit}";
            }

            return result;
        }

        /// <summary>
        /// Converts to feet only for UnitSystem.English; every other system converts meters to
        /// meters, leaving the value unchanged.
        /// </summary>
        private static double ConvertAscended(int meters, UnitSystem unitSystem)
            => UnitConverter.ConvertLength(meters, Unit.Meter, unitSystem == UnitSystem.English ? Unit.Foot : Unit.Meter);

        private static string GetAscendedUnit(UnitSystem unitSystem)
            => UnitFormatter.FormatUnit(unitSystem == UnitSystem.English ? Unit.Foot : Unit.Meter);
    }
}
