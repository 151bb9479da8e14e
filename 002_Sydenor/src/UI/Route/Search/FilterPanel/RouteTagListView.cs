using System.Collections.Generic;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Search.FilterPanel;
using PeldaRia.Utils;

namespace Sydenor.UI.Route.Search.FilterPanel
{
    /// <summary>
    /// A tag list filled from one route tag group.
    /// </summary>
    public class RouteTagListView : TagListView
    {
        public void SetGroup(RouteTagGroupData group, List<string> selectedTags)
        {
            SetTitle(group.Name);
            // One button per tag: its name is the caption and its slug is the filter tag. The
            // button starts selected when selectedTags contains that slug.
            group.Tags.ForEach(t =>
            {
                AddButton(t, selectedTags.Contains(t.Slug));
            });
        }

        private void AddButton(RouteTagData tagData, bool selected)
        {
            AddButton(tagData.Name, tagData.Slug, selected, null);
        }
    }
}
