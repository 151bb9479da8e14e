using MPCommon.Messages;
using Sydenor.Backend;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Training.Extensions;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.AR.RiderTitle
{
    /// <summary>
    /// Common base for rider labels: a world-space canvas plus a box collider so the label can be
    /// hit by raycasts.
    /// </summary>
    public abstract class RiderLabelBase : UIRect
    {
        protected BoxCollider boxColliderComponent;

        public Canvas CanvasComponent { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            CanvasComponent = AddComponent<Canvas>();
            CanvasComponent.renderMode = RenderMode.WorldSpace;
            boxColliderComponent = AddComponent<BoxCollider>();
            boxColliderComponent.size = new Vector3(210, 44);
            Size = new Vector2(200, 48);
        }

        public virtual bool EnableName { get; set; }
        public virtual bool EnableKudos { get; set; }
        public virtual bool EnableLeaderFlag { get; set; }
        public virtual bool EnableRouteSegmentFlag { get; set; }
    }

    /// <summary>
    /// Same footprint and collider as a real label but with no content inside.
    /// </summary>
    public class RiderLabelPlaceholderView : RiderLabelBase
    {
    }

    public static class RiderLabelUtils
    {
        /// <summary>
        /// Refreshes the power figure and power bar; does nothing when the name is hidden, since
        /// the bar is only shown together with the name.
        /// </summary>
        public static void UpdateLabelForRider(this RiderLabelView labelView, IRider rider, OtherRidersPowerUnit indicatorUnit)
        {
            if (!labelView.EnableName)
            {
                return;
            }

            var power = rider.GetCurrentValue(SydenorAttribute.Power);
            // Treats missing power as zero so the text shows 0 and the bar resets.
            if (double.IsNaN(power))
            {
                power = 0;
            }

            if (labelView.EnablePowerText)
            {
                if (indicatorUnit == OtherRidersPowerUnit.Ftp)
                {
                    // An FTP of zero gives infinity or NaN here, and that is what gets formatted.
                    var percentFtp = power / rider.Ftp * 100.0;
                    labelView.NameView.SetPowerUnit(UnitFormatter.FormatUnit(Unit.PercentFtp));
                    labelView.NameView.SetPowerValue(percentFtp.ToString("F0"));
                }
                else if (indicatorUnit == OtherRidersPowerUnit.WattsPerKilogram)
                {
                    // Riders with no weight show 0.0 W/kg.
                    var wpk = rider.Weight > 0 ? power / rider.Weight : 0;
                    labelView.NameView.SetPowerUnit(UnitFormatter.FormatUnit(Unit.WattPerKg));
                    labelView.NameView.SetPowerValue(wpk.ToString("F1"));
                }
            }

            if (!labelView.EnablePowerBar)
            {
                return;
            }

            if (power <= 0)
            {
                labelView.PowerBarView.ResetProgress();
            }
            else
            {
                // 50% - 150% of FTP.
                float p = Mathf.InverseLerp(0.5f * (float)rider.Ftp, 1.5f * (float)rider.Ftp, (float)power);
                labelView.PowerBarView.TrySetProgress(p);
            }
        }
    }

    public class RiderLabelView : RiderLabelBase
    {
        private bool isLeader;
        public RiderNameView NameView { get; private set; }
        public RiderPowerBarView PowerBarView { get; private set; }
        public RiderKudosView KudosView { get; private set; }
        public RiderLeaderView LeaderView { get; private set; }
        public RiderRouteSegmentView RouteSegmentView { get; private set; }

        public void ShowKudos(KudosType type)
        {
            KudosView.ShowKudos(type);
        }

        public void Init(IRouteRider rider, Color riderBgColor, bool isFriend, bool isLeader, ActivityTrainingType activityTrainingType)
        {
            this.isLeader = isLeader;
            NameView.SetName(string.IsNullOrWhiteSpace(rider.Username) ? rider.NameShort : rider.Username);
            NameView.BackgroundColor = riderBgColor;
            NameView.SetRideMode(rider, activityTrainingType);
            if (isFriend)
            {
                NameView.ShowFriendIcon();
            }

            NameView.SetPreferredSize();
            if (isLeader)
            {
                LeaderView.Show();
            }

            RouteSegmentView.Show(rider as SegmentRider);
        }

        public override bool EnableName
        {
            get => NameView.Active;

            set
            {
                NameView.Active = value;
                // The bar's own Enabled flag is remembered separately, so turning the name back on
                // restores the bar only if it was enabled.
                PowerBarView.Active = value && PowerBarView.Enabled;
                NeedsLayoutChildren = true;
            }
        }

        public bool EnablePowerText
        {
            get => NameView.EnablePowerValue;
            set => NameView.EnablePowerValue = value;
        }

        public bool EnablePowerBar
        {
            get => PowerBarView.Enabled;
            set
            {
                PowerBarView.Enabled = value;
                // Shown only while both the name and the bar are enabled.
                PowerBarView.Active = EnableName && value;
            }
        }

        public override bool EnableKudos
        {
            get => KudosView.Active;
            set => KudosView.Active = value;
        }

        public override bool EnableLeaderFlag
        {
            get => LeaderView.Active;
            // Turning this on has no effect for a rider that Init did not mark as leader.
            set => LeaderView.Active = value && isLeader;
        }

        public override bool EnableRouteSegmentFlag
        {
            get => RouteSegmentView.Active;
            // Stays hidden unless a segment rider is set and has not reached the segment finish.
            set => RouteSegmentView.Active = value && RouteSegmentView.CanBeShown;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Creation order sets sibling order, so the kudos view, created last, draws above the
            // name and bar.
            LeaderView = Create<RiderLeaderView>(transform, "LeaderView");
            RouteSegmentView = Create<RiderRouteSegmentView>(transform, "RouteSegmentView");
            NameView = Create<RiderNameView>(transform, "NameView");
            PowerBarView = Create<RiderPowerBarView>(transform, "PowerBarView");
            KudosView = Create<RiderKudosView>(transform, "KudosView");
        }

        public void SetPreferredSize()
        {
            NameView.SetPreferredSize();
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            NameView.CenterX = Width / 2;
            NameView.Top = 0;

            PowerBarView.CenterX = Width / 2;
            PowerBarView.Bottom = Height;

            KudosView.CenterX = Width / 2;
            // Kudos float 16 units above the name when the name is shown, otherwise they sit at
            // the label's bottom edge.
            KudosView.Bottom = NameView.Active ? NameView.Top - 16 : Height;

            LeaderView.CenterX = Width / 2;
            LeaderView.Bottom = Height;

            RouteSegmentView.CenterX = Width / 2;
            RouteSegmentView.Bottom = Height;
        }
    }
}
