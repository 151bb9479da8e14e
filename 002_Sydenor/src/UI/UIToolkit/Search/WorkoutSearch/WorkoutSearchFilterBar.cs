/*
 * Builds a row of workout search filter buttons and turns each button click into a new
 * WorkoutFilterData. Init stores the current filter and creates the groups: a
 * non-official-workouts toggle, a duration group, then one group per supplied tag group. It also
 * hooks each group's check and refresh callbacks back into this bar. Every click goes through
 * ButtonStateChanged, which derives the next filter, redraws the row through UpdateState and then
 * raises FilterChanged. The stored filter must be a WorkoutFilterData, since UpdateFilter casts
 * it. NestedNavigation links the buttons to outer navigation targets once the groups exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Search;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Search;
using Sydenor.UI.Common.Search;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Search.Filters;
using PeldaRia.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Search.WorkoutSearch
{
    public class WorkoutSearchFilterBar
    {

        public VisualElement Root { get; private set; }
        /// <summary>
        /// Raised with the new filter after the row has already been redrawn for it.
        /// </summary>
        public Action<ISearchFilterData> FilterChanged { get; set; }
        private const string NonOfficialWorkoutsTag = "non-official-workouts";
        /// <summary>
        /// Slugs with this prefix do not name real tags; UpdateFilter maps them to duration bounds
        /// instead of adding them to SelectedTags.
        /// </summary>
        private const string VirtualSlugPrefix = "virtual-";
        public const string VirtualSlugShort = VirtualSlugPrefix + "short";
        public const string VirtualSlugMedium = VirtualSlugPrefix + "medium";
        public const string VirtualSlugLong = VirtualSlugPrefix + "long";
        public const string VirtualSlugDuration = VirtualSlugPrefix + "duration";

        /// <summary>
        /// Duration bounds used by the virtual slugs: short gives (null, 30), medium (30, 60) and
        /// long (60, null).
        /// </summary>
        public const int DurationThresholdShort = 30;
        public const int DurationThresholdLong = 60;

        private readonly List<SearchFilterGroup> filterButtonGroups = new List<SearchFilterGroup>();
        private readonly List<VisualElement> separators = new List<VisualElement>();

        private ISearchFilterData filterState;
        /// <summary>
        /// Init and UpdateFilter both OR their argument in, so once true this stays true until
        /// UpdateState clears it because it would hide every button.
        /// </summary>
        private bool showOnlyCheckedTags;

        public WorkoutSearchFilterBar(VisualElement root)
        {
            Root = root;
            root.Clear();
        }

        public void Init(IReadOnlyList<FilterTagGroup> data, ISearchFilterData filter, bool showOnlyChecked = false)
        {
            filterState = filter;
            showOnlyCheckedTags |= showOnlyChecked;
            Populate(data);

            foreach (var x in filterButtonGroups)
            {
                x.ButtonChecked = ButtonStateChanged;
                x.ButtonsRefreshed = UpdateState;
            }

            // Populate only builds group objects; the row is emptied here and filled by
            // UpdateState.
            Root.Clear();
            UpdateState();
        }

        public void UpdateFilter(ISearchFilterData filter, bool showOnlyChecked = false)
        {
            filterState = filter;
            showOnlyCheckedTags |= showOnlyChecked;
            UpdateState();
        }

        private VisualElement CreateSeparator()
        {
            var element = new VisualElement
            {
                name = "separator"
            };
            element.AddToClassList("filter-separator");

            return element;
        }

        /// <summary>
        /// Group order here is the display order. One separator is made per group, but UpdateState
        /// hands them out only to groups with visible buttons, so a separator's index does not
        /// match its group.
        /// </summary>
        protected virtual void Populate(IReadOnlyList<FilterTagGroup> data)
        {
            // The toggle counts as checked only when the filter is a WorkoutFilterData with
            // AllPublic set.
            filterButtonGroups.Add(new SingleButtonFilterGroup(NonOfficialWorkoutsTag,
                I18n.Get("NonOfficialWorkoutsIncluded"),
                (filter) => filter is WorkoutFilterData && ((WorkoutFilterData)filter).AllPublic));
            filterButtonGroups.Add(new DurationSearchFilterGroup());
            data.ForEach(x => filterButtonGroups.Add(new SearchFilterGroup(x)));
            separators.AddRange(filterButtonGroups.Select(x => CreateSeparator()));
        }

        /// <summary>
        /// Rebuilds the row from scratch. Every button of every group is added, hidden ones
        /// included, and a separator follows each group with at least one visible button. Example:
        /// groups A, B, C with 2, 0 and 1 visible buttons get separators[0] after A and
        /// separators[1] after C, and separators[1] is then hidden as the last one.
        /// </summary>
        private void UpdateState()
        {
            Root.Clear();
            var separatorId = 0;

            separators.ForEach(x => x.SetDisplay(false));
            // Groups decide which buttons are shown from the filter and the only-checked flag, so
            // this must run before visibility is counted.
            filterButtonGroups.ForEach(x => x.UpdateButtons(filterState, showOnlyCheckedTags));
            VisualElement lastAddedSeparator = null;
            var visibleButtonsCount = 0;

            foreach (var filterButtonGroup in filterButtonGroups)
            {
                foreach (var button in filterButtonGroup.Buttons)
                {
                    Root.Add(button.Root);
                }

                var filterCount = filterButtonGroup.Buttons.Count(x => x.GetDisplay());

                if (filterCount == 0)
                {
                    continue;
                }

                visibleButtonsCount += filterCount;
                lastAddedSeparator = separators[separatorId++];
                lastAddedSeparator.SetDisplay(filterCount > 0);
                Root.Add(lastAddedSeparator);
            }

            // When only-checked mode leaves nothing visible, the mode is turned off and the row is
            // rebuilt with all tags.
            if (visibleButtonsCount == 0)
            {
                showOnlyCheckedTags = false;
                UpdateState();
                return;
            }

            // Hides the trailing separator so the row doesn't end with one.
            if (lastAddedSeparator != null)
            {
                lastAddedSeparator.SetDisplay(false);
            }
        }

        /// <summary>
        /// Returns a new filter with one button's change applied, copying the other fields from the
        /// current state. A deselected virtual slug, or the generic duration slug, clears both
        /// duration bounds. An unknown virtual slug throws ArgumentException.
        /// </summary>
        protected ISearchFilterData UpdateFilter(string slug, bool buttonSelected)
        {
            var workoutFilterData = (WorkoutFilterData)filterState;

            if (slug.StartsWith(VirtualSlugPrefix))
            {
                if (slug == VirtualSlugDuration || !buttonSelected)
                {
                    return new WorkoutFilterData(null, null, workoutFilterData.SearchedText,
                        workoutFilterData.SelectedTags, workoutFilterData.AllPublic);
                }

                if (slug == VirtualSlugShort)
                {
                    return new WorkoutFilterData(null, DurationThresholdShort, workoutFilterData.SearchedText,
                        workoutFilterData.SelectedTags, workoutFilterData.AllPublic);
                }

                if (slug == VirtualSlugMedium)
                {
                    return new WorkoutFilterData(DurationThresholdShort, DurationThresholdLong,
                        workoutFilterData.SearchedText, workoutFilterData.SelectedTags,
                        workoutFilterData.AllPublic);
                }

                if (slug == VirtualSlugLong)
                {
                    return new WorkoutFilterData(DurationThresholdLong, null, workoutFilterData.SearchedText,
                        workoutFilterData.SelectedTags, workoutFilterData.AllPublic);
                }

                throw new ArgumentException($"Unknown virtual tag");
            }

            // The non-official toggle maps straight to AllPublic and keeps the current duration.
            if (slug == NonOfficialWorkoutsTag)
            {
                return new WorkoutFilterData(workoutFilterData.Duration.Item1,
                    workoutFilterData.Duration.Item2, workoutFilterData.SearchedText,
                    workoutFilterData.SelectedTags, buttonSelected);
            }

            // Tags are copied so the current filter isn't changed; selecting appends the slug and
            // deselecting removes its first occurrence.
            var tags = workoutFilterData.SelectedTags.ToList();

            if (buttonSelected)
            {
                tags.Add(slug);
            }
            else
            {
                tags.Remove(slug);
            }

            return new WorkoutFilterData(workoutFilterData.Duration.Item1, workoutFilterData.Duration.Item2,
                workoutFilterData.SearchedText, tags,
                workoutFilterData.AllPublic);
        }

        private void ButtonStateChanged(string slug, bool buttonSelected)
        {
            // State is replaced and redrawn before listeners hear of it, so handlers see a row
            // that already matches the new filter.
            filterState = UpdateFilter(slug, buttonSelected);

            UpdateState();
            FilterChanged?.Invoke(filterState);
        }

        /// <summary>
        /// Links PossibleButtons rather than only the shown Buttons, so buttons hidden now still
        /// have navigation when they appear. Left and right are resolved relative to Root.
        /// </summary>
        public void NestedNavigation(UitkNavigation navigation,
            UitkNavigation.NavTarget up = default, UitkNavigation.NavTarget down = default,
            UitkNavigation.NavTarget left = default, UitkNavigation.NavTarget right = default)
        {
            foreach (var button in filterButtonGroups.SelectMany(x => x.PossibleButtons).Select(x => x.ButtonElement)
                         .ToList())
            {
                button.Navigation(navigation)
                    .Left(Root, left)
                    .Right(Root, right)
                    .Down(down)
                    .Up(up);
            }
        }
    }
}
