/*
 * Shows the duration part of a workout search filter bar. It has one general duration chip and
 * three preset chips: under 30, 30 to 60 and over 60 minutes. Each UpdateButtons call first checks
 * that the filter is a WorkoutFilterData, creates the four buttons on the first call, and then
 * sets which chips are visible and which are pressed from AffectsDuration and the Duration tuple.
 * A range that matches a preset exactly lights that preset; any other range hides the presets and
 * writes the range into the general chip. Buttons exposes only the chips that are currently
 * active.
 */
using System;
using Sydenor.Backend.Search;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Search;
using Sydenor.UI.Common.Search;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Styles;
using UnityEngine;


namespace Sydenor.UI.Workout.Search
{
    public class DurationSearchFilterBarButtonGroup : FilterBarButtonGroup
    {
        /// <summary>
        /// These minute boundaries feed both the preset labels and the tuple patterns in
        /// UpdateButtons. Changing them changes the label text and also which filter ranges count
        /// as a preset match.
        /// </summary>
        private const int DurationMediumMin = 30;
        private const int DurationMediumMax = 60;

        /// <summary>
        /// The translation is looked up on every read, so each label built from it uses the current
        /// language at build time.
        /// </summary>
        private string DurationStr => I18n.Get(Loc.SearchFilterDuration);

        /// <summary>
        /// This field stays null until the first UpdateButtons call, and the null check there on
        /// this field alone creates all four buttons.
        /// </summary>
        private SearchFilterButtonView buttonDuration;
        private SearchFilterButtonView buttonShort;
        private SearchFilterButtonView buttonMedium;
        private SearchFilterButtonView buttonLong;

        /// <summary>
        /// Any filter type other than WorkoutFilterData throws ArgumentException before any button
        /// is touched.
        /// </summary>
        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            WorkoutFilterData workoutFilter;
            if (filterState is WorkoutFilterData data)
            {
                workoutFilter = data;
            }
            else
            {
                throw new ArgumentException("Workout specific filter group must be set by WorkoutFilterData");
            }

            UpdateButtons(workoutFilter, showOnlyCheckedTags);
        }
        
        private void UpdateButtons(WorkoutFilterData filterState, bool showOnlyCheckedTags)
        {
            // The four buttons are added once, in this order, and later calls reuse them.
            if (buttonDuration == null)
            {
                buttonDuration = AddButton("virtual-duration", $"{DurationStr} 0+ min", null, "virtual-duration");
                buttonShort = AddButton("virtual-short", $"< {DurationMediumMin}min", 
                    "Images/Design3/MainScreen/Search/icon-duration-short", "virtual-short");
                buttonMedium = AddButton("virtual-medium", $"{DurationMediumMin}-{DurationMediumMax}min", 
                    "Images/Design3/MainScreen/Search/icon-duration-medium", "virtual-medium");
                buttonLong = AddButton("virtual-long", $"> {DurationMediumMax}min", 
                    "Images/Design3/MainScreen/Search/icon-duration-long", "virtual-long");
            }

            // Reset buttons to initial state
            if (!filterState.AffectsDuration)
            {
                // With no duration in the filter, the general chip is hidden. The three presets
                // are shown unpressed, unless showOnlyCheckedTags hides every unchecked chip.
                buttonDuration.Active = false;
                buttonShort.Active = buttonMedium.Active = buttonLong.Active = !showOnlyCheckedTags;
            
                ForceSetButton(false, buttonShort, buttonMedium, buttonLong);
            }
            else if (filterState.Duration is (null, DurationMediumMin))
            {
                // The tuple (null, 30) is the "under 30" preset. It stays visible and pressed,
                // while the other two presets follow showOnlyCheckedTags. The pattern needs an
                // exact match, so (0, 30) does not land here and falls through to the custom-range
                // branch.
                buttonDuration.Active = false;
                buttonShort.Active = true;
                buttonMedium.Active = buttonLong.Active = !showOnlyCheckedTags;
                
                ForceSetButton(true, buttonShort);
                ForceSetButton(false, buttonMedium, buttonLong);
            }
            else if (filterState.Duration is (DurationMediumMin, DurationMediumMax))
            {
                // Only the exact range (30, 60) selects the medium preset.
                buttonDuration.Active = false;
                buttonMedium.Active = true;
                buttonShort.Active = buttonLong.Active = !showOnlyCheckedTags;
                
                ForceSetButton(true, buttonMedium);
                ForceSetButton(false, buttonShort, buttonLong);
            }
            else if(filterState.Duration is (DurationMediumMax, null))
            {
                // The tuple (60, null) is the open-ended "over 60" preset.
                buttonDuration.Active = false;
                buttonLong.Active = true;
                buttonShort.Active = buttonMedium.Active = !showOnlyCheckedTags;

                ForceSetButton(true, buttonLong);
                ForceSetButton(false, buttonShort, buttonMedium);
            }
            else
            {
                // This branch handles any other range, for example (10, 45). The presets are
                // hidden regardless of showOnlyCheckedTags, and the general chip is shown pressed
                // with the text "<duration> 10-45 min".
                buttonDuration.Active = true;
                SetDurationText(filterState.Duration.min, filterState.Duration.max);
                
                buttonShort.Active = buttonMedium.Active = buttonLong.Active = false;
                ForceSetButton(true,  buttonDuration);
            }
        }

        private void SetDurationText(int? min, int? max)
        {
            // A missing max gives an open range, for example (90, null) shows "90+ min". A missing
            // min with a max set prints as 0, so (null, 45) shows "0-45 min".
            buttonDuration.Text = max == null ? $"{DurationStr} {min}+ min" : $"{DurationStr} {min ?? 0}-{max} min";
        }
        
        /// <summary>
        /// Each read builds a new list in the fixed order general, short, medium, long, keeping
        /// only active chips. It relies on UpdateButtons having created the buttons first.
        /// </summary>
        public override IReadOnlyList<SearchFilterButtonView> Buttons => new SearchFilterButtonView[]{buttonDuration, buttonShort, buttonMedium, buttonLong}.Where(x => x.Active).ToList();
    }
}
