/*
 * Workout search filter bar that puts a group of duration buttons in front of the tag groups built
 * by the base bar. Each button press builds a new WorkoutFilterData from the current filterState.
 * "virtual-" tags change only the duration bounds and other tags change only the selected tag
 * list, while search text and the AllPublic flag are carried over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Workout.Search;
using Sydenor.UI.Common.Search;
using Sydenor.Backend.Search;

namespace Sydenor.UI.Workout.Search
{
    public class WorkoutFilterBarView : BaseFilterBarView
    {
        /// <summary>
        /// Tags with this prefix are not real tags; UpdateFilter maps them to duration bounds.
        /// </summary>
        private const string VirtualSlugPrefix            = "virtual-";
        public const  string VirtualSlugShort             = "virtual-short";
        public const  string VirtualSlugMedium            = "virtual-medium";
        public const  string VirtualSlugLong              = "virtual-long";
        public const  string VirtualSlugDuration          = "virtual-duration";
        /// <summary>
        /// Bounds for the duration buttons: short gets max 30, medium 30 to 60, and long min 60,
        /// where the first two WorkoutFilterData arguments are min and max.
        /// </summary>
        public const  int    DurationThresholdShort       = 30;
        public const  int    DurationThresholdLong        = 60;

        protected override void Populate(IReadOnlyList<FilterTagGroup> data)
        {
            base.Populate(data);
            // Inserted at index 0 so the duration group comes first.
            filterButtonGroups.Insert(0, new DurationSearchFilterBarButtonGroup());
        }
        
        protected override ISearchFilterData UpdateFilter(SearchFilterButtonView button)
        {
            // filterState must be a WorkoutFilterData; any other type makes this cast throw.
            var typedFilterData = (WorkoutFilterData) filterState;
            if (button.FilterTag.StartsWith(VirtualSlugPrefix))
            {
                // virtual-duration filter is selected if others of the same group are deselected
                if (button.FilterTag == VirtualSlugDuration || !button.Selected)
                {
                    // Both bounds null means no duration limit, and the tags are passed through
                    // unchanged.
                    return new WorkoutFilterData(
                        null, null,
                        typedFilterData.SearchedText,
                        typedFilterData.SelectedTags,
                        typedFilterData.AllPublic
                    );
                }

                if (button.FilterTag == VirtualSlugShort)
                {
                    return new WorkoutFilterData(
                        null, DurationThresholdShort,
                        typedFilterData.SearchedText,
                        typedFilterData.SelectedTags,
                        typedFilterData.AllPublic
                    );  
                }

                if (button.FilterTag == VirtualSlugMedium)
                {
                    return new WorkoutFilterData(
                        DurationThresholdShort, DurationThresholdLong,
                        typedFilterData.SearchedText,
                        typedFilterData.SelectedTags,
                        typedFilterData.AllPublic
                    );  
                }

                if (button.FilterTag == VirtualSlugLong)
                {
                    return new WorkoutFilterData(
                        DurationThresholdLong, null,
                        typedFilterData.SearchedText,
                        typedFilterData.SelectedTags,
                        typedFilterData.AllPublic
                    );  
                }

                // A prefixed tag that matches none of the four slugs throws.
                throw new ArgumentException("Unknown virtual tag");
            }
            else
            {
                // ToList makes a copy, so the current filter's tag list is not changed.
                List<string> selectedTags = typedFilterData.SelectedTags.ToList();
                if (button.Selected)
                {
                    // Add does not check for duplicates, and Remove drops only the first match.
                    selectedTags.Add(button.FilterTag);
                }
                else
                {
                    selectedTags.Remove(button.FilterTag);
                }
                // The duration bounds are kept, so the tag and duration choices combine.
                return new WorkoutFilterData(
                    typedFilterData.Duration.min,
                    typedFilterData.Duration.max, 
                    typedFilterData.SearchedText,
                    selectedTags,
                    typedFilterData.AllPublic
                );
            }
        }
    }
}
