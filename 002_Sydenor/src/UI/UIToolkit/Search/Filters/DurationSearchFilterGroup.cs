/*
 * Maps a workout duration filter onto four chips: short, medium and long presets bounded by
 * WorkoutFilterData.ShortSlotDuration and MediumSlotDuration, plus a custom chip with a free-form
 * label. An update first checks whether the range matches a preset exactly. If it does, that
 * preset is shown and selected, and the other presets are deselected and shown only when
 * showOnlyCheckedTags is false. Any other range hides every preset and shows the custom chip with
 * its bounds.
 */
using System.Collections.Generic;
using Sydenor.Backend.Search;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Search;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class DurationSearchFilterGroup : SearchFilterGroup
    {
        private readonly SearchFilterButton buttonDuration;
        private readonly SearchFilterButton buttonShort;
        private readonly SearchFilterButton buttonMedium;
        private readonly SearchFilterButton buttonLong;
        private string DurationStr => I18n.Get("SearchFilterDuration");

        public DurationSearchFilterGroup()
        {
            Slug = "virtual-duration";
            // The preset labels come from the same WorkoutFilterData slot constants that
            // UpdateButtons compares against, so changing those constants moves the labels and the
            // matching together.
            buttonDuration = AddButton("virtual-duration", $"{DurationStr} 0+ min", "virtual-duration", null, false);
            buttonShort = AddButton("virtual-short", $"< {WorkoutFilterData.ShortSlotDuration}min", "virtual-short", "Images/Design3/MainScreen/Search/icon-duration-short", false);
            buttonMedium = AddButton("virtual-medium", $"{WorkoutFilterData.ShortSlotDuration}-{WorkoutFilterData.MediumSlotDuration}min", "virtual-medium", "Images/Design3/MainScreen/Search/icon-duration-medium", false);
            buttonLong = AddButton("virtual-long", $"> {WorkoutFilterData.MediumSlotDuration}min", "virtual-long", "Images/Design3/MainScreen/Search/icon-duration-long", false);
            PossibleButtons = new List<SearchFilterButton> { buttonDuration, buttonShort, buttonMedium, buttonLong };
        }

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            if (filterState is not WorkoutFilterData data)
            {
                throw new System.ArgumentException("Workout specific filter group must be set by WorkoutFilterData");
            }
            UpdateButtons(data, showOnlyCheckedTags);
        }

        private void UpdateButtons(WorkoutFilterData filterState, bool showOnlyCheckedTags)
        {
            // With no duration filter, the custom chip is hidden and the presets are deselected.
            // They stay visible as options only when unchecked tags are shown.
            if (!filterState.AffectsDuration)
            {
                buttonDuration.SetDisplay(false);
                buttonShort.SetDisplay(!showOnlyCheckedTags);
                buttonMedium.SetDisplay(!showOnlyCheckedTags);
                buttonLong.SetDisplay(!showOnlyCheckedTags);
                buttonShort.Selected = false;
                buttonMedium.Selected = false;
                buttonLong.Selected = false;
            }
            else if (filterState.Duration.min == null && filterState.Duration.max == WorkoutFilterData.ShortSlotDuration)
            {
                buttonDuration.SetDisplay(false);
                buttonShort.SetDisplay(true);
                buttonMedium.SetDisplay(!showOnlyCheckedTags);
                buttonLong.SetDisplay(!showOnlyCheckedTags);
                buttonShort.Selected = true;
                buttonMedium.Selected = false;
                buttonLong.Selected = false;
            }
            else if (filterState.Duration.min == WorkoutFilterData.ShortSlotDuration && filterState.Duration.max == WorkoutFilterData.MediumSlotDuration)
            {
                buttonDuration.SetDisplay(false);
                buttonMedium.SetDisplay(true);
                buttonShort.SetDisplay(!showOnlyCheckedTags);
                buttonLong.SetDisplay(!showOnlyCheckedTags);
                buttonShort.Selected = false;
                buttonMedium.Selected = true;
                buttonLong.Selected = false;
            }
            else if (filterState.Duration.min == WorkoutFilterData.MediumSlotDuration && filterState.Duration.max == null)
            {
                buttonDuration.SetDisplay(false);
                buttonLong.SetDisplay(true);
                buttonShort.SetDisplay(!showOnlyCheckedTags);
                buttonMedium.SetDisplay(!showOnlyCheckedTags);
                buttonShort.Selected = false;
                buttonMedium.Selected = false;
                buttonLong.Selected = true;
            }
            else
            {
                buttonDuration.SetDisplay(true);
                SetDurationText(filterState.Duration.min, filterState.Duration.max);
                buttonShort.SetDisplay(false);
                buttonMedium.SetDisplay(false);
                buttonLong.SetDisplay(false);
                buttonDuration.Selected = true;
            }
        }

        /// <summary>
        /// Examples: min 20 with no max gives "&lt;prefix&gt; 20+ min". No min with max 45 gives
        /// "&lt;prefix&gt; 0-45 min". Min 10 with max 30 gives "&lt;prefix&gt; 10-30 min".
        /// </summary>
        private void SetDurationText(int? min, int? max)
        {
            if (max == null)
            {
                buttonDuration.Text = $"{DurationStr} {min}+ min";
            }
            else
            {
                buttonDuration.Text = $"{DurationStr} {min ?? 0}-{max} min";
            }
        }
    }
}
