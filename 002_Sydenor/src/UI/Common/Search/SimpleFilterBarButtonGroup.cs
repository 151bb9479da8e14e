/*
 * One button per tag of a FilterTagGroup. The first UpdateButtons creates the buttons once, naming
 * each one group slug, "-", tag slug. Every call then selects a button when its tag is among the
 * filter state's selected tags and, when showOnlyCheckedTags is set, deactivates the unselected
 * ones. Buttons requires UpdateButtons to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Search;
using UnityEngine;

namespace Sydenor.UI.Common.Search {
    public class SimpleFilterBarButtonGroup : FilterBarButtonGroup {
        private readonly FilterTag[] filterButtonDefs;

        private List<SearchFilterButtonView> buttons;


        public SimpleFilterBarButtonGroup(FilterTagGroup group) {
            Slug = group.Slug;
            filterButtonDefs = group.Tags.ToArray();
        }

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags) {
            if (buttons == null) {
                buttons = new List<SearchFilterButtonView>();

                foreach (var td in filterButtonDefs) {
                    // A null icon lets the button load an icon named after the tag slug.
                    buttons.Add(AddButton(Slug + "-" + td.Slug, td.Name, null, td.Slug));
                }
            }

            foreach (var button in buttons) {
                var selected = filterState.SelectedTags.Contains(button.FilterTag);
                // When showOnlyCheckedTags is false every button stays active. When it is true
                // only the selected ones do.
                button.Active = !showOnlyCheckedTags || selected;
                // ForceSetButton keeps this sync from being forwarded to ButtonChecked as if the
                // user had clicked.
                ForceSetButton(selected, button);
            }
        }

        public override IReadOnlyList<SearchFilterButtonView> Buttons => buttons.Where(x => x.Active).ToList();
    }
}
