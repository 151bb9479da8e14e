/*
 * Builds the workout search filter panel and keeps a WorkoutFilterData that follows the user's
 * choices. SetData stores the incoming data, sets up a duration range slider in minutes, adds one
 * tag section per tag group except the duration group, adds an all-public toggle, and then enables
 * listening. Each later change to the slider, a tag or the toggle replaces FilterData with a new
 * instance that copies the other fields. WorkoutFilterSetup carries the slider bounds and tag
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Workout.Search;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Search;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Unit = PeldaRia.Utils.Units.Unit;

namespace Sydenor.UI.Workout.Search.FilterPanel
{
    public class WorkoutFilterSetup
    {
        /// <summary>
        /// Lower and upper bounds for the duration slider, passed unchanged to SetRange.
        /// </summary>
        public (int Min, int Max) DurationRange { get; set; }
        
        [CanBeNull]
        public IReadOnlyList<WorkoutTagGroup> Tags { get; set; }
    }
    
    public class WorkoutFilterPanelView : FilterPanelView
    {
        private const string DurationSlug = "duration";
        
        [NotNull]
        public WorkoutFilterData FilterData { get; private set; }

        private RangeSliderView durationSliderView;
        
        protected override void Initialize()
        {
            base.Initialize();
            durationSliderView = CreateSliderSection("durationSliderView", I18n.Get("SearchFilterDuration"));
        }

        public void SetData(WorkoutFilterData data, WorkoutFilterSetup setup)
        {
            // Stored first because CreateSection reads FilterData.SelectedTags to preselect the
            // tag buttons.
            FilterData = data;

            durationSliderView.SetRange((setup.DurationRange.Min, setup.DurationRange.Max));
            
            durationSliderView.Values = (data.Duration.Item1, data.Duration.Item2);
            durationSliderView.Unit = UnitFormatter.FormatUnit(Unit.Minute);

            PopulateTagSections(setup.Tags ?? Array.Empty<WorkoutTagGroup>());
            CreatePublicToggleSection(data.AllPublic);
            
            // Set only after the controls are populated; the slider and tag handlers return early
            // while it is false.
            listeningEnabled = true;
        }

        protected override void OnResetButton()
        {
            base.OnResetButton();
            durationSliderView.SetValuesToDefault();
        }

        private void CreateSection(WorkoutTagGroup group)
        {
            var section = AddSection(group.Name + "_section", group.Name);
            var tagListView = UIRect.Create<WorkoutTagListView>("tagListView");
            tagListView.ShowTitle = false;
            tagListView.SetGroup(group, FilterData.SelectedTags);
            tagListView.SelectionChanged = OnTagsChanged;
            // Shares the section's callback so changes inside the tag list can request navigation
            // updates.
            tagListView.NeedsNavigationUpdate = section.NeedsNavigationUpdate;

            section.AddItem(tagListView);
            tagLists.Add(tagListView);
        }
        
        /// <summary>
        /// The duration group is skipped because duration has its own slider. Groups must not be
        /// null here; SetData passes an empty list when setup.Tags is null.
        /// </summary>
        private void PopulateTagSections(IEnumerable<WorkoutTagGroup> groups)
        {
            foreach (var group in groups)
            {
                if (group.Slug.Equals(DurationSlug))
                {
                    continue;
                }

                CreateSection(group);
            }

            NeedsLayoutChildren = true;
        }

        private void CreatePublicToggleSection(bool allPublic)
        {
            var extraSection = AddSection("extra_section", "");
            var toggleItem = UIRect.Create<FilterPanelToggleSectionView>();
            toggleItem.SetText(I18n.Get("SearchWorkoutsAllPublicToggle"));
            // Set before the handler below is attached, so applying the initial state finds no
            // subscriber and does not rebuild FilterData.
            toggleItem.IsOn = allPublic;
            toggleItem.OnValueChanged += () =>
            {
                // Copies every other field and takes the all-public flag from the toggle's current
                // state.
                FilterData = new WorkoutFilterData(
                    FilterData.Duration.Item1,
                    FilterData.Duration.Item2,
                    FilterData.SearchedText,
                    FilterData.SelectedTags,
                    toggleItem.IsOn
                );
            };
            extraSection.AddItem(toggleItem);
        }

        protected override void OnSlidersChanged(float? min, float? max)
        {
            if (!listeningEnabled) return;
            
            // The converter turns the slider's nullable minimum and maximum into the two duration
            // values stored in the filter data.
            var (duration1, duration2) = FilterDataConvertor.ConvertDurationToData((min, max));
            FilterData = new WorkoutFilterData(duration1, duration2, FilterData.SearchedText, FilterData.SelectedTags, FilterData.AllPublic);
        }

        protected override void OnTagsChanged(FilterButtonExtraCrossView tagButton)
        {
            if (!listeningEnabled) return;

            // Selecting appends the tag and drops duplicates, and deselecting removes it. Example:
            // with [a, b], selecting b again stays [a, b], and deselecting a gives [b].
            var selectedItems = tagButton.Selected
                ? FilterData.SelectedTags.Concat(new[] {tagButton.FilterTag}).Distinct().ToList()
                : FilterData.SelectedTags.Except(new[] {tagButton.FilterTag}).ToList();
            
            FilterData = new WorkoutFilterData(FilterData.Duration.Item1, FilterData.Duration.Item2, FilterData.SearchedText, selectedItems, FilterData.AllPublic);
        }
    }
}
