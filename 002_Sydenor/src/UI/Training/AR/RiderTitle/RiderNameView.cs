using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Training.Extensions;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Training.AR.RiderTitle
{
    /// <summary>
    /// Name pill: an optional ride-mode icon, the name, an optional friend icon, then a separator
    /// with the power value and unit.
    /// </summary>
    public class RiderNameView : UIView
    {
        private const float DefaultHeight = 36;
        private const float SeparatorWidth = 1;
        private const float HorizontalSpacing = 8;
        private const float RightSideWidth = 52;
        private const float IconSize = 24;
        private const float RideModeIconSize = 22;
        private const float RideModeIconSpacing = 4;

        private UIImage icon;
        private UIImage rideModeIcon;
        private UIView separator;
        private UILabel nameLabel;
        private UILabel valueLabel;
        private UILabel unitLabel;

        private bool powerValueEnabled;

        public bool EnablePowerValue
        {
            get => powerValueEnabled;
            set
            {
                // Skipping when the value is unchanged avoids an extra layout and resize.
                if (powerValueEnabled == value)
                {
                    return;
                }

                powerValueEnabled = value;

                // Null checks allow this setter to run before Initialize has created the children.
                if (valueLabel != null)
                {
                    valueLabel.Active = value;
                }

                if (unitLabel != null)
                {
                    unitLabel.Active = value;
                }

                if (separator != null)
                {
                    separator.Active = value;
                }

                NeedsLayoutChildren = true;
                SetPreferredSize();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            nameLabel = LabelFactory.Design3.Create(transform, "nameLabel", LabelStyles.Text22ExtraBold, Colors.Design3.Text.Default);
            nameLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            nameLabel.EnableWordWrapping = false;
            // The value and unit labels reuse the GameObject name "nameLabel", so lookups by name
            // cannot tell the three labels apart.
            valueLabel = LabelFactory.Design3.Create(transform, "nameLabel", LabelStyles.Text18ExtraBold, Colors.Design3.Text.Default);
            valueLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Center;
            unitLabel = LabelFactory.Design3.Create(transform, "nameLabel", LabelStyles.Text12Bold, Colors.Design3.Text.Default);
            unitLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Center;
            separator = Create<UIView>(transform, "separator");
            separator.BackgroundColor = Colors.White40;

            icon = Create<UIImage>(transform, "icon");
            icon.Size = new Vector2(IconSize, IconSize);
            icon.Active = false;

            rideModeIcon = Create<UIImage>(transform, "rideModeIcon");
            rideModeIcon.Size = new Vector2(RideModeIconSize, RideModeIconSize);
            rideModeIcon.PreserveAspect = true;
            rideModeIcon.Active = false;

            // Set directly instead of through the property, so no layout runs before any text
            // exists.
            powerValueEnabled = true;
        }

        public void SetName(string riderName)
        {
            nameLabel.Text = riderName;
            NeedsLayoutChildren = true;
        }

        public void SetPowerValue(string value)
        {
            valueLabel.Text = value;
            NeedsLayoutChildren = true;
        }

        public void SetPowerUnit(string unit)
        {
            // Null-safe: a null unit clears the label.
            unitLabel.Text = unit?.ToUpper();
            NeedsLayoutChildren = true;
        }

        public void ShowFriendIcon()
        {
            icon.Sprite = Resources.Load<Sprite>("Images/Design3/Training/icon-user-star");
            icon.Active = true;
            NeedsLayoutChildren = true;
        }

        public void SetRideMode(IRouteRider rider, ActivityTrainingType trainingType)
        {
            // Shown by default; each branch that has nothing to show hides it again.
            rideModeIcon.Active = true;
            if (rider is GhostRider)
            {
                rideModeIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Training/icon-ghost");
            }
            else if (rider is PacePartnerRider or VirtualRider)
            {
                rideModeIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Training/icon-pace-partners");
            }
            else if (rider is SegmentRider)
            {
                rideModeIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Training/icon-stopwatch");
                // Segment riders get a fixed muted colour instead of the per-rider colour.
                rideModeIcon.Color = Colors.Design3.NonContextual.PlatinumGray.Muted;
            }
            else if (rider is NetRider netRider)
            {
                if (SameRideModeAsMainRider(netRider, trainingType))
                {
                    // The icon is only for riders doing something different from the local rider,
                    // so a matching mode shows none.
                    rideModeIcon.Active = false;
                    return;
                }

                switch (netRider.RideMode)
                {
                    case NetRiderRideMode.Ride:
                        rideModeIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Training/icon-ride-default-alt");
                        break;

                    case NetRiderRideMode.Workout:
                        rideModeIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Training/icon-workout");
                        break;

                    case NetRiderRideMode.GroupRide:
                    case NetRiderRideMode.Race:
                    default:
                        // Group-ride and race riders never get an icon, even when the local rider
                        // is in a different mode.
                        rideModeIcon.Active = false;
                        return;
                }

                rideModeIcon.Color = netRider.GetNetRiderColor();
            }
            else
            {
                rideModeIcon.Active = false;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Matches the local activity type to the network ride mode; unlisted activity types never
        /// count as matching.
        /// </summary>
        private bool SameRideModeAsMainRider(NetRider rider, ActivityTrainingType trainingType)
        {
            switch (trainingType)
            {
                case ActivityTrainingType.Route:
                case ActivityTrainingType.CreatorPreview:
                case ActivityTrainingType.Tutorial:
                    return rider.RideMode == NetRiderRideMode.Ride;

                case ActivityTrainingType.Workout:
                case ActivityTrainingType.PowerControlWorkout:
                case ActivityTrainingType.SlopeControlWorkout:
                case ActivityTrainingType.WorkoutFtpTest:
                    return rider.RideMode == NetRiderRideMode.Workout;

                case ActivityTrainingType.GroupRide:
                    return rider.RideMode == NetRiderRideMode.GroupRide;

                case ActivityTrainingType.Race:
                    return rider.RideMode == NetRiderRideMode.Race;

                default:
                    return false;
            }
        }

        public void SetPreferredSize()
        {
            // Lays out first because the width is read from the laid-out nameLabel.Right.
            LayoutChildren();
            Height = DefaultHeight;

            // nameLabel.Right already includes the ride-mode icon offset. The friend icon is added
            // after the power part, which matches the order of the sum, not the left-to-right
            // layout.
            var w = nameLabel.Right + HorizontalSpacing;
            if (powerValueEnabled)
            {
                w += separator.Width + RightSideWidth;
            }

            if (icon.Active)
            {
                w += icon.Width + HorizontalSpacing;
            }

            Width = w;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            separator.Height = Height;
            separator.Width = SeparatorWidth;
            nameLabel.TrimSize();
            // Long names are capped at 140 wide and cut with the ellipsis set in Initialize.
            nameLabel.Width = Mathf.Min(nameLabel.Width, 140);
            nameLabel.CenterY = Height / 2;
            float spacerWidth = HorizontalSpacing;
            if (rideModeIcon.Active)
            {
                rideModeIcon.CenterY = nameLabel.CenterY;
                rideModeIcon.Left = HorizontalSpacing;
                spacerWidth += rideModeIcon.Width + RideModeIconSpacing;
            }
            nameLabel.Left = spacerWidth;

            var right = nameLabel.Right;

            if (icon.Active)
            {
                icon.CenterY = nameLabel.CenterY;
                icon.Left = right + HorizontalSpacing;
                right = icon.Right;
            }

            if (powerValueEnabled)
            {
                separator.Left = right + HorizontalSpacing;
                valueLabel.Width = RightSideWidth;
                valueLabel.Height = 18;

                unitLabel.Width = RightSideWidth;
                unitLabel.Height = 16;
                unitLabel.Bottom = Height - 1;

                valueLabel.Top = 1;
                // The value and unit stack in the right-hand column just after the separator,
                // value at the top and unit at the bottom.
                unitLabel.Left = valueLabel.Left = separator.Right;
            }
        }
    }
}
