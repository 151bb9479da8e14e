/*
 * Builds the country filter group. Each UpdateButtons call destroys every button from the previous
 * call and then creates one pre-selected button per listed country under the group's ButtonParent,
 * but only when the filter state is route filter data. Buttons returns a new list of the buttons
 * that are still active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Sys.RemoteAnalytics;
using UnityEngine;

namespace Sydenor.UI.Common.Search {
    public class CountryFilterBarButtonGroup : FilterBarButtonGroup {
        private readonly List<CountryFilterButtonExtraCrossView> buttons = new List<CountryFilterButtonExtraCrossView>();

        public CountryFilterBarButtonGroup() {
            Slug = "countries";
        }

        public override void UpdateButtons(Backend.Search.ISearchFilterData filterState, bool showOnlyCheckedTags) {
            // remove old
            buttons.ForEach(button => UnityEngine.Object.Destroy(button.gameObject));
            buttons.Clear();
            // add new
            if (filterState is Backend.Route.Search.Model.RouteFilterData filterData) {
                // Any other kind of filter state leaves the group empty, because the old buttons
                // were already removed above.
                filterData.Countries.ForEach(AddButton);
            }
        }

        private void AddButton(MPCommon.Messages.CountryIso3166 country) {
            // Created as selected so that the chip shows its cross. AddButton sets Selected before
            // it subscribes, so no ButtonChecked is raised here.
            var button = AddButton<CountryFilterButtonExtraCrossView>($"country_{country.TwoLetterCode}", true);
            button.Set(country);
            buttons.Add(button);
        }

        public override IReadOnlyList<SearchFilterButtonView> Buttons => buttons.Where(x => x.Active).ToList();
    }
}
