/*
 * Controller behind one partner list. Its Data lives in the view's data source, and every change
 * to Data is followed by a ReloadData of the view. Paging runs through LoadNextPage. It passes
 * CurrentPage to LoadPageAction, then advances the page. It stops asking once a load reports fewer
 * than PageSize items. Row clicks are turned into the partner at that row and passed to
 * VirtualPartnerSelectionChanged. The view is looked up in Awake, so Data cannot be used before
 * Awake has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Training.Customization;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnersListViewController : ViewController
    {
        public const int PageSize = 100;

        private VirtualPartnersListView view;

        /// <summary>
        /// Data is read and written through a direct cast, so a view whose DataSource is not a
        /// VirtualPartnersDataSource makes this throw InvalidCastException.
        /// </summary>
        public List<VirtualPartnerData> Data
        {
            get => ((VirtualPartnersDataSource) view.DataSource).Data;
            set => ((VirtualPartnersDataSource) view.DataSource).Data = value;
        }

        public Action<VirtualPartnerData> VirtualPartnerSelectionChanged { get; set; }

        public Action<int> LoadPageAction { get; set; }

        public UnitSystem UnitSystem { get; private set; }
        public OtherRidersPowerUnit OtherRidersPowerUnit { get; private set; }

        public bool IndicateSelected { get; set; }

        public bool UpdatedList { get; set; }

        /// <summary>
        /// This starts at PageSize so that the first LoadNextPage call passes its guard before any
        /// load has reported a count.
        /// </summary>
        public int LastLoadedCount { get; set; } = VirtualPartnersListViewController.PageSize;
        
        public int CurrentPage { get; set; }

        protected override void Awake()
        {
            base.Awake();

            UnitSystem = IoC.Get<IUserProfileManager>().GetUser().UnitSystem;
            OtherRidersPowerUnit = IoC.Get<IRideScreenCustomizationManager>().GetNearbyRidersWidget(RideScreenVariant.Route).IndicatorUnit;
            view = GetComponent<VirtualPartnersListView>();
        }

        public void LoadNextPage()
        {
            // A page that came back short means the end was reached, e.g. a last load of 37 items
            // (below 100) stops any further requests.
            if (LastLoadedCount < PageSize)
            {
                return;
            }
            
            LoadPageAction?.Invoke(CurrentPage);
            CurrentPage++;
        }
        
        public void ItemSelected(int section, int row)
        {
            // The section is ignored and the row indexes Data directly.
            var vp = Data[row];
            VirtualPartnerSelectionChanged?.Invoke(vp);
        }

        public void SetItemSelected(VirtualPartnerData vp, bool selected)
        {
            // Duplicates by ActivityId (the partners' equality) are collapsed first so that
            // SingleOrDefault cannot throw when the same rider arrived twice across pages. Only the
            // first copy gets the flag.
            VirtualPartnerData foundPartner = Data
                .Distinct()
                .ToList()
                .SingleOrDefault(v => v.ActivityId == vp.ActivityId);
            
            if (foundPartner != null)
            {
                foundPartner.Selected = selected;
                view.ReloadData();
            }
        }

        public void RemoveItem(VirtualPartnerData virtualPartner)
        {
            // Every copy of the rider is removed; if no item matches, the view is not reloaded.
            if (Data.RemoveAll(vp => vp.ActivityId == virtualPartner.ActivityId) > 0)
                view.ReloadData();
        }

        public void AddItem(VirtualPartnerData virtualPartner)
        {
            Data.Add(virtualPartner);
            view.ReloadData();
        }

        public void AddItems(IEnumerable<VirtualPartnerData> virtualPartners, bool newSearch = false)
        {
            // A load that finishes after its view was destroyed is dropped here, before Data or
            // the view is touched.
            if (view.IsDestroyed())
                return;
            
            // The list is cleared and CurrentPage is set to 1 only when this is a new search and
            // items are already present. The search's own results then count as page 0, and the
            // next LoadNextPage asks for page 1. The single & evaluates both operands.
            if (Data.Count > 0 & newSearch)
            {
                Data.Clear();
                CurrentPage = 1;
            }
            
            Data.AddRange(virtualPartners);
            view.ReloadData();

            if (newSearch)
            {
                // Only a new search jumps back to the top; appended pages keep the current scroll
                // position.
                view.ScrollToTop(false);
            }
        }
    }
}
