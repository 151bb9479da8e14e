/*
 * Widget that shows a freestyle workout's target power and changes it in steps of 5 within 0 to
 * 2000. Holding a button repeats the step after 1000 ms and then every 200 ms. The zone bar is
 * built once, at construction, from the user's power zones. The highlighted zone is the index the
 * main rider's power zones give for the current power. A 100 ms poll notices TargetPower changes
 * made elsewhere. Until a FreeStyleWorkoutTraining is set, the buttons are soft-disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.FreeStyleWorkout;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.Main;
using Sydenor.Utils;
using PeldaRia.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutAdjust
{
    public class FreeStyleWorkoutAdjustWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private const double TrainingPowerIncrease = 5;
        
        private const double TrainingPowerMin = 0;
        private const double TrainingPowerMax = 2000;
        
        private const double RepeatedActionDelay = 1000;
        private const double RepeatedActionInterval = 200;

        private readonly VisualTreeAsset zoneTemplate;

        private readonly Button increaseButton;
        private readonly Button decreaseButton;
        private readonly Label currentValue;
        private readonly VisualElement zoneLine;

        /// <summary>
        /// The order matches the profile's zone items, and SetActiveZone indexes this list by
        /// position.
        /// </summary>
        private readonly List<(Zone, IUserZoneItem)> zones = new();

        private FreeStyleWorkoutTraining training;
        private double lastPowerValue;
        
        public FreeStyleWorkoutAdjustWidget(VisualElement root) : base(root)
        {
            increaseButton = root.AssertQ<Button>("Increase");
            decreaseButton = root.AssertQ<Button>("Decrease");
            currentValue = root.AssertQ<VisualElement>("ValueLine").AssertQ<Label>("Value");
            zoneLine = root.AssertQ("ZoneLine");

            // The first child in the layout serves as the template for each zone, so the layout
            // needs at least one child. LoadZones then clears it.
            zoneTemplate = zoneLine.Children().First().GetTemplate();
            
            increaseButton.Clicked(Increase, TimeSpan.FromMilliseconds(RepeatedActionDelay), TimeSpan.FromMilliseconds(RepeatedActionInterval));
            decreaseButton.Clicked(Decrease, TimeSpan.FromMilliseconds(RepeatedActionDelay), TimeSpan.FromMilliseconds(RepeatedActionInterval));

            currentValue.text = 0.ToString();
            lastPowerValue = 0;

            LoadZones();
            
            decreaseButton.SetSoftEnabled(training != null);
            increaseButton.SetSoftEnabled(training != null);
            
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(100));
        }
        
        public void SetTraining(IRealRiderTraining<BaseRouteRider> trainingToSet)
        {
            // Any other training type becomes null here, so the value shows 0.
            training = trainingToSet as FreeStyleWorkoutTraining;
            UpdateValues(training?.TargetPower ?? 0);
            
            decreaseButton.SetSoftEnabled(training != null);
            increaseButton.SetSoftEnabled(training != null);
            
            UpdateValues(training?.TargetPower ?? 0);
        }
        
        // This is required since our current architecture lacks event system for TargetPower updates
        private void SparseUpdate()
        {
            if (training == null)
            {
                return;
            }
            
            // Polls the value and refreshes only on change, so the text and buttons are not
            // rewritten every tick.
            var currentPower = training?.TargetPower ?? 0;
            if (currentPower != lastPowerValue)
            {
                UpdateValues(currentPower);
            }
        }

        private void UpdateValues(double currentPower)
        {
            lastPowerValue = currentPower;
            
            currentValue.text = $"{currentPower:0}";
            decreaseButton.SetSoftEnabled(currentPower > 0);
            // Increase needs a training and power below the maximum, so at 2000 it turns
            // soft-disabled.
            increaseButton.SetSoftEnabled(training != null && currentPower < TrainingPowerMax);
            // With no training or rider, index 0 is used. An index outside the zone list leaves
            // the previous highlight unchanged.
            SetActiveZone(training?.MainRider?.PowerZones.GetZone(currentPower) ?? 0);
        }

        private void LoadZones()
        {
            var profileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();
            var powerZones = profileManager.GetUserZones().GetZone(ZoneType.Power);
            
            zoneLine.Clear();
            zones.Clear();
            
            foreach (var powerZone in powerZones.Items)
            {
                TemplateContainer visualElement = zoneTemplate.CloneTree();
                var zone = new Zone(visualElement, powerZone.Name, ColorUtils.FromHex(powerZone.Color));
                zones.Add((zone, powerZone));
                
                zoneLine.Add(visualElement);
            }
            
            // Zones share the width equally, with a 2 px gap after each one except the last.
            zones.ForEach(x => x.Item1.Root.style.flexGrow = 1);

            zones.SkipLast(1).ForEach(x => x.Item1.Root.style.marginRight = new Length(2, LengthUnit.Pixel));

            SetActiveZone(0);
        }

        private void SetActiveZone(int index)
        {
            // An empty zone list or an out-of-range index is ignored rather than clearing the
            // highlight.
            if (zones.Count == 0 || index < 0 || index >= zones.Count)
            {
                return;
            }
            
            for (var i = 0; i < zones.Count; i++)
            {
                zones[i].Item1.CurrentActive = i == index;
            }
        }

        private void Increase()
        {
            // Clamped before assignment: at 1998, 1998 + 5 = 2003 becomes 2000. For Decrease, 3 -
            // 5 = -2 becomes 0. Both then refresh the display at once instead of waiting for the
            // poll.
            UpdateValues(training.TargetPower = Math.Clamp(training.TargetPower + TrainingPowerIncrease, TrainingPowerMin, TrainingPowerMax));
        }

        private void Decrease()
        {
            UpdateValues(training.TargetPower = Math.Clamp(training.TargetPower - TrainingPowerIncrease, TrainingPowerMin, TrainingPowerMax));
        }
    }
}
