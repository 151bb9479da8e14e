using PeldaRia.UI;
using PeldaRia.UI.Analytics.Basic;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Workout.Search;
using Sydenor.Tests.Support;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Workout.Search.FilterPanel;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class RouteSearchFilterTests
    {
        [Fact]
        public void Typed_distances_and_climbs_become_meters_and_back_rounded_to_whole_user_units()
        {
            // The filter panel's "max 10" in km (metric) and in miles (English) asks for these meters.
            Assert.Equal(10000, FilterDataConvertor.ConvertDistanceToData(10, UnitSystem.Metric));
            Assert.Equal(16093, FilterDataConvertor.ConvertDistanceToData(10, UnitSystem.English));
            // Back in the panel: 1500 m is 2 km (away from zero), 800 m is 1 km, 9200 m 6 miles.
            Assert.Equal(2, FilterDataConvertor.ConvertDistanceToUser(1500, UnitSystem.Metric));
            Assert.Equal(1, FilterDataConvertor.ConvertDistanceToUser(800, UnitSystem.Metric));
            Assert.Equal(6, FilterDataConvertor.ConvertDistanceToUser(9200, UnitSystem.English));
            // Climbs: feet in English, meters kept in metric.
            Assert.Equal(610, FilterDataConvertor.ConvertAscendedToData(2001, UnitSystem.English));
            Assert.Equal(2001, FilterDataConvertor.ConvertAscendedToUser(610, UnitSystem.English));
            Assert.Equal(610, FilterDataConvertor.ConvertAscendedToData(610, UnitSystem.Metric));
        }

        [Fact]
        public void The_stepped_climb_slider_spreads_uneven_ranges_evenly_and_clamps_its_ends()
        {
            int[] steps = { 0, 10, 100 };
            Assert.Equal(0.75f, FilterDataConvertor.ConvertToRelative(steps, 55), 3);
            Assert.Equal(55, FilterDataConvertor.ConvertFromRelative(steps, 0.75f));
            Assert.Equal(0.5f, FilterDataConvertor.ConvertToRelative(steps, 10), 3);
            // Outside the steps: the ends of the slider, and values past them come back as the last step.
            Assert.Equal(0f, FilterDataConvertor.ConvertToRelative(steps, -5));
            Assert.Equal(1f, FilterDataConvertor.ConvertToRelative(steps, 500));
            Assert.Equal(100, FilterDataConvertor.ConvertFromRelative(steps, 1.5f));
            Assert.Equal(0, FilterDataConvertor.ConvertFromRelative(steps, -1f));
        }

        [Fact]
        public void The_workout_filter_panel_is_filled_from_a_setup_with_no_tag_groups()
        {
            using var ioc = new TestIoC(Fake<IUiAnalyticsManager>.Of((name, _) =>
                name == nameof(IUiAnalyticsManager.CreateInteractionDataCollector) ? new InteractionAnalyticsEventDataCollector() : null));
            var panel = UIRect.Create<WorkoutFilterPanelView>(name: "filterPanel");

            var filter = WorkoutFilterData.DefaultState;

            // No tag sections, and the panel holds the filter it was given.
            panel.SetData(filter, new WorkoutFilterSetup { DurationRange = (1, 180), Tags = null });

            Assert.Equal(filter, panel.FilterData);
        }
    }
}
