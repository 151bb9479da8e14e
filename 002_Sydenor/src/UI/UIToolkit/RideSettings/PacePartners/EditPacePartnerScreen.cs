/*
 * Lets the user pick a pace partner's target weighted power in W/kg on an overlay. Every requested
 * value snaps to the closest pass in the supplied table, and the screen shows that pass's time,
 * average speed, power and power zone. LoadViews must run before Init, because Init calls Set,
 * which writes to the labels LoadViews looks up. The minus and plus buttons re-enter Set from the
 * current snapped value. Every way out (escape, backdrop, back, confirm) goes through Close, which
 * reports the new value through RiderChanged only when it differs from the value at opening.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Training.PacePartnerRiders;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.RideSettings.PacePartners
{
    public class EditPacePartnerScreen: UitkScreen, IScaling<DashboardScaling>
    {
        private VisualElement backdrop;
        private Button backButton;
        private Button confirmButton;
        
        private VisualElement avatarImage;
        private Label partnerName;
        
        private TextField weightedPowerField;
        private Label estimatedTimeValue;
        private Label avgSpeedValue;
        private Label powerValue;
        private Label zoneValue;
        private Button minusButton;
        private Button plusButton;


        private PacePartnerPassTable pacePartnerPassTable;
        private PacePartnerPassMetaData closestPass;
        private float riderWeight;
        /// <summary>
        /// originalWkg is the snapped value at opening and adjustedWkg the current snapped value;
        /// Close compares the two.
        /// </summary>
        private float originalWkg;
        private float adjustedWkg;
        
        public Action<float> RiderChanged { get; set; }
        public override string AnalyticName => "pace-partner-edit";
        protected override bool ApplySafeRightOffset => true;

        private IUserZoneItemsContainer userZones;

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }

        public override void OnEscape()
        {
            Close();
        }
        
        public void Init(int id, float weight, float wkg, PacePartnerPassTable passes)
        {
            // Zones are fetched before Set runs, since Set uses them to name and colour the zone
            // label.
            userZones = IoC.Get<IUserProfileManager>().GetUserZones().GetZone(ZoneType.Power);
          
            pacePartnerPassTable = passes;
            riderWeight = weight;
            
            Set(wkg);
            // Taken from the snapped pass rather than the wkg argument, so opening on an off-table
            // value such as 3.47 and closing untouched doesn't count as a change.
            originalWkg = closestPass.WeightedPower;
            weightedPowerField.value = Units.FormatWkgParts(closestPass.WeightedPower)[0];
            
            // Overwrites the label Set just filled, this time with the power rounded to whole
            // watts.
            powerValue.text = Units.FormatPower(Mathf.RoundToInt(adjustedWkg * weight), UnitFormat.Style1);

            var (imageName, name) = PacePartnerRidersFactory.GetProfileData(id);
            
            avatarImage.style.backgroundImage = new StyleBackground(Resources.Load<Texture2D>(imageName));
            partnerName.text = name;
        }

        public override void Close()
        {
            base.Close();
        
            // Compares with a tolerance so only a different snapped value fires the callback;
            // closing by any route counts as confirming.
            if(!Mathf.Approximately(originalWkg, adjustedWkg))
            {
                RiderChanged?.Invoke(adjustedWkg);
            }
        }
        
        private void Set(float wkg)
        {
            // Rounds to one decimal, then clamps to 1–5.5: 3.47 becomes 3.5, 6.2 becomes 5.5 and
            // 0.4 becomes 1.
            wkg = Mathf.Clamp(System.MathF.Round(wkg, 1), 1, 5.5f);
            
            closestPass = pacePartnerPassTable.GetClosestPass(wkg);
            // The shown value is the pass's own weighted power, not the requested one; if the
            // closest pass stays the same, a plus or minus click leaves the value where it was.
            adjustedWkg = closestPass.WeightedPower;
            var power = adjustedWkg * riderWeight;
            
            estimatedTimeValue.text = TimeFormatter.Format(closestPass.Eta.TotalSeconds, TimeFormat.Style1);
            avgSpeedValue.text = Units.FormatSpeed(closestPass.AverageSpeed, UnitSystem);
            weightedPowerField.value = Units.FormatWkgParts(closestPass.WeightedPower)[0];
            powerValue.text = Units.FormatPower(power, UnitFormat.Style1);
            
            // The zone is looked up from absolute watts (W/kg times rider weight); an index
            // outside the zone list yields null, which goes to SetTextOrHide and makes the colour
            // fall back to white.
            var zoneIndex = userZones.GetZone(power);
            var zone = userZones.Items.ElementAtOrDefault(zoneIndex);
            zoneValue.SetTextOrHide(zone?.Name);
            zoneValue.style.color = string.IsNullOrEmpty(zone?.Color) ? Color.white : ColorUtils.FromHex(zone.Color);
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            
            backdrop = root.AssertQ("Backdrop");
            backButton = root.AssertQ<Button>("BackButton");
            confirmButton = root.AssertQ<Button>("ConfirmButton");
            
            var profileBox = root.AssertQ("ProfileBox");
            avatarImage = profileBox.AssertQ("Avatar");
            partnerName = profileBox.AssertQ<Label>("Name");
            
            var weightedPowerBox = root.AssertQ("WeightedPower");
            weightedPowerField = weightedPowerBox.AssertQ<TextField>();
            weightedPowerField.DeactivateChildrenPicking();
            minusButton = weightedPowerBox.AssertQ<Button>("MinusButton");
            plusButton = weightedPowerBox.AssertQ<Button>("PlusButton");
            
            var powerBox = root.AssertQ("Power");
            powerValue = powerBox.AssertQ<Label>("Value");
            zoneValue = powerBox.AssertQ<Label>("Zone");
            
            var estimatedTimeBox = root.AssertQ("Eta");
            estimatedTimeValue = estimatedTimeBox.AssertQ<Label>("Value");
            
            var avgSpeedBox = root.AssertQ("AvgSpeed");
            avgSpeedValue = avgSpeedBox.AssertQ<Label>("Value");
            
            // Steps start from the snapped value, so each click asks for 0.1 W/kg away from what
            // is shown, then Set clamps and snaps again.
            minusButton.Clicked(() => Set(adjustedWkg - 0.1f));
            plusButton.Clicked(() => Set(adjustedWkg + 0.1f));
            
            // Backdrop, back and confirm all simply close, so any exit keeps the edited value.
            backdrop.Clicked(Close);
            backButton.Clicked(Close);
            confirmButton.Clicked(Close);
            
            ReScan();
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            base.SetUpNavigation(navigationToSet);
            
            // Focus starts on back; arrows move back to the minus/plus row to confirm, and plus is
            // reachable only sideways from minus.
            navigation.Default = backButton;
            
            backButton.Navigation(navigationToSet)
                .Down(minusButton)   
                .Right(minusButton);
            
            minusButton.Navigation(navigationToSet)
                .Up(backButton)
                .Right(plusButton)   
                .Down(confirmButton);
            
            plusButton.Navigation(navigationToSet)
                .Up(backButton)
                .Left(minusButton)   
                .Down(confirmButton);
            
            confirmButton.Navigation(navigationToSet)
                .Up(minusButton);
        }
    }
}
