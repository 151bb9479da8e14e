/*
 * Drives the training altitude chart from live rider data. SetUpdateResolver must be called before
 * UpdateChart, which asks the resolver for the followed rider and the group leader and passes
 * them, with the sorted cluster, to the view as pins. All of these updates are skipped while the
 * view is inactive, and segment markers and unit changes are forwarded to the same view.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.UI.Training.AltitudeChart;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.UI.Common.AltitudeChart;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class TrainingAltitudeChartController : AltitudeChartController
    {
        private Backend.Training.RidersUpdateResolver updateResolver;
        private int followedRiderId = -1;
        private string groupLeaderFirebaseUid = String.Empty;
        public Action<double> MainRiderPositionChangedAction { get; set; }
        public bool AllowPinClick { get; set; }
        public bool AllowPinDrag { get; set; } = true;
        public double RouteLength { get; set; }

        public bool MainRiderDragging => View.MainRiderDragging;

        /// <summary>
        /// Resolves to null if the chart view is not a training view, so every View call below
        /// depends on Awake having found one.
        /// </summary>
        private TrainingAltitudeChartView View => chartView as TrainingAltitudeChartView;

        protected override void Awake()
        {
            base.Awake();
            // Replaces the base chart view with the training view on the same object, after
            // base.Awake has run.
            chartView = GetComponent<TrainingAltitudeChartView>();
        }

        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
        }

        public void UpdateChart(int followedRiderId, string groupLeaderFirebaseUid)
        {
            if(!View.Active)
                return;

            UpdateFollowedRider(followedRiderId);
            UpdateGroupRideLeader(groupLeaderFirebaseUid);
            View.UpdatePins(updateResolver.SortedCluster);
        }

        public void SetStravaLiveSegments(IEnumerable<TrainingLiveSegment> segments)
        {
            foreach (var segment in segments)
            {
                View.CreateStravaLiveSegments(segment.StartDistance, segment.Length, segment.Data.Name);
            }
        }
        
        protected override void UpdateUnitSystem(UnitSystem unitSystem)
        {
            base.UpdateUnitSystem(unitSystem);
            View.UpdateUnits();
        }
        
        private void UpdateFollowedRider(int riderId)
        {
            var rider = updateResolver.GetRider(riderId);

            if (riderId != followedRiderId)
            {
                followedRiderId = riderId;
            }

            View.UpdateFollowedRiderPin(rider);
        }

        private void UpdateGroupRideLeader(string firebaseUid)
        {
            var leaderRider = updateResolver.GetRiderWithFirebaseUid(firebaseUid);

            groupLeaderFirebaseUid = firebaseUid;

            // A uid that no current rider has clears the leader pin instead of leaving an outdated
            // one on the chart.
            if (leaderRider != null)
            {
                View.UpdateGroupLeaderPin(leaderRider);
            }
            else
            {
                View.CleanGroupLeader();
            }
        }
    }
}
