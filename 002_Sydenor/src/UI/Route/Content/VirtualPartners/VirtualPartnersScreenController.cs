/*
 * Connects the two partner lists to VirtualPartnerManager. The available list is filled page by
 * page from the manager, using the current search text and sort order. The selected list is
 * rebuilt from the choices stored for SelectedRouteId on every load. Clicking a partner moves it
 * in or out of the selected list and flips its flag in the available list. Each such click, and
 * closing the screen, saves the selected list back to the manager. Search and SetOrder restart
 * loading from page 0 as a new search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnersScreenController : AppScreenController
    {
        private VirtualPartnerManager virtualPartnerManager;
        private VirtualPartnersListViewController availablePartnersController;
        private VirtualPartnersListViewController selectedPartnersController;
        private VirtualPartnersScreenBase screen;

        /// <summary>
        /// Sorting starts by time; the direction starts at the enum's default value.
        /// </summary>
        private VirtualPartnerOrderBy orderBy = VirtualPartnerOrderBy.Time;
        private VirtualPartnerOrderDirection orderDir;
        /// <summary>
        /// The last search text is kept so that later page loads and sort changes reuse it.
        /// </summary>
        private string filter = string.Empty;

        public int SelectedRouteId { get; set; }
        public Action OnScreenClose { get; set; }

        public VirtualPartnersListViewController AvailableVirtualPartnersController
        {
            get => availablePartnersController;
            set
            {
                // Only the available list gets a page loader, so only it pages through results;
                // its rows also toggle rather than just remove.
                availablePartnersController = value;
                availablePartnersController.IndicateSelected = true;
                availablePartnersController.UpdatedList = true;
                availablePartnersController.LoadPageAction = LoadVirtualPartners;
                availablePartnersController.VirtualPartnerSelectionChanged = AvailablePartnersItemClicked;
            }
        }

        public VirtualPartnersListViewController SelectedVirtualPartnersController
        {
            get => selectedPartnersController;
            set
            {
                selectedPartnersController = value;
                selectedPartnersController.IndicateSelected = false;
                selectedPartnersController.VirtualPartnerSelectionChanged = SelectedPartnersItemClicked;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("partners_selection");
            virtualPartnerManager = IoC.Get<VirtualPartnerManager>();
            screen = GetComponent<VirtualPartnersScreenBase>();
        }

        public void OnAddressChanged()
        {
            // Analytics and the crash-handler name are updated only while this screen is enabled
            // and topmost.
            if (isActiveAndEnabled && screen.IsOnTop)
            {
                SendScreenViewAnalytics();
                SetCrashHandlerScreenName();
            }
        }

        protected override void SendScreenViewAnalytics()
        {
            uiAnalyticsManager.SendScreenView(screen.AnalyticPath);
        }

        private void SetCrashHandlerScreenName()
        {
            // Before any address is set there is no name to report.
            if (screen.Address == null)
            {
                return;
            }
            
            SetCrashHandlerScreenName(screen.Address.ToString());
        }

        private void AvailablePartnersItemClicked(VirtualPartnerData vp)
        {
            // The item's own Selected flag decides the direction, so a second click on the same
            // row undoes the first.
            if (vp.Selected)
                DeselectVirtualPartner(vp);
            else
                SelectVirtualPartner(vp);
        }

        private void SelectedPartnersItemClicked(VirtualPartnerData vp) => DeselectVirtualPartner(vp);

        private void DeselectVirtualPartner(VirtualPartnerData vp)
        {
            // The partner is removed from the selected list before saving, so the stored choices
            // no longer contain it.
            selectedPartnersController.RemoveItem(vp);
            availablePartnersController.SetItemSelected(vp, false);
            virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);
        }

        private void SelectVirtualPartner(VirtualPartnerData vp)
        {
            // The partner is appended before saving, so the stored choices include it immediately.
            selectedPartnersController.AddItem(vp);
            availablePartnersController.SetItemSelected(vp, true);
            virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);
        }

        public void Search(string filter)
        {
            this.filter = filter;
            LoadVirtualPartners(0, true, this.filter);
        }

        public void SetOrder(VirtualPartnerOrderBy orderBy, VirtualPartnerOrderDirection orderDir)
        {
            this.orderBy = orderBy;
            this.orderDir = orderDir;
            LoadVirtualPartners(0, true, this.filter);
        }

        public override void OnClose()
        {
            base.OnClose();
            // Choices are saved once more on close, before the close callback runs.
            virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);
            OnScreenClose?.Invoke();
        }

        private void LoadVirtualPartners(int page)
        {
            // Page loads after the first pass the stored search text.
            LoadVirtualPartners(page, false, filter);
        }

        /// <summary>
        /// The server offset is page times PageSize, e.g. page 2 asks for results starting at 200.
        /// A null response, or one without Friends, becomes an empty list.
        /// </summary>
        private async void LoadVirtualPartners(int page, bool newSearch, string filter = null)
        {
            screen.SetEmptyLabel(false);
            screen.SetWaitingIndicator(true);

            IReadOnlyList<VirtualPartnerData> virtualPartners = (await virtualPartnerManager.GetVirtualPartners(SelectedRouteId,
                searchString: VirtualPartnerFilterHelper.Create(filter, orderBy, orderDir),
                limit: VirtualPartnersListViewController.PageSize,
                offset: page * VirtualPartnersListViewController.PageSize
            ))?.Friends;

            // The screen may have been destroyed while the request was pending, so nothing further
            // is done.
            if (IsDestroyed)
            {
                return;
            }
            
            virtualPartners ??= Array.Empty<VirtualPartnerData>();
            
            // The raw count is stored before the filter below, so paging follows what the server
            // returned: 100 results with 10 filtered out still allow a next page.
            availablePartnersController.LastLoadedCount = virtualPartners.Count;
            virtualPartners = FilterPrivateProfiles(virtualPartners);
                
            var selectedPartners = virtualPartnerManager.LoadChosenVirtualPartners(SelectedRouteId);
            // When choices are stored, entries that fail the filter are removed and the trimmed
            // list is written back before it is shown.
            if (selectedPartners is { Count: > 0 })
            {
                selectedPartners = FilterPrivateProfiles(selectedPartners);
                virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartners.ToList());

                // Each available item is flagged only if its ActivityId matches a stored choice,
                // which clears flags on the rest.
                foreach (var item in virtualPartners)
                    item.Selected = selectedPartners.Any(sp => sp.ActivityId == item.ActivityId);

                foreach (var item in selectedPartners)
                    item.Selected = true;

                // The selected list is replaced rather than appended to, on every page load.
                SelectedVirtualPartnersController.AddItems(selectedPartners, true);
            }

            AvailableVirtualPartnersController.AddItems(virtualPartners, newSearch);
            screen.SetWaitingIndicator(false);
            // The empty label depends only on this page's filtered count.
            screen.SetEmptyLabel(virtualPartners.Count == 0);
        }

        private List<VirtualPartnerData> FilterPrivateProfiles(IEnumerable<VirtualPartnerData> virtualPartners)
        {
            // Keeps only partners whose AveragePowerPerKg is above zero; zero or negative values
            // are dropped.
            return virtualPartners.Where(vp => vp.AveragePowerPerKg > 0).ToList();
        }
    }
}
