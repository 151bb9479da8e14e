/*
 * Turns the distance and ascent ranges of a route filter into two filter-bar buttons whose
 * captions show each range in metric or English units. The public UpdateButtons accepts only
 * RouteFilterData and hands it to the private overload. That overload creates both buttons on
 * first use, marks each active when its range is set, builds captions through CreateText and
 * passes the active buttons to ForceSetButton. The Buttons list then reports only the active
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.UI.Common.Search;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Route.Search
{
    public class DistanceAscendedFilterBarButtonGroup : FilterBarButtonGroup
    {
        private const string DistanceTag = "virtual-tag-distance-range";
        private const string AscendTag = "virtual-tag-ascend-range";

        SearchFilterButtonView distanceButton;
        SearchFilterButtonView ascendedButton;

        private readonly UnitSystem unitSystem;

        /// <summary>
        /// The unit system is fixed for the object's lifetime, and every caption is converted with
        /// it.
        /// </summary>
        public DistanceAscendedFilterBarButtonGroup(UnitSystem untSystem) => unitSystem = untSystem;

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            // Any other ISearchFilterData type, or null, ends in the ArgumentException below.
            var workoutFilterData = filterState as RouteFilterData;
            if (workoutFilterData == null)
            {
                throw new ArgumentException("Workout specific filter group must be set by WorkoutFilterData");
            }

            UpdateButtons(workoutFilterData);
        }

        private void UpdateButtons(RouteFilterData filterState)
        {
            // Both buttons are created together on the first call and reused after that, each with
            // its tag constant as both the first and last AddButton argument.
            if (distanceButton == null)
            {
                distanceButton = AddButton(DistanceTag, "", null, DistanceTag);
                ascendedButton = AddButton(AscendTag, "", null, AscendTag);
            }
            
            distanceButton.Active = filterState.AffectsDistance;
            ascendedButton.Active = filterState.AffectsAscend;

            var usedButtons = new List<SearchFilterButtonView>();
            if (filterState.AffectsDistance)
            {
                distanceButton.Text = CreateText(DistanceTag, filterState.Distance.Item1, filterState.Distance.Item2);
                usedButtons.Add(distanceButton);
            }

            if (filterState.AffectsAscend)
            {
                ascendedButton.Text = CreateText(AscendTag, filterState.Ascended.Item1, filterState.Ascended.Item2);
                usedButtons.Add(ascendedButton);
            }

            // ForceSetButton is skipped when neither range is set.
            if (usedButtons.Count > 0)
            {
                ForceSetButton(true, usedButtons.ToArray());
            }
        }

        /// <summary>
        /// Any slug other than DistanceTag is treated as ascent. Values are rounded to whole units
        /// by f0. In metric, a distance of 5000 to 20000 metres gives "Distance 5 - 20" followed by
        /// the kilometre label. One bound gives "&gt; min" or "&lt; max", and no bounds returns an
        /// empty string.
        /// </summary>
        private string CreateText(string slug, int? min, int? max)
        {
            string text = "";
            var distanceUnit = slug == DistanceTag ? GetDistanceUnit(unitSystem) : GetAscendedUnit(unitSystem);
            var convert = slug == DistanceTag ? new Func<int, UnitSystem, double>(ConvertDistance) : ConvertAscended;
            var distanceFormat = slug == DistanceTag ? "Distance" : "Ascended";

            if (min != null && max != null)
            {
                text = $"{distanceFormat} {convert(min.Value, unitSystem):f0} - {convert(max.Value, unitSystem):f0} {distanceUnit}";
            }
            else if (min != null)
            {
                text = $"{distanceFormat} > {convert(min.Value, unitSystem):f0} {distanceUnit}";
            }
            else if (max != null)
            {
                text = $"{distanceFormat} < {convert(max.Value, unitSystem):f0} {distanceUnit}";
            }

            return text;
        }

        /// <summary>
        /// Ascent stays in metres for metric and becomes feet for English, while distance below
        /// uses kilometres or miles.
        /// </summary>
        private static double ConvertAscended(int meters, UnitSystem unitSystem)
        {
            return UnitConverter.ConvertLength(meters, Unit.Meter, unitSystem == UnitSystem.English ? Unit.Foot : Unit.Meter);
        }
        
        private static double ConvertDistance(int meters, UnitSystem unitSystem)
        {
            return UnitConverter.ConvertLength(meters, Unit.Meter, unitSystem == UnitSystem.English ? Unit.Mile : Unit.Kilometer);
        }

        private static string GetDistanceUnit(UnitSystem unitSystem)
        {
            return UnitFormatter.FormatUnit(unitSystem == UnitSystem.English ? Unit.Mile : Unit.Kilometer);
        }
        private static string GetAscendedUnit(UnitSystem unitSystem) {
            return UnitFormatter.FormatUnit(unitSystem == UnitSystem.English ? Unit.Foot : Unit.Meter);
        }


        /// <summary>
        /// Builds a new list on each read. UpdateButtons must have run once first, because the two
        /// buttons are only created there.
        /// </summary>
        public override IReadOnlyList<SearchFilterButtonView> Buttons => new[] { distanceButton, ascendedButton }.Where(x => x.Active).ToList();
    }
}
