/*
 * Supplies a single-section, headerless list view with one recycled row per entry in Data. Each
 * row is styled by its selection state and position, then filled with name, avatar, duration in
 * seconds, and either watts per kilogram or FTP depending on the configured power unit. Views come
 * back from the recycle pool still styled by the row that last used them, so every style property
 * is set again on each fetch.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnersDataSource : IListViewDataSource
    {
        /// <summary>
        /// The same pool key is used to fetch views and to tag newly created ones, so views made
        /// here are found again on later fetches.
        /// </summary>
        private const string RecycleId = "VirtualPartnerView";

        /// <summary>
        /// The owner fills or replaces this list. Row indexes are used on it directly, and
        /// GetRowCount reports its count, so rows and data always match.
        /// </summary>
        public List<VirtualPartnerData> Data = new();
        private UnitSystem unitSystem;
        private OtherRidersPowerUnit otherRidersPowerUnit;
        private bool indicateSelected;

        public VirtualPartnersDataSource(UnitSystem unitSystem, OtherRidersPowerUnit otherRidersPowerUnit, bool indicateSelected)
        {
            this.unitSystem = unitSystem;
            this.otherRidersPowerUnit = otherRidersPowerUnit;
            this.indicateSelected = indicateSelected;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var data = Data[row];
            var item = (VirtualPartnerView)listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<VirtualPartnerView>(listView.transform);
                item.RecycleId = RecycleId;
            }

            // The highlight applies only when the source was built with indicateSelected set.
            // Otherwise, selected rows look like any other row.
            if (data.Selected && indicateSelected)
            {
                item.BorderColor = Colors.Yellow;
                item.BorderWidth = 2f;
                item.BackgroundColor = Colors.Yellow8;
            }
            else
            {
                item.BorderWidth = 0;
                // Rows alternate: even rows (0, 2, …) get the dark tint and odd rows are clear.
                // BorderWidth is reset because a recycled view may still have the selected border.
                item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }

            item.SetName(data.UserName);
            item.SetAvatar(data.UserAvatarUrl);
            item.SetTime(data.Duration.TotalSeconds);
            // Only one of the two value setters is called for each row, chosen by the power unit
            // given at construction.
            if (otherRidersPowerUnit == OtherRidersPowerUnit.WattsPerKg)
            {
                item.SetPower(data.AveragePowerPerKg);
            }
            else
            {
                item.SetFtp(data.UserFtp);
            }

            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Every row is 80 units tall, whatever its content.
            return 80;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
