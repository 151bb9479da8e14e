/*
 * Supplies a single section of riders to a UIListView. The row count comes from Data. Each row
 * reuses a recycled RacersListItemView or creates one, gets a striped background and is filled
 * with its rider, along with the leader uid and external flag captured at construction. The owning
 * controller fills Data.
 */
using PeldaRia.UI.ListView;
using Sydenor.Backend.Event.Model;
using PeldaRia.UI;
using System.Collections.Generic;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Event.StartList
{
    public class RacersDataSource : IListViewDataSource
    {
        public List<EventRider> Data = new List<EventRider>();

        /// <summary>
        /// Items created here are tagged with this key so that GetRecycledItem can hand them back
        /// later.
        /// </summary>
        private const string RecycleId = "RacersView";
        private readonly string? groupRideLeaderFirebaseUid;
        private readonly bool isExternal;

        public RacersDataSource(string? groupRideLeaderFirebaseUid = null, bool isExternal = false)
        {
            this.groupRideLeaderFirebaseUid = groupRideLeaderFirebaseUid;
            this.isExternal = isExternal;
        }

        public UIRect? GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // The list has no section header, and its height is zero to match.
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

            var listItem = (RacersListItemView?)listView.GetRecycledItem(RecycleId);
            if (listItem == null)
            {
                listItem = global::PeldaRia.UI.UIRect.Create<RacersListItemView>(listView.transform);
                listItem.RecycleId = RecycleId;
            }

            // Odd rows are clear and even rows Black25, the same pair RacersListItemView uses when
            // deselected.
            listItem.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            listItem.SetData(data, groupRideLeaderFirebaseUid, isExternal);

            return listItem;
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
            // Only rows currently visible are refreshed; an off-screen row picks up its data when
            // GetItem builds it again.
            var container = listView.GetVisibleItem(new ListViewPath(section, row)) as RacersListItemView;
            if (container == null)
                return;
            var listItemData = Data[row];

            container.SetData(listItemData, groupRideLeaderFirebaseUid, isExternal);
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Fixed at 80, equal to RacersListItemView.ViewHeight.
            return 80;
        }
    }
}
