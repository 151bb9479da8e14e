/*
 * Shows one chip for the distance range of a route search. The chip is hidden and deselected when
 * the filter does not constrain distance. Bounds arrive in meters and are shown after the
 * localized prefix as whole numbers, in miles for the English unit system and in kilometers
 * otherwise.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.Backend.Translation;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class DistanceSearchFilterGroup : SearchFilterGroup
    {
        private readonly SearchFilterButton buttonDistance;
        /// <summary>
        /// Fixed at construction, so a different unit system needs a new group.
        /// </summary>
        private readonly UnitSystem unitSystem;
        private string DistanceStr => I18n.Get("SearchFilterDistance");

        public DistanceSearchFilterGroup(UnitSystem unitSystem)
        {
            this.unitSystem = unitSystem;
            Slug = "virtual-tag-distance-range";
            // The ?? turns a null lookup into an empty label.
            buttonDistance = AddButton("virtual-tag-distance-range", DistanceStr ?? "", "virtual-tag-distance-range", null, false);
            PossibleButtons = new List<SearchFilterButton> { buttonDistance };
        }

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            if (filterState is not RouteFilterData data)
            {
                throw new System.ArgumentException("Route specific filter group must be set by RouteFilterData");
            }
            UpdateButtons(data);
        }

        private void UpdateButtons(RouteFilterData filterState)
        {
            if (!filterState.AffectsDistance)
            {
                buttonDistance.SetDisplay(false);
                buttonDistance.Selected = false;
                return;
            }

            buttonDistance.SetDisplay(true);
            buttonDistance.Selected = true;
            buttonDistance.Text = CreateText(filterState.Distance.From, filterState.Distance.To);
        }

        /// <summary>
        /// Example, metric: From 5000 and To 20000 give "&lt;prefix&gt; 5 - 20 &lt;unit&gt;".
        /// Example, English: From 5000 alone gives "&lt;prefix&gt; &gt; 3 &lt;unit&gt;", since 5000
        /// m is about 3.1 miles and f0 rounds it. With neither bound set, the result is an empty
        /// string.
        /// </summary>
        private string CreateText(int? min, int? max)
        {
            string res = "";
            string unitStr = GetDistanceUnit(unitSystem);

            if (min.HasValue && max.HasValue)
            {
                res = $"{DistanceStr} {ConvertDistance(min.Value, unitSystem):f0} - {ConvertDistance(max.Value, unitSystem):f0} {unitStr}";
            }
            else if (min.HasValue)
            {
                res = $"{DistanceStr} > {ConvertDistance(min.Value, unitSystem):f0} {unitStr}";
            }
            else if (max.HasValue)
            {
                res = $"{DistanceStr} < {ConvertDistance(max.Value, unitSystem):f0} {unitStr}";
            }

            return res;
        }

        /// <summary>
        /// Both helpers pick the target unit by the same test, so the converted numbers and the
        /// unit label always agree.
        /// </summary>
        private static double ConvertDistance(int meters, UnitSystem unitSystem)
        {
            return UnitConverter.ConvertLength(meters, Unit.Meter, unitSystem == UnitSystem.English ? Unit.Mile : Unit.Kilometer);
        }

        private static string GetDistanceUnit(UnitSystem unitSystem)
        {
            return UnitFormatter.FormatUnit(unitSystem == UnitSystem.English ? Unit.Mile : Unit.Kilometer);
        }
    }
}
