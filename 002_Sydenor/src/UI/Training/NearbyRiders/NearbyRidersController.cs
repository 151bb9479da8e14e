/*
 * Builds the nearby-riders list shown during a ride from the update resolver's sorted riders.
 * UpdateList drops finished or hidden riders, picks a window of DisplayLimit rows around the
 * followed rider, and may swap the group ride leader into that window. It then pushes each row to
 * the view with its distance gap, power and career badge. SetUpdateResolver must be called before
 * UpdateList, and SetVisibility only takes effect on the next UpdateList. The controller reuses
 * three scratch lists across calls, so each pass clears and refills them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersController : ViewController
    {
        /// <summary>
        /// Scratch lists are reused on every UpdateList. ridersTmp holds the riders left after
        /// filtering. toUpdateTmp and orderTmp are parallel lists: the rider at index i of
        /// toUpdateTmp is drawn at row orderTmp[i].
        /// </summary>
        private List<IRouteRider> ridersTmp = new List<IRouteRider>();
        private List<IRouteRider> toUpdateTmp = new List<IRouteRider>();
        private List<int> orderTmp = new List<int>();

        private IUserSettingsManager userSettingsManager;
        private IUserProfileManager userProfileManager;

        protected NearbyRidersViewBase view;

        private UserSettingsDataRemote settingsRemote => userSettingsManager.GetRemoteSettings();
        private UserSettingsDataLocal settingsLocal => userSettingsManager.GetLocalSettings();

        public UnitSystem UnitSystem => userProfileManager.GetUser().UnitSystem;

        public bool SpectatorMode { get; set; }

        public bool OnlineRaceMode { get; set; }

        public Action<string> RiderViewClickedAction { get; set; }

        public Func<int, string, GenderFilter, int> GetOnlineRaceRiderRankFunc { get; set; }

        public PowerUnit PowerUnit => settingsRemote.PowerUnit;

        /// <summary>
        /// Only stored by SetVisibility and read by UpdateList, so a change shows on the next list
        /// update.
        /// </summary>
        private bool visibility;

        /// <summary>
        /// Source of SortedRiders and of RiderRemoved events, and it is used without a null check
        /// in UpdateList.
        /// </summary>
        private RidersUpdateResolver updateResolver;

        private IReadOnlyList<CareerLevelData> careerLevels;

        protected override void Awake()
        {
            base.Awake();
            this.view = GetComponent<NearbyRidersViewBase>();
            this.userSettingsManager = Caliburn.Micro.IoC.Get<IUserSettingsManager>();
            this.userProfileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();
            // The ?. and ?? give an empty list when no CareerManager is resolved, so every badge
            // lookup then returns null.
            this.careerLevels = Caliburn.Micro.IoC.Get<CareerManager>()?.GetCareerLevels() ?? new List<CareerLevelData>();
            // The list stays hidden until an UpdateList call finds something to show.
            this.view.Hide();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The resolver is null when SetUpdateResolver was never called.
            if(this.updateResolver != null)
                this.updateResolver.RiderRemoved -= UpdateResolver_RiderRemoved;
        }

        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;

            // Rows of riders the resolver drops are removed from the view right away rather than
            // on the next UpdateList.
            updateResolver.RiderRemoved += UpdateResolver_RiderRemoved;
        }

        public void FollowedRiderChanged()
        { 
            // When the followed rider changes, destroys the highlight frame object the view
            // reports, if there is one.
            var userRowGameObject = view.GetHighlightFrameGameObject();
            if (userRowGameObject != null)
                GameObject.Destroy(userRowGameObject);
        }

        /// <summary>
        /// The view's row limit for the current UI scale, plus 2 extra rows unless spectator mode
        /// or altitude detail is on. For example, a view limit of 5 gives 7 with neither set.
        /// Settings are read on every access.
        /// </summary>
        public int DisplayLimit => view.GetItemDisplayLimit(settingsLocal.UIScale) + ((SpectatorMode || settingsRemote.ShowAltitudeDetail) ? 0 : 2);
        
        public void UpdateList(int followedRiderId, string groupLeaderFirebaseUid)
        {
            this.ridersTmp.Clear();

            foreach (var rider in this.updateResolver.SortedRiders)
            {
                // Finished or hidden riders lose their row on each pass and are left out of the
                // window.
                if (rider.IsAtFinish || rider.HiddenInRiderListViews)
                {
                    RemoveRider(rider.Id);    
                    continue;
                }
                this.ridersTmp.Add(rider);
            }

            // With only one rider, or none, or with the followed rider missing from the list,
            // there is nothing to compare, so the view is hidden. All returns true on an empty
            // list.
            if (ridersTmp.Count == 1 || ridersTmp.All(r => r.Id != followedRiderId))
            {
                view.Hide();
                return;
            }

            if (this.visibility)
                view.Show();
            else
                view.Hide();

            int mainRiderIndex = ridersTmp.FindIndex(r => r.Id == followedRiderId);

            if (mainRiderIndex == -1)
                return;

            var followedRider = ridersTmp[mainRiderIndex];

            // Order matters here: the window is chosen first, then the leader may replace one of
            // its rows, and only then are rows pushed to the view.
            UpdateListOfVisibleRiders(GetOffset(mainRiderIndex));

            CheckGroupRideLeaderVisibility(groupLeaderFirebaseUid, followedRider);

            for(int i = 0; i < toUpdateTmp.Count; ++i)
            {
                var rider = toUpdateTmp[i];
                int riderOrder = orderTmp[i];

                var careerBadge = GetCareerBadgeForRider(rider);

                // The gap is the followed rider's RouteDistance minus this rider's RouteDistance.
                // For example, 1200 and 1150 give 50, and riders ahead get a negative value.
                view.AddOrUpdateRider(rider, riderOrder, followedRider.RouteDistance - rider.RouteDistance, this.GetPowerValue(rider), SydenorAttribute.Power, rider.Id == followedRiderId, 
                    rider.FirebaseUid == groupLeaderFirebaseUid, careerBadge);
            }
        }

        private CareerBadgeData GetCareerBadgeForRider(IRider rider)
        {
            int careerLevelIndex = rider.CareerLevelIndex;

            // A negative or too-large level index yields no badge instead of throwing.
            if (careerLevelIndex < 0 || careerLevelIndex >= this.careerLevels.Count)
                return null;

            return this.careerLevels[careerLevelIndex].BadgeData;
        }

        /// <summary>
        /// Returns the index in ridersTmp of the first rider shown, keeping the followed rider near
        /// the middle but never past either end. With 10 riders and a limit of 7 (half 3), followed
        /// index 5 gives offset 2, index 2 gives 0, and index 8 gives 3, which shows indices 3 to
        /// 9. The three branches cover every case, and a list no longer than the limit gives 0.
        /// </summary>
        private int GetOffset(int mainRiderIndex)
        {
            int offset = 0;
            if (ridersTmp.Count > DisplayLimit)
            {
                int riderLimitHalf = DisplayLimit / 2;
                int ridersBeforeCount = mainRiderIndex;
                int ridersAfterCount = ridersTmp.Count - mainRiderIndex - 1;
                
                if (ridersBeforeCount > riderLimitHalf && ridersAfterCount >= riderLimitHalf)
                    offset = mainRiderIndex - riderLimitHalf;
                else if (ridersBeforeCount <= riderLimitHalf)
                    offset = 0;
                else if (ridersAfterCount < riderLimitHalf)
                    offset = ridersTmp.Count - DisplayLimit;
            }

            return offset;
        }

        private void UpdateListOfVisibleRiders(int offset)
        {
            this.toUpdateTmp.Clear();
            this.orderTmp.Clear();

            for (int i = 0; i < ridersTmp.Count; ++i)
            {
                var rider = ridersTmp[i];
                // The row position is counted from the window start, and riders outside 0 to
                // DisplayLimit-1 have their rows removed.
                int itemOrder = i - offset;

                if (itemOrder < 0 || itemOrder >= DisplayLimit)
                {
                    view.RemoveRider(rider.Id);
                    continue;
                }

                toUpdateTmp.Add(rider);
                orderTmp.Add(itemOrder);
            }
        }

        /// <summary>
        /// If the leader is in the filtered list but outside the window, the leader takes the first
        /// slot when ahead of the followed rider by RouteDistance, otherwise the last slot. The
        /// displaced rider's row is removed, and orderTmp is left unchanged, so the leader takes
        /// that row position.
        /// </summary>
        private void CheckGroupRideLeaderVisibility(string groupLeaderFirebaseUid, IRouteRider followedRider)
        {
            if (string.IsNullOrEmpty(groupLeaderFirebaseUid))
                return;

            IRouteRider leader = this.ridersTmp.FirstOrDefault(r => r.FirebaseUid == groupLeaderFirebaseUid);

            if (leader == null)
                return;

            if (this.toUpdateTmp.Any(r => r.FirebaseUid == groupLeaderFirebaseUid))
                return;

            int indexToReplace =
                leader.RouteDistance > followedRider.RouteDistance ?
                0 : this.toUpdateTmp.Count - 1;

            var toReplace = this.toUpdateTmp[indexToReplace];

            view.RemoveRider(toReplace.Id);

            this.toUpdateTmp[indexToReplace] = leader;
        }

        private void UpdateResolver_RiderRemoved(int riderId)
            => RemoveRider(riderId);

        private void RemoveRider(int riderId)
            => this.view.RemoveRider(riderId);

        private double GetPowerValue(IRouteRider rider)
        {
            var powerValue = rider.GetCurrentValue(SydenorAttribute.Power);
            switch (this.PowerUnit)
            {
                // Watts per kilogram divide by rider weight. FTP mode gives a percentage, so 250 W
                // with an FTP of 200 gives 125. Any other unit returns raw watts.
                case PowerUnit.WattPerKg: return powerValue / rider.Weight;
                case PowerUnit.Ftp: return powerValue / rider.Ftp * 100;
                default: return powerValue;
            }
        }

        /// <summary>
        /// Only stores the flag, and UpdateList applies it.
        /// </summary>
        public void SetVisibility(bool visibility)
            => this.visibility = visibility;
    }
}
