/*
 * Fills a tag list with one button per tag in a group, labelled with the tag's name, keyed by its
 * slug, and shown selected when that slug is in the given selected-tags list.
 */
using System.Collections.Generic;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Search.FilterPanel;
using PeldaRia.UI;
using PeldaRia.Utils;

namespace Sydenor.UI.Workout.Search.FilterPanel
{
    public class WorkoutTagListView : TagListView
    {
        public void SetGroup(WorkoutTagGroup group, List<string> selectedTags)
        {
            group.Tags.ForEach(t => AddButton(t, selectedTags.Contains(t.Slug)));
        }

        private void AddButton(WorkoutTag tagData, bool selected)
        {
            AddButton(tagData.Name, tagData.Slug, selected);
        }
    }
}
