/*
 * Draws one rider row: an avatar or rank, a name, a gap to the viewer, a power or speed value and
 * a career badge. The list calls SetRiderItems once when it binds a rider to the row, then
 * UpdateOrder, UpdateValues and SetLevelBadge on every refresh. Order is a float that moves toward
 * the integer slot over several frames; the parent's LayoutChildren reads it for position, and
 * UpdateValues reads it for the striped background. Text refreshes are held to at most one per
 * half second. LayoutChildren places the children, with a reduced layout for Strava rows.
 */
using Units = Sydenor.Backend.Utils.Units;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.UserProfile.Career;
using AvatarView = Sydenor.UI.Common.Avatar.AvatarView;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class RiderView : UIView
    {
        private const int DefaultWidth = 200;
        private const int DefaultHeight = 44;
        private const float AvatarBorderWidth = 2f;
        private const string IconGroupRideLeaderPath = @"Images/Icons/icon-leader-star";
        private const float RiderNameLabelWidth = 122f;

        /// <summary>
        /// Rows alternate between these two shades, chosen in UpdateValues by whether Order is
        /// even.
        /// </summary>
        private static readonly Color LightBackground = Colors.Black25;
        private static readonly Color DarkBackground = Colors.Black50;
        
        private UIView groupRideLeaderBackground;
        private UIView groupRideLeaderIconBackground;
        private UIImage groupRideLeaderIcon;
        private UILabel riderNameLabel;
        private UILabel riderValueLabel;
        private UILabel riderValueUnitsLabel;
        private UILabel riderDistanceDifferenceLabel;
        private UILabel riderDistanceDifferenceUnitsLabel;
        private float scaleFactor;

        private CurrentCareerLevelImage currentCareerLevelImage;

        private System.TimeSpan updateValuesTimestamp;

        /// <summary>
        /// float.MinValue marks a row that has no order yet, so the first UpdateOrder call snaps
        /// straight to its slot.
        /// </summary>
        public float Order { get; set; } = float.MinValue;

        public AvatarView AvatarView { get; private set; }
        public UILabel RiderRankLabel { get; private set; }
        public string RiderFirebaseUid { get; private set; }
        private IRouteRider shownRider; 

        protected override void Start()
        {
            base.Start();

            var canvases = GetComponentsInParent<Canvas>();
            // GetComponentsInParent lists the row's own object first and then moves up, so the
            // last entry is the canvas nearest the root.
            scaleFactor = canvases[canvases.Length - 1].scaleFactor;
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(DefaultWidth, DefaultHeight);

            riderNameLabel = LabelFactory.Create(transform, 16);
            riderNameLabel.name = "riderNameLabel";
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Alignment = TextAnchor.MiddleLeft;
            riderNameLabel.EnableWordWrapping = false;
            riderNameLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            // The name is cut off at 122 units, which leaves room for the badge at the row's right
            // edge.
            riderNameLabel.Size = new Vector2(RiderNameLabelWidth, 22);

            groupRideLeaderBackground = UIRect.Create<UIView>(transform, nameof(groupRideLeaderBackground));
            // This disc is 38 units wide and drawn 2 units up and left of the 34-unit avatar, so
            // it shows as a 2-unit ring around it.
            groupRideLeaderBackground.Size = new Vector2(38, 38);
            groupRideLeaderBackground.BackgroundColor = Colors.Black;
            groupRideLeaderBackground.SetCornerRadius(19f);

            AvatarView = UIRect.Create<AvatarView>(transform, nameof(AvatarView));
            AvatarView.BorderWidth = AvatarBorderWidth;
            AvatarView.Size = new Vector2(34, 34);

            // It is a child of the avatar, so the leader star moves with it and is hidden along
            // with it by UpdateRank.
            groupRideLeaderIconBackground = UIRect.Create<UIView>(AvatarView.transform, nameof(groupRideLeaderIconBackground));
            groupRideLeaderIconBackground.Size = new Vector2(16, 16);
            groupRideLeaderIconBackground.SetCornerRadius(8);
            groupRideLeaderIconBackground.BackgroundColor = Colors.Black;

            groupRideLeaderIcon = UIRect.Create<UIImage>(groupRideLeaderIconBackground.transform, nameof(groupRideLeaderIcon));
            groupRideLeaderIcon.Sprite = Resources.Load<Sprite>(IconGroupRideLeaderPath);
            groupRideLeaderIcon.Size = new Vector2(12, 12);

            RiderRankLabel = LabelFactory.Create(transform, 14);
            RiderRankLabel.name = nameof(RiderRankLabel);
            // Same width as the avatar, because UpdateRank shows this label in place of the
            // avatar.
            RiderRankLabel.Size = new Vector2(34, 44);
            RiderRankLabel.FontSizeMax = 14;
            RiderRankLabel.EnableWordWrapping = false;
            RiderRankLabel.EnableAutoSizing = true;
            RiderRankLabel.Color = Colors.White;
            RiderRankLabel.Active = false;

            // Monospaced digits keep the number's width steady as it changes between refreshes.
            riderDistanceDifferenceLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Monospaced);
            riderDistanceDifferenceLabel.name = nameof(riderDistanceDifferenceLabel);
            riderDistanceDifferenceLabel.Color = Colors.White;
            riderDistanceDifferenceLabel.EnableWordWrapping = false;
            riderDistanceDifferenceLabel.Alignment = TextAnchor.MiddleRight;

            riderDistanceDifferenceUnitsLabel = LabelFactory.Create(transform, 12);
            riderDistanceDifferenceUnitsLabel.name = nameof(riderDistanceDifferenceUnitsLabel);
            riderDistanceDifferenceUnitsLabel.Color = Colors.White70;
            riderDistanceDifferenceUnitsLabel.EnableWordWrapping = false;
            riderDistanceDifferenceUnitsLabel.Alignment = TextAnchor.MiddleLeft;

            riderValueLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Monospaced);
            riderValueLabel.name = nameof(riderValueLabel);
            riderValueLabel.Color = Colors.White;
            riderValueLabel.EnableWordWrapping = false;
            riderValueLabel.Alignment = TextAnchor.MiddleLeft;

            riderValueUnitsLabel = LabelFactory.Create(transform, 12);
            riderValueUnitsLabel.name = nameof(riderValueUnitsLabel);
            // This is only a starting text; SetRiderValueUnitsLabel replaces it once the attribute
            // and units are known.
            riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.PercentFtp);
            riderValueUnitsLabel.EnableWordWrapping = false;
            riderValueUnitsLabel.Alignment = TextAnchor.MiddleLeft;
            riderValueUnitsLabel.Color = Colors.White70;
            riderValueUnitsLabel.FontSize = 12;
            
            currentCareerLevelImage = UIRect.Create<CurrentCareerLevelImage>(transform, nameof(currentCareerLevelImage));
            currentCareerLevelImage.Size = new Vector2(36, 36);
        }

        public void SetRiderItems(IRouteRider rider, bool groupRideLeader)
        {
            shownRider = rider;
            // Pooled rows keep Hidden from their previous rider, so it is cleared before the
            // EtaRider branch may set it again.
            riderValueLabel.Hidden = false;
            riderValueUnitsLabel.Hidden = false;
            
            if (rider is GhostRider)
            {
                AvatarView.SetResourceIcon(AvatarView.IconType.Ghost);
                AvatarView.BorderColor = rider.UserColor;
                AvatarView.BorderWidth = AvatarBorderWidth;
            }
            else if (rider is StravaRider stravaRider)
            {
                // Effort types other than these three leave whatever icon the avatar already has.
                switch (stravaRider.EffortType)
                {
                    case EffortType.Kom:
                        AvatarView.SetResourceIcon(AvatarView.IconType.StravaKom);
                        break;
                    case EffortType.Qom:
                        AvatarView.SetResourceIcon(AvatarView.IconType.StravaQom);
                        break;
                    case EffortType.Pr:
                        AvatarView.SetResourceIcon(AvatarView.IconType.StravaPr);
                        break;
                }

                // Strava rows show no border, so the width is set back to 2 for every other kind
                // of rider.
                AvatarView.BorderColor = Color.clear;
                AvatarView.BorderWidth = 0;
            }
            else if (rider is EtaRider)
            {
                // Hidden is set only for AI-buddy riders and is cleared above for every other
                // rider. UpdateValues also toggles Active on the same
                // labels.
                riderValueLabel.Hidden = true;
                riderValueUnitsLabel.Hidden = true;
                AvatarView.SetResourceIcon(AvatarView.IconType.AIBuddy);
                AvatarView.BorderColor = rider.UserColor;
                AvatarView.BorderWidth = AvatarBorderWidth;
            }
            else
            {
                AvatarView.Url = rider.AvatarUrl;
                AvatarView.BorderColor = rider.UserColor;
                AvatarView.BorderWidth = AvatarBorderWidth;
            }

            riderNameLabel.Text = rider.NameShort;

            // UpdateValues refines this on the next refresh and hides the disc behind a followed
            // leader's avatar.
            groupRideLeaderBackground.Active = groupRideLeader;
            groupRideLeaderIconBackground.Active = groupRideLeader;
            groupRideLeaderIcon.Active = groupRideLeader;
        }

        public void UpdateOrder(int order)
        {
            // Example: at 60 fps (deltaTime ≈ 0.0167), moving from 2 to 3 gives diff 1 and a step
            // of 0.083, so Order becomes 2.083; from 2 to 4 gives diff 2 and a step of 0.167. A
            // jump from 2 to 6 has diff 4 and snaps.
            if (Order == float.MinValue)
            {
                Order = order;
            }
            else
            {
                // At least 1, so the row keeps moving at speed 5 even for gaps under one slot.
                var diff = Mathf.Max(1f, Mathf.Abs(order - Order));
                if (diff >= 3)
                {
                    Order = order;
                }
                else
                {
                    Order = Mathf.Clamp(order, Order - Time.deltaTime * 5f * diff, Order + Time.deltaTime * 5f * diff);
                }
            }
        }

        public void UpdateRank(int rank)
        {
            // The rank replaces the avatar; AddOrUpdateRider restores the avatar for rows that are
            // not followed.
            AvatarView.Active = false;
            RiderRankLabel.Active = true;
            RiderRankLabel.Text = $"{rank}.";
        }

        public void UpdateValues(IRouteRider rider, double distanceDifference, double value, SydenorAttribute valueAttribute, UnitSystem unitSystem, PowerUnit powerUnit, bool followedRider, bool groupRideLeader)
        {
            RiderFirebaseUid = rider.FirebaseUid;

            // Activity flags are set on every call, while the texts below change at most twice a
            // second.
            var isStravaRider = rider is StravaRider;
            var isEtaRider = rider is EtaRider;

            riderDistanceDifferenceLabel.Active = !followedRider;
            // Strava rows show a signed time in the number label and no unit label.
            riderDistanceDifferenceUnitsLabel.Active = !followedRider && !isStravaRider;
            groupRideLeaderBackground.Active = groupRideLeader && !followedRider;
            groupRideLeaderIconBackground.Active = groupRideLeader;
            groupRideLeaderIcon.Active = groupRideLeader;

            // Strava and EtaRider rows never show a power or speed value.
            riderValueLabel.Active = !(isStravaRider || isEtaRider);
            riderValueUnitsLabel.Active = !(isStravaRider || isEtaRider);

            riderNameLabel.Text = rider.NameShort;
            
            // Both the texts and the layout request are held back until half a second has passed
            // since the last refresh.
            if (Clock.SecondsSince(updateValuesTimestamp) > 0.5f)
            {
                if (rider is StravaRider stravaRider)
                {
                    var timeGap = stravaRider.GetTimeGap(distanceDifference);
                    var timeString = TimeFormatter.Format(System.Math.Abs(timeGap), TimeFormat.Style3);
                    // Abs strips the sign before formatting, and the sign is written back by hand
                    // so that both directions carry one.
                    riderDistanceDifferenceLabel.Text = timeGap < 0 ? $"-{timeString}" : $"+{timeString}";
                    riderDistanceDifferenceLabel.TrimSize();
                }
                else
                {
                    if (!followedRider)
                    {
                        // Entry 0 holds the number and entry 1 the unit, in separate labels so
                        // that the units can use a smaller, dimmer style.
                        var distanceString = Units.FormatDistanceParts(distanceDifference, unitSystem);
                        riderDistanceDifferenceLabel.Text = distanceString[0];
                        riderDistanceDifferenceLabel.TrimSize();

                        riderDistanceDifferenceUnitsLabel.Text = distanceString[1];
                        riderDistanceDifferenceUnitsLabel.TrimSize();
                    }
                    
                    SetRiderValueUnitsLabel(valueAttribute, powerUnit, unitSystem);

                    switch (valueAttribute)
                    {
                        case SydenorAttribute.Power:
                        {
                            // NaN shows as "-". In FTP mode 85.4 becomes "85"; otherwise the value
                            // keeps one decimal, so 3.456 becomes "3.5".
                            var cadence = double.IsNaN(value) ? "-" : value.ToString(powerUnit == PowerUnit.Ftp ? "0" : "0.0");
                            // The text is resized only when it actually changed.
                            if (!riderValueLabel.Text.Equals(cadence))
                            {
                                riderValueLabel.Text = cadence;
                                riderValueLabel.TrimSize();
                            }

                            break;
                        }
                        case SydenorAttribute.Speed:
                            riderValueLabel.Text = double.IsNaN(value) ? "-" : Units.FormatSpeedValue(value, unitSystem);
                            riderValueLabel.TrimSize();
                            break;
                        default:
                            // Only Power and Speed are accepted; any other attribute throws, but
                            // only when a refresh is due and the rider is not Strava.
                            throw new System.ArgumentOutOfRangeException(nameof(valueAttribute));
                    }
                }

                updateValuesTimestamp = Clock.Now;
                NeedsLayoutChildren = true;
            }

            // During the order animation Order is fractional, so for example 2.0 gives the light
            // shade while 2.1 and 3 give the dark one.
            BackgroundColor = Order % 2 == 0 ? LightBackground : DarkBackground;
        }

        public void SetLevelBadge(CareerBadgeData badgeData)
        {
            // A null badge hides the image but keeps its Url, so the same badge is not loaded
            // again when it comes back.
            if (badgeData == null)
            {
                currentCareerLevelImage.Hidden = true;
                return;
            }
            
            currentCareerLevelImage.Hidden = false;
            
            if (currentCareerLevelImage.Url != null && currentCareerLevelImage.Url.Equals(badgeData.Url))
            {
                return;
            }
            
            currentCareerLevelImage.SetLevel(badgeData.Url);
        }

        /// <summary>
        /// A label is rewritten only when its text differs. A power unit other than FTP or W/kg
        /// keeps the previous text, and the resize always runs.
        /// </summary>
        private void SetRiderValueUnitsLabel(SydenorAttribute attribute, PowerUnit powerUnit, UnitSystem unitSystem)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                    if (powerUnit == PowerUnit.Ftp &&
                        riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.PercentFtp))
                    {
                        riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.PercentFtp);
                    }
                    else if (powerUnit == PowerUnit.WattPerKg &&
                             riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.WattPerKg))
                    {
                        riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.WattPerKg);
                    }

                    break;
                case SydenorAttribute.Speed:
                    if (unitSystem == UnitSystem.Metric && riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.KilometersPerHour))
                    {
                        riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.KilometersPerHour);
                    }
                    else if (unitSystem == UnitSystem.English && riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.MilesPerHour))
                    {
                        riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.MilesPerHour);
                    }
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(attribute));
            }

            riderValueUnitsLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Strava rows get their own layout, which positions only the avatar, name and gap; the
            // other children keep their places and are hidden through Active.
            if (shownRider is StravaRider)
            {
                LayoutChildrenStravaRider();
                return;
            }

            // Left inset 46 clears the 6-unit avatar offset plus its 34-unit width with 6 units to
            // spare, and the value label below uses the same 46.
            riderNameLabel.Layout(0, 0, 0, 0, 46, 5, 0, 0);
            groupRideLeaderBackground.Layout(0, 0, 0, 0, 4, 2, 0, 0);
            AvatarView.Layout(0, 0, 0, 0, 6, 4, 0, 0);
            groupRideLeaderIconBackground.Layout(1, 0, 0.5f, 0.5f, 0, 5, 5, 0);
            groupRideLeaderIcon.Layout(0.5f, 0.5f, 0.5f, 0.5f);

            var riderValueY = Height - 5;
            // The unit labels sit 0.6 units higher than the numbers because they use a smaller
            // font.
            var riderValueUnitsY = Height - 5.6f;
            
            // The units label is placed first because the number label is positioned off its Left
            // edge; both are right-aligned to the name column's end.
            riderDistanceDifferenceUnitsLabel.Bottom = riderValueUnitsY;
            riderDistanceDifferenceUnitsLabel.Right = riderNameLabel.Right ;
            
            riderDistanceDifferenceLabel.Right = riderDistanceDifferenceUnitsLabel.Left - 3;
            riderDistanceDifferenceLabel.Bottom = riderValueY;


            riderValueLabel.Bottom = riderValueY;
            riderValueLabel.Left = 46;
            riderValueUnitsLabel.Bottom = riderValueUnitsY;
            riderValueUnitsLabel.Left = riderValueLabel.Right + 3;
            
            // The badge is pinned to the row's right edge and centered vertically.
            currentCareerLevelImage.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 10, 0);
            currentCareerLevelImage.Right = Right;
            currentCareerLevelImage.CenterY = Height * 0.5f;
        }
        
        private void LayoutChildrenStravaRider()
        {
            AvatarView.Top = 4;
            AvatarView.Left = 6;
            
            // Name and time gap share the avatar's vertical center on a single line, and the gap
            // stays 10 units in from the right.
            riderNameLabel.CenterY = AvatarView.CenterY;
            riderNameLabel.Left = AvatarView.Right + 6;

            riderDistanceDifferenceLabel.CenterY = AvatarView.CenterY;
            riderDistanceDifferenceLabel.Right = Right - 10f;
        }
    }
}
