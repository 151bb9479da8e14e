/*
 * Draws a magnet-mode group ride as a horizontal track. It places the main rider and clustered
 * pins for other riders relative to the leader, with labels for the time gap and the reality-level
 * difference. SetTraining decides whether the widget applies: a GroupRideTraining in Magnet mode
 * whose leader is not the main rider. It also picks the gap scale. Init supplies the resolver
 * whose sorted riders feed the pins. Each Update shows or hides the widget and shows a
 * disconnected message when the leader is missing and hasn't finished. Otherwise it repositions
 * the main rider and up to ten group pins, which are cloned once from the main rider's template
 * and reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Maths;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Magnet
{
    public class MagnetWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private const string PullForwardClassName = "forward";

        private const string PullBackwardClassName = "backward";

        private const string OtherRiderClassName = "other";

        /// <summary>
        /// Gap in seconds that maps to the far end of the track when the training gives no positive
        /// maximum.
        /// </summary>
        private const float DefaultMaxGapSeconds = 20f;
        
        private const int MaxDisplayedGroups = 10;
        
        private bool useMagnet;

        /// <summary>
        /// The last nonzero leader distance, kept so a zero reading doesn't collapse the layout.
        /// </summary>
        private double leaderRouteDistance;
        
        private RidersUpdateResolver updateResolver;

        private GroupRideTraining training;
        
        private readonly VisualElement mainRider;
        
        private readonly VisualElement pullingIndicator;
        
        private readonly VisualElement leaderRider;
        
        private readonly Label gapLabel;
        
        private readonly Label savingsLabel;

        private readonly Label leaderDisconnectedLabel;

        private readonly VisualElement magnetIndicator;

        private readonly VisualElement riders;

        private readonly VisualTreeAsset riderAsset;
        
        /// <summary>
        /// Pin groups with ids 0 to 9, created the first time each is needed and then reused.
        /// </summary>
        private readonly List<Group> groups = new List<Group>();

        private readonly List<IRouteRider> groupRideRiders = new List<IRouteRider>();

        private float MaxGapSeconds { get; set; } = DefaultMaxGapSeconds;
        
        public MagnetWidget([NotNull] VisualElement root) : base(root)
        {
            mainRider = root.AssertQ<VisualElement>("MainRider");
            pullingIndicator = root.AssertQ<VisualElement>("PullingIndicator");
            leaderRider = root.AssertQ<VisualElement>("LeaderRider");
            gapLabel = root.AssertQ<Label>("GapLabel");
            savingsLabel = root.AssertQ<Label>("SavingsLabel");
            leaderDisconnectedLabel = root.AssertQ<Label>("LeaderDisconnectedLabel");
            magnetIndicator = root.AssertQ<VisualElement>("MagnetIndicator");
            riders = root.AssertQ<VisualElement>("Riders");
            riderAsset = mainRider.GetTemplate();
        }

        public void Init(RidersUpdateResolver resolver)
        {
            updateResolver = resolver;
        }

        public void SetTraining(ITraining training)
        {
            if (training is GroupRideTraining typedTraining)
            {
                this.training = typedTraining;
                MaxGapSeconds = typedTraining.MaxMagnetTimeGap > 0 ? (float)typedTraining.MaxMagnetTimeGap : DefaultMaxGapSeconds;
                var detail = typedTraining.GroupRide;
                // Magnet view is off when there is no group-ride detail, the mode isn't Magnet, or
                // the main rider is the leader.
                useMagnet = detail is not null && detail.Mode == GroupRideMode.Magnet && !detail.LeaderId.Equals(this.training.MainRider.FirebaseUid);
            }
            else
            {
                this.training = null;
                useMagnet = false;
            }
        }

        protected override void Update()
        {
            base.Update();
            SetDisplay(useMagnet);
            if (!useMagnet)
            {
                return;
            }
            // A missing leader who has finished doesn't count as disconnected, so the layout goes
            // on with the last stored leader distance.
            var leaderDisconnected = training.Leader is null && !training.LeaderFinished;
            SetLeaderDisconnected(leaderDisconnected);
            if (leaderDisconnected)
            {
                return;
            }
            UpdateMainRider();
            UpdateOtherRiders();
        }

        private void SetLeaderDisconnected(bool leaderDisconnected)
        {
            magnetIndicator.SetDisplay(!leaderDisconnected);
            savingsLabel.SetDisplay(!leaderDisconnected);
            gapLabel.SetDisplay(!leaderDisconnected);
            leaderDisconnectedLabel.SetDisplay(leaderDisconnected);
        }

        private void UpdateMainRider()
        {
            double timeGap = training.RideReality.TimeGap;
            // The gap maps onto -1..1. For example, with MaxGapSeconds 20, a gap of 8 s gives 0.4,
            // and -30 s is clamped to -20, giving -1.
            float ratio = (float)VTMath.Clamp(timeGap, -MaxGapSeconds, MaxGapSeconds) / MaxGapSeconds;
            PositionRider(mainRider, ratio, timeGap >= 0);
            pullingIndicator.EnableInClassList(PullForwardClassName, timeGap >= 0);
            pullingIndicator.EnableInClassList(PullBackwardClassName, timeGap < 0);
            // A positive gap reads as behind and a zero or negative one as ahead, while the
            // pulling class treats zero as forward.
            gapLabel.text = TimeFormatter.Format(Math.Abs(timeGap), TimeFormat.Style15) + " " + I18n.Training.Get(timeGap > 0 ? "magnetViewBehind" : "magnetViewAhead");
            // The difference of the reality level from 100, rounded to a whole number, for example
            // a level of 85 gives "15".
            var savingPercentages = $"{Math.Abs(100 - training.RideReality.RealityLevel):0}";
            savingsLabel.text = timeGap >= 0 
                ? I18n.Get("MagnetWidgetPullingLabel", savingPercentages)
                : I18n.Get("MagnetWidgetPullingBackLabel", savingPercentages);
        }

        private void UpdateOtherRiders()
        {
            double leaderDistance = training.LeaderRouteDistance();
            if (leaderDistance != 0)
            {
                leaderRouteDistance = leaderDistance;
            }

            // A zero gap gives no distance-per-second scale, so the last layout is kept.
            if (training.RideReality.TimeGap == 0)
            {
                return;
            }

            // range is the route distance that matches MaxGapSeconds at the current
            // metres-per-second ratio between the distance gap and the time gap. For example, with
            // the leader at 1000, the main rider at 900, a 10 s gap and a 20 s maximum: 100 / 10 ×
            // 20 = 200, giving a window of 800 to 1200.
            double range = (leaderRouteDistance - training.MainRider.RouteDistance) / training.RideReality.TimeGap * MaxGapSeconds;
            double minDistance = leaderRouteDistance - range;
            double maxDistance = leaderRouteDistance + range;
            groupRideRiders.Clear();
            if (training.Leader is not null && updateResolver is not null)
            {
                var sortedRiders = updateResolver.SortedRiders;
                // Only riders inside the window are kept, excluding the leader and the main rider,
                // who have their own pins.
                for (int i = sortedRiders.Count - 1; i >= 0; i--)
                {
                    var rider = sortedRiders[i];
                    // Rider is either before range or after range
                    if (rider.RouteDistance < minDistance || 
                        rider.RouteDistance > maxDistance ||
                        rider.FirebaseUid == training.Leader.FirebaseUid ||
                        rider.FirebaseUid == training.MainRider.FirebaseUid) continue;

                    groupRideRiders.Add(rider);
                }
            }
            
            CreateOrUpdateGroups(groupRideRiders, minDistance, maxDistance);
            foreach (var group in groups)
            {
                // A hidden group had no riders in its slice and keeps its old position.
                if (!group.Pin.GetDisplay())
                    continue;
                var distanceDelta = (float)(leaderRouteDistance - group.RouteDistance);
                // Uses the same scale as the main rider: a group 100 behind the leader with a
                // range of 200 gives 0.5.
                var ratio = distanceDelta / (float)range;
                PositionRider(group.Pin, ratio, distanceDelta >= 0);
            }
        }
        
        private void PositionRider(VisualElement pin, float ratio, bool behindLeader)
        {
            // A positive ratio moves the pin left of the leader, and ratio 1 reaches x = 0. A
            // negative ratio moves it into the space after the leader's right edge, and ratio -1
            // puts it at track width minus leader width.
            pin.style.left = behindLeader 
                ? leaderRider.resolvedStyle.left - ratio * leaderRider.resolvedStyle.left
                : leaderRider.resolvedStyle.left - ratio * (riders.resolvedStyle.width - leaderRider.resolvedStyle.left - leaderRider.resolvedStyle.width);
        }
        
        private void CreateOrUpdateGroups(List<IRouteRider> groupRideRiders, double minDistance, double maxDistance)
        {
            // The window is split into ten base slices. Groups 0 to 2 take two slices each and the
            // other seven take 0.57 each, so 9.99 slices are covered from maxDistance downward. In
            // the 800 to 1200 example, the first three cover 80 each down to 960, and the rest
            // cover 22.8 each down to 800.4.
            var groupDistance = (maxDistance - minDistance) / MaxDisplayedGroups;
            for (int i = 0; i < MaxDisplayedGroups; i++)
            {
                var group = groups.SingleOrDefault(g => g.Id == i) ?? CreateGroup(i);
                var groupMaxDistance = maxDistance;
                var groupMinDistance = maxDistance - groupDistance * ((i < 3) ? 2.0 : 0.57);
                maxDistance -= groupDistance * ((i < 3) ? 2.0 : 0.57);
                // Both bounds are inclusive, so a rider exactly on a boundary belongs to both
                // neighbouring groups.
                var riders = groupRideRiders.Where(r => r.RouteDistance >= groupMinDistance && r.RouteDistance <= groupMaxDistance).ToList();
                if (riders.Count == 0)
                {
                    group.Pin.SetDisplay(false);
                }
                else
                {
                    group.Pin.SetDisplay(true);
                    // The pin sits at the mean route distance of its riders.
                    group.RouteDistance = riders.Average(r => r.RouteDistance);
                }
            }
        }

        private Group CreateGroup(int id)
        {
            var pin = riderAsset.CloneTree();
            var group = new Group(id, pin);
            // Absolute positioning lets the left offset from PositionRider place the pin along the
            // track.
            group.Pin.style.position = Position.Absolute;
            group.Pin.EnableInClassList(OtherRiderClassName, true);
            group.Pin.SetDisplay(true);
            riders.Add(group.Pin);
            groups.Add(group);
            return group;
        }
        
        private class Group
        {
            public int Id { get; private set; }

            public VisualElement Pin { get; private set; }

            public double RouteDistance { get; set; }

            public Group(int id, VisualElement pin)
            {
                Id = id;
                Pin = pin;
            }
        }
    }

}
