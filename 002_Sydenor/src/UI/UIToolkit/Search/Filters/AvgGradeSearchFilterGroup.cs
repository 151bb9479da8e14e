/*
 * Shows a single chip for the average grade range of a route search and hides it when the filter
 * does not constrain that range. The label is the localized prefix followed by the bounds in
 * percent. Which form it takes depends on which bounds are set.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class AvgGradeSearchFilterGroup : SearchFilterGroup
    {
        private readonly SearchFilterButton button;
        /// <summary>
        /// Read on every use, so each label picks up the language that is current when it is built.
        /// </summary>
        private string AvgGradeStr => I18n.Get("SearchFilterAvgGrade");

        public AvgGradeSearchFilterGroup()
        {
            Slug = "virtual-tag-avg-grade-range";
            // This is the initial label; the first update replaces it with the real bounds.
            button = AddButton("virtual-tag-avg-grade-range", $"{AvgGradeStr} 0+ %", "virtual-tag-avg-grade-range", null, false);
            PossibleButtons = new List<SearchFilterButton> { button };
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
            if (!filterState.AffectsSlopeAvg)
            {
                button.SetDisplay(false);
                return;
            }

            button.SetDisplay(true);
            button.Selected = true;
            button.Text = CreateText(filterState.AvgSlope.From, filterState.AvgSlope.To);
        }

        /// <summary>
        /// Examples: From 3 and To 8 give "&lt;prefix&gt; 3 - 8 %". From 5 alone gives
        /// "&lt;prefix&gt; &gt; 5 %". To 12 alone gives "&lt;prefix&gt; &lt; 12 %". With neither
        /// bound set, the result is an empty string.
        /// </summary>
        private string CreateText(int? min, int? max)
        {
            string res = "";
            const string unitStr = "%";

            if (min.HasValue && max.HasValue)
            {
                res = $"{AvgGradeStr} {min.Value} - {max.Value} {unitStr}";
            }
            else if (min.HasValue)
            {
                res = $"{AvgGradeStr} > {min.Value:f0} {unitStr}";
            }
            else if (max.HasValue)
            {
                res = $"{AvgGradeStr} < {max.Value:f0} {unitStr}";
            }

            return res;
        }
    }
}
