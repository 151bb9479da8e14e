/*
 * Supplies a list view with one section of rider rows, one per entry in Data, and no headers. It
 * reuses recycled RiderListViewItem instances under one id and creates new ones when none are
 * free. Data[0] is the leader: its route distance and finish time are the reference for every
 * row's gap. Each update asks the owning RidersListView for the rider's rank, the followed rider
 * and the screen scale.
 */
using System.Collections.Generic;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using Sydenor.Utils;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine.Assertions;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersListDataSource : IListViewDataSource
    {
        private const string RecycleId = "RiderView";
        public bool OnlineRace { get; set; }

        /// <summary>
        /// List order is row order, and index 0 is always treated as the leader.
        /// </summary>
        public List<RiderWrapper> Data = new List<RiderWrapper>();

        private readonly UnitSystem unitSystem;
        private readonly RidersListView view;

        public RidersListDataSource(UnitSystem unitSystem, RidersListView view)
        {
            this.unitSystem = unitSystem;
            this.view = view;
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
            // The recycled item is cast straight to RiderListViewItem; a new one is created when
            // the pool returns null.
            var itemView = (RiderListViewItem)listView.GetRecycledItem(RecycleId);
            if (itemView == null)
            {
                itemView = UIRect.Create<RiderListViewItem>(listView.transform);
            }

            UpdateItem(itemView, row);

            return itemView;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return RiderListViewItem.ViewHeight;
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
            // Only rows currently on screen are refreshed here; other rows are filled when GetItem
            // creates or reuses them.
            if (listView.GetVisibleItem(new ListViewPath(section, row)) is RiderListViewItem itemView)
            {
                UpdateItem(itemView, row);
            }
        }

        private void UpdateItem(RiderListViewItem itemView, int row)
        {
            var dataItem = Data[row];
            var leader = Data[0];
            
            // The rank shown and used for shading comes from the view, not from the row index.
            int order = view.GetRiderRank(dataItem.RiderId, dataItem.FirebaseUid);
            itemView.name = $"{nameof(RiderListViewItem)}#{order}";
            // W/kg is power divided by weight, for example 250 W over 70 kg is about 3.57. Missing
            // power stays double.MinValue. A rider is followed only when the view's uid is
            // non-empty and matches. With no scale function set, scale 1.0 shows all columns.
            itemView.SetRider(dataItem.Rider,
                order,
                unitSystem,
                dataItem.AvatarUrl,
                dataItem.UserColor,
                dataItem.NameLong,
                dataItem.CountryCode,
                dataItem.TeamName,
                dataItem.Power > double.MinValue ? dataItem.Power / dataItem.Weight : double.MinValue,
                dataItem.Speed,
                row == 0,
                leader.RouteDistance,
                dataItem.RouteDistance,
                leader.FinishTime,
                dataItem.FinishTime,
                !string.IsNullOrEmpty(view.FollowedRiderFirebaseUid) && dataItem.FirebaseUid == view.FollowedRiderFirebaseUid,
                OnlineRace,
                view.GetScreenScaleFunc?.Invoke() ?? 1.0f
            );
        }
    }
}
