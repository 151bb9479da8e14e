/*
 * Desktop version of the partner screen. It uses a desktop title view and adds a directional
 * navigation graph over the screen's controls. UpdateNavigation clears and rebuilds that graph
 * whenever the set of visible rows in either list changes. It registers the close button, the
 * filter controls and every visible row. It then links them by direction and makes the close
 * button the starting node. Rows in one list link sideways to the first row of the other list, or
 * fall back to the close button or the search input when that list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnersScreenDesktop : VirtualPartnersScreenBase
    {
        private UINavigation navigation;

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Visible rows change as the lists scroll or reload, so each change rebuilds the graph
            // to register the current rows.
            availablePartnersList.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            selectedPartnersList.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            // The navigation component is on this screen, so the sibling-index change below moves
            // the screen itself one place earlier among its siblings.
            navigation = this.AddComponent<UINavigation>();
            navigation.AnimateTransition = false;

            int siblingIndex = navigation.transform.GetSiblingIndex();
            navigation.transform.SetSiblingIndex(siblingIndex-1);

            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // While navigation is disabled the graph is left as it is.
            if (!navigation.enabled)
                return;
            navigation.Clear();
            
            var titleCloseButton = navigation.Add(titleView.CloseButton.ButtonComponent);

            var filterTimeButton = navigation.Add(availablePartnersFilter.TimeSortButton.ButtonComponent);
            var filterWattkgButton = navigation.Add(availablePartnersFilter.WattkgSortButton.ButtonComponent);
            var filterSearchButton = navigation.Add(availablePartnersFilter.SearchButton.ButtonComponent);
            var filterSearchInput = navigation.Add(availablePartnersFilter.SearchInput.InputFieldComponent);

            var availableItems = new List<Node>();
            foreach (UIListViewItem item in availablePartnersList.VisibleItems.Values)
            {
                var node = navigation.Add(item.SelectableComponent);
                availableItems.Add(node);
            }

            var selectedItems = new List<Node>();
            foreach (UIListViewItem item in selectedPartnersList.VisibleItems.Values)
            {
                var node = navigation.Add(item.SelectableComponent);
                selectedItems.Add(node);
            }

            var firstAvailableItem = availableItems.FirstOrDefault();
            var firstSelectedItem = selectedItems.FirstOrDefault();

            titleCloseButton
                .Left(filterSearchInput)
                .Down(firstSelectedItem ?? firstAvailableItem);

            filterSearchInput
                .Right(filterSearchButton)
                .Up(titleCloseButton)
                .Down(firstAvailableItem);

            filterSearchButton
                .Left(filterSearchInput)
                .Down(firstAvailableItem)
                .Right(filterTimeButton)
                .Up(titleCloseButton);

            filterTimeButton
                .Left(filterSearchButton)
                .Down(firstAvailableItem)
                .Right(filterWattkgButton)
                .Up(titleCloseButton);

            filterWattkgButton
                .Left(filterTimeButton)
                .Down(firstAvailableItem)
                .Up(titleCloseButton)
                .Right(firstSelectedItem ?? titleCloseButton);

            // Available rows form a vertical chain: the first row's up goes to the search input
            // and the last row's down is null. With 3 rows, row 0 goes up to the input and row 2
            // has no down. Every row's right goes to the first selected row or the close button.
            for (int i = 0; i < availableItems.Count; i++)
            {
                Node av = i > 0 ? availableItems[i - 1] : filterSearchInput;
                Node ap = i < availableItems.Count - 1 ? availableItems[i + 1] : null;
                Node sel = firstSelectedItem ?? titleCloseButton;
                availableItems[i]
                    .Up(av)
                    .Right(sel)
                    .Down(ap);
            }

            // Selected rows chain the same way, but the first row's up goes to the close button.
            // Every row's left goes to the first available row or the search input, and its right
            // goes to the close button.
            for (int i = 0; i < selectedItems.Count; i++)
            {
                Node sv = i > 0 ? selectedItems[i - 1] : titleCloseButton;
                Node sp = i < selectedItems.Count - 1 ? selectedItems[i + 1] : null;
                Node av = firstAvailableItem ?? filterSearchInput;
                selectedItems[i]
                    .Left(av)
                    .Up(sv)
                    .Right(titleCloseButton)
                    .Down(sp);
            }

            navigation.Default = titleCloseButton;
            // Once all links are set, UpdateTopology is called to apply them.
            navigation.UpdateTopology();
        }
    }
}
