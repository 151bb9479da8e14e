using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.Magnet
{
    /// <summary>
    /// Reproduction of original IOS magnet view
    /// </summary>
    public class DetailMagnetView : MagnetViewBase
    {
        private const int ViewWidth = 200; // view size
        private const int ViewHeight = 60; // view size
        private const int ForegroundHeight = 40; // only for default style
        private const int LeaderIconSize = 24;
        private const int RiderIconSize = 20;
        private const int MaxDisplayedGroups = 10;
        private const float DefaultMaxGapSeconds = 20; // gap where riders reach both ends of the view
        private const string LeaderIcon = "Images/Icons/icon-leader";
        private const string RiderIcon = "Images/Icons/icon-cyclist";
        
        public float MaxGapSeconds { get; set; } = DefaultMaxGapSeconds;
        protected UIView foregroundView;
        private UIImage leaderImage;
        private UIImage mainRiderImage;
        private UILabel riderGapLabel;
        private UILabel riderSavingLabel;
        private readonly List<Group> groups = new List<Group>();
        private readonly List<GroupPin> groupPins = new List<GroupPin>();

        private double leaderRouteDistance;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);
            
            foregroundView = UIRect.Create<UIView>(transform);
            foregroundView.name = "foregroundView";
            foregroundView.BackgroundColor = Colors.Black;
            foregroundView.SetCornerRadius(16);

            leaderImage = UIRect.Create<UIImage>(foregroundView.transform, "leaderImage");
            leaderImage.Sprite = Resources.Load<Sprite>(LeaderIcon);
            leaderImage.Size = new Vector2(LeaderIconSize, LeaderIconSize);

            mainRiderImage = UIRect.Create<UIImage>(foregroundView.transform, "mainRiderImage");
            mainRiderImage.Sprite = Resources.Load<Sprite>(RiderIcon);
            mainRiderImage.Size = new Vector2(RiderIconSize, RiderIconSize);
            mainRiderImage.Color = Colors.White;

            riderGapLabel = LabelFactory.Create(transform, 12, FontTypeFace.Monospaced);
            riderGapLabel.Size = new Vector2(100, 14);
            riderGapLabel.Alignment = TextAnchor.LowerLeft;

            riderSavingLabel = LabelFactory.Create(transform, 12, FontTypeFace.Monospaced);
            riderSavingLabel.Color = Colors.Yellow;
            riderSavingLabel.Size = new Vector2(60, 14);
            riderSavingLabel.Alignment = TextAnchor.LowerRight;
            
            // Overlay and leader icon are moved to the end so they draw over the controls created
            // after them, and the leader icon stays above the overlay.
            leaderDisconnectedOverlay.SetAsLastSibling();
            leaderImage.SetAsLastSibling();
        }

        public override void UpdateMainRider(double gapSeconds, double savings)
        {
            PositionMainRider(gapSeconds);
            riderGapLabel.Text = $"{TimeFormatter.Format(Math.Abs(gapSeconds), TimeFormat.Style15)} {(gapSeconds > 0 ? I18n.Training.Get("magnetViewBehind") : I18n.Training.Get("magnetViewAhead"))}";
            riderSavingLabel.Text = $"{savings:0} %";
        }

        public override void ShowLeaderDisconnectedOverlay(bool show)
        {
            base.ShowLeaderDisconnectedOverlay(show);
            // Hides the foreground while the overlay shows, so rider icons do not show through.
            foregroundView.Active = !show;
        }

        private void PositionMainRider(double lossInSeconds)
        {
            mainRiderImage.Layout(0f, 0.5f, 0.5f, 0.5f, GetMainRiderPosition(lossInSeconds));
        }

        /// <summary>
        /// Returns x position for rider icon where:
        /// - f both ends of the magnet view corresponds to [-MaxGapSeconds, +MaxGapSeconds] times 
        /// - 0 center of the magnet view corresponds to 0 time
        /// </summary>
        private float GetMainRiderPosition(double gapSeconds)
        {
            // Positive gap means behind the leader and maps left of the leader icon at x=128; the
            // gap is clamped to ±MaxGapSeconds so the icon never leaves the view.
            if (gapSeconds > 0)
            {
                if (gapSeconds > MaxGapSeconds)
                {
                    gapSeconds = MaxGapSeconds;
                }
                // Behind side spans 108 px from 128 down to 20: with MaxGapSeconds 20, a 10 s gap
                // gives 128 - 5.4*10 = 74.
                return 128 - (108.0f/MaxGapSeconds) * (float)gapSeconds;
            }
            else
            {
                if (gapSeconds < -MaxGapSeconds)
                {
                    gapSeconds = -MaxGapSeconds;
                }
                // Ahead side spans only 52 px from 128 up to 180, so ahead gaps are compressed: a
                // 10 s lead gives 128 + 2.6*10 = 154.
                return 128 + (52.0f/MaxGapSeconds) * (float)-gapSeconds;
            }
        }

        public void UpdateOtherRiders(List<IRouteRider> groupRideRiders, double mainRiderGapSeconds, double mainRiderDistance, double leaderDistance = 0)
        {
            if (groupRideRiders.Count == 0)
            {
                ClearGroups();
                return;
            }
            
            // Zero means no new leader distance was given, so the last known value is kept; it
            // starts at 0 until a nonzero value arrives.
            if (leaderDistance != 0)
            {
                leaderRouteDistance = leaderDistance;
            }
            
            // A zero gap gives no distance-per-second scale, so the last layout is kept.
            if (mainRiderGapSeconds == 0)
            {
                return;
            }

            // limits for equal distance of magnet view sides from leader icon
            var delta = (leaderRouteDistance - mainRiderDistance) / mainRiderGapSeconds * MaxGapSeconds;
            var minDistance = leaderRouteDistance - delta;
            var maxDistance = leaderRouteDistance + delta;

            // ensure order
            groupRideRiders = groupRideRiders.OrderBy(r => r.RouteDistance).ToList();
            
            // Strict bounds, so riders exactly at minDistance or maxDistance are dropped.
            groupRideRiders = groupRideRiders.Where(r => r.RouteDistance > minDistance && r.RouteDistance < maxDistance)
                .ToList();

            CreateOrUpdateGroups(groupRideRiders, minDistance, maxDistance);

            if (groups.Count == 0)
            {
                return;
            }

            // Group sizes are never set to zero here, so the filter only guards against that; Min
            // is safe because groups is non-empty.
            var minGroupSize = groups.Where(g => g.Size > 0).Min(g => g.Size);
            var maxGroupSize = groups.Max(g => g.Size);

            foreach (var rg in groups)
            {
                // brightness of riders depends on how big the group is
                if (maxGroupSize == minGroupSize)
                {
                    rg.Pin.Alpha = 1;
                }
                else
                {
                    // Alpha runs from 0.7 for the smallest group to 1.0 for the largest: sizes
                    // 2..6 give a size-4 group 0.7 + 0.5*0.3 = 0.85.
                    rg.Pin.Alpha = 0.7f + (rg.Size - minGroupSize) / (float)(maxGroupSize - minGroupSize) * 0.3f;
                }

                // on the left side, riders are always in front of leader icon, icon position is half the distance from leader to the rider,
                // we use minDistance to define the scale, so the rider is always in view (as min and max distance is the same for both for a given gapMaximumTime)   
                if (rg.RouteDistance < leaderRouteDistance)
                {
                    // riders on the left of leader icon + scale position to ([-half of icon - rider icon size, -half of icon], [-delta, +delta])
                    rg.Pin.Layout(0f, 0.5f, 0.5f, 0.5f, (float)((rg.RouteDistance - minDistance) / delta * 108.0f + 20.0f)); 
                }
                else
                {
                    // riders on the right of leader icon - leader icon position is already adjusted, no need for additional offset
                    rg.Pin.Layout(0f, 0.5f, 0.5f, 0.5f, (float)((rg.RouteDistance - leaderRouteDistance) / delta * 52.0f + 128.0f)); 
                }
            }
        }

        private void CreateOrUpdateGroups(List<IRouteRider> groupRideRiders, double minDistance, double maxDistance)
        {
            var obsoleteGroups = new List<Group>();
            
            // the area is distributed non-linearly
            // to 2/3 and 1/3 of view as groups may be more concentrated near the leader
            var width = (maxDistance - minDistance) / MaxDisplayedGroups;
            
            for (var groupIndex = 0; groupIndex < MaxDisplayedGroups; groupIndex++)
            {
                var groupMaxDistance = maxDistance;
                var groupMinDistance = maxDistance - width * (groupIndex < 3 ? 2 : 0.57);
                // Moves the upper bound down so the next band starts where this one ended.
                maxDistance -= width * (groupIndex  < 3 ? 2 : 0.57);
                
                var riders = groupRideRiders.Where(r => r.RouteDistance > groupMinDistance && r.RouteDistance < groupMaxDistance).ToList();
                // The group of a band is found through its pin's band id; true when no Group
                // exists yet for this band, so one is appended.
                var bandGroup = groups.FirstOrDefault(g => g.Pin != null && g.Pin.GroupId == groupIndex);
                var ghostGroup = bandGroup == null;
                
                if (riders.Count == 0)
                {
                    // An empty band frees its pin and drops its group, but removal waits until
                    // after the loop.
                    if(bandGroup != null)
                    {
                        FreePin(bandGroup.Pin);
                        obsoleteGroups.Add(bandGroup);
                    }
                    continue; 
                }

                var grp = ghostGroup ? CreateGroup() : bandGroup;
                grp.Pin = GetOrCreatePin(groupIndex);
                grp.Size = riders.Count;
                grp.RouteDistance = riders.Average(r => r.RouteDistance);
            }
            
            // Removing shifts later groups down, so after this a group's list index may no longer
            // match its band index.
            obsoleteGroups.ForEach(g => groups.Remove(g));
            obsoleteGroups.Clear();
        }

        private GroupPin GetOrCreatePin(int groupId)
        {
            // Reuses the pin already bound to this band; SingleOrDefault throws if two pins share
            // an id.
            var pin = groupPins.SingleOrDefault(p => p.GroupId == groupId);
            if (pin != null)
            {
                return pin;
            }

            // Otherwise recycles a freed pin before creating a new one.
            pin = groupPins.FirstOrDefault(p => p.FreeToUse);
            if (pin != null)
            {
                pin.GroupId = groupId;
                return pin;
            }
            
            pin = UIRect.Create<GroupPin>(foregroundView.transform);
            // Uses DefaultMaxGapSeconds (20) as the pin's pixel size, equal to RiderIconSize.
            pin.Size = new Vector2(DefaultMaxGapSeconds, DefaultMaxGapSeconds);
            pin.Sprite = Resources.Load<Sprite>(RiderIcon);
            pin.Color = Colors.Gray;
            pin.GroupId = groupId;
            // First sibling so pins draw behind the leader and main rider icons.
            pin.SetAsFirstSibling();
            groupPins.Add(pin);
            return pin;
        }
        
        private void FreePin(GroupPin pin)
        {
            var idx = groupPins.IndexOf(pin);
            if (idx >= 0)
            {
                // Setting -1 also deactivates the pin through the GroupId setter.
                groupPins[idx].GroupId = -1;
            }
        }

        private Group CreateGroup()
        {
            var group = new Group();
            groups.Add(group);
            return group;
        }

        private void ClearGroups()
        {
            foreach (var group in groups)
            {
                // Assumes every group has a pin; a group whose Pin is null would throw here.
                Destroy(group.Pin.gameObject);
            }
            // Pins not owned by a group are dropped from the list without being destroyed.
            groupPins.Clear();
            groups.Clear();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            foregroundView.Size = new Vector2(ViewWidth, ForegroundHeight);
            foregroundView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // Leader icon fixed at x=128, the zero-gap point used by all position mappings.
            leaderImage.Layout(0f, 0.5f, 0.5f, 0.5f, 128, 0, 0, 0);
            mainRiderImage.Layout(0f, 0.5f, 0.5f, 0.5f, RiderIconSize, 0, 0, 0);

            riderGapLabel.Layout(0, 1, 0, 1, 15, 0, 0, 5);
            riderSavingLabel.Layout(1, 1, 1, 1, 0, 0, 15, 5);
        }
    }
    
    public class Group
    {
        public int Size { get; set; }
        public double RouteDistance { get; set; }
        public GroupPin Pin { get; set; }
    }

    /// <summary>
    /// Pooled rider icon; active exactly while bound to a group id of 0 or more.
    /// </summary>
    public class GroupPin : UIImage
    {
        private int groupId = -1; // -1 indicates free pin

        public bool FreeToUse => GroupId < 0;

        public int GroupId
        {
            get => groupId;
            set
            {
                groupId = value;
                Active = groupId >= 0;
            }
        }
    }
}
