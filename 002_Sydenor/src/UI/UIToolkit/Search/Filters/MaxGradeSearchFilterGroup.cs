/*
 * Shows one filter chip summarising the route's maximum-slope range in percent, using the same
 * RouteFilterData check and text rules as the elevation group but with no unit conversion. When
 * the filter is inactive the chip is hidden, and its Selected state is left as it was.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Search;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class MaxGradeSearchFilterGroup : SearchFilterGroup
    {
        private readonly SearchFilterButton button;
        
        private string MaxGradeStr => I18n.Get(@"SearchFilterMaxGrade");

        public MaxGradeSearchFilterGroup()
        {
            Slug = @"virtual-tag-max-grade-range";
            button = AddButton("virtual-tag-max-grade-range", MaxGradeStr + " 0+ %", "virtual-tag-max-grade-range");
            PossibleButtons = new List<SearchFilterButton> { button };
        }
        
        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            if (filterState is not RouteFilterData data)
            {
                throw new ArgumentException(@"Route specific filter group must be set by RouteFilterData");
            }

            UpdateButtons(data);
        }

        private void UpdateButtons(RouteFilterData filterState)
        {
            if (!filterState.AffectsSlopeMax)
            {
                // Only hides the chip; unlike the elevation group, it does not clear Selected
                // here.
                button.SetDisplay(false);
                return;
            }

            button.SetDisplay(true);
            button.Selected = true;
            button.Text = CreateText(filterState.MaxSlope.Item1, filterState.MaxSlope.Item2);
        }

        /// <summary>
        /// With both bounds, the values are printed without a format specifier; a single bound uses
        /// f0, which for an int still prints the plain integer. For example, min 5 and max 12 give
        /// "label 5 - 12 %", and no bounds give an empty string.
        /// </summary>
        private string CreateText(int? min, int? max)
        {
            var result = @"";
            var unit = @"%";
            var str = MaxGradeStr;
            
            if (min.HasValue == true && max.HasValue == true)
            {
                result = $"{str} {min.Value} - {max.Value} {unit}";
            }
            else if (min.HasValue == true)
            {
                result = $"{str} > {min.Value:f0} {unit}";
            }
            else if (max.HasValue == true)
            {
                result = $"{str} < {max.Value:f0} {unit}";
            }

            return result;
        }
    }
}
