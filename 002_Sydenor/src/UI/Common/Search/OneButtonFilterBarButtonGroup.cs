/*
 * A filter group holding at most one pre-selected button, whose tag and label are fixed at
 * construction. Each UpdateButtons call destroys the previous button and creates a new one only
 * when the shouldShowButton predicate accepts the current filter state. The showOnlyCheckedTags
 * flag is ignored.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Search;

namespace Sydenor.UI.Common.Search {
    public class OneButtonFilterBarButtonGroup : FilterBarButtonGroup {
        private readonly string tag;
        private readonly string title;
        private readonly Func<ISearchFilterData, bool> shouldShowButton;

        private FilterButtonExtraCrossView button;


        /// <summary>
        /// The tag is both the button's filter tag and part of its object name, "button_" plus tag.
        /// </summary>
        public OneButtonFilterBarButtonGroup(string tag, string title, Func<ISearchFilterData, bool> shouldShowButton) {
            this.tag = tag;
            this.title = title;
            this.shouldShowButton = shouldShowButton;
        }

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags) {
            if (button != null) {
                UnityEngine.Object.Destroy(button.gameObject);
                button = null;
            }

            if (shouldShowButton.Invoke(filterState)) {
                AddButton();
            }
        }

        private void AddButton() {
            button = AddButton<FilterButtonExtraCrossView>("button_" + tag, true);
            // The null sprite together with autoLoadIcon false means no icon is looked up by tag,
            // so the button shows text only.
            button.Set(title, null, tag, false);
        }

        /// <summary>
        /// Gives an empty list when there is no button or the button is inactive. Otherwise the
        /// list holds that single button.
        /// </summary>
        public override IReadOnlyList<SearchFilterButtonView> Buttons => button?.Active ?? false ? new List<SearchFilterButtonView>() { button } : new List<SearchFilterButtonView>();
    }
}
