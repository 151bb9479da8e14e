/*
 * Scrollable riders list whose data source is built in Awake with the current user's unit system.
 * Rank, gender filter and screen scale come from delegates set by the owner. Clicking a row
 * reports that rider's uid only if the rider is still riding.
 */
using System;

using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using Sydenor.Backend.User;
using UnityEngine;

using Caliburn.Micro;
using PeldaRia.Utils;

using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Training.RidersList
{
	public class RidersListView : UIListView
	{
		public Func<int, string, GenderFilter, int> GetRiderRankFunc { get; set; }
        public Action<string> RiderClickedAction { get; set; }
	    public Func<GenderFilter> GetGenderFilterFunc { get; set; }
	    public Func<float> GetScreenScaleFunc { get; set; }

	    public string FollowedRiderFirebaseUid { get; set; }

        protected override void Awake()
        {
			base.Awake();

			var userMetric = IoC.Get<IUserProfileManager>().GetUser();
			DataSource = new RidersListDataSource(userMetric.UnitSystem, this);
        }

        protected override void Initialize()
        {
            base.Initialize();

			OnItemSelected.AddListener(ItemSelected);

			SetScrollbarThickness(6);

			ScrollViewFactory.SetStyle(this);
        }

		public int GetRiderRank(int riderId, string firebaseUid)
		{
			// Returns 0 when no rank function is set; a missing filter function counts as
			// GenderFilter.All.
			return GetRiderRankFunc != null ? GetRiderRankFunc(riderId, firebaseUid, GetGenderFilterFunc?.Invoke() ?? GenderFilter.All) : 0;
		}

        private void ItemSelected(int section, int row)
        {
            RiderWrapper riderWrapper = (DataSource as RidersListDataSource)?.Data[row];
            // Only riders from the simulation (RiderId 0 or more) who have not finished
            // (FinishTime still at its MinValue default) are clickable. The row indexes Data
            // directly, so section is ignored.
            if (riderWrapper != null && riderWrapper.RiderId >= 0 && riderWrapper.FinishTime == double.MinValue)
				RiderClickedAction?.Invoke(riderWrapper.FirebaseUid);
        }

		protected override void OnDestroy()
		{
			// Unhooks the listener added in Initialize.
			OnItemSelected.RemoveListener(ItemSelected);
		}
	}
}
