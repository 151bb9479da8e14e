/*
 * Shows the target power of a power-control workout and lets the rider change it, either by 5 with
 * the increase and decrease buttons (which repeat while held) or by an incoming remote set-target
 * action. Every change is clamped to 0..2000 and written straight into the training's TargetValue.
 * UpdateValues is the single redraw path: it updates the label, the button limits and the
 * highlighted power zone. A 100 ms poll catches target changes made elsewhere. The zone strip is
 * built once, in the constructor, from the user's profile power zones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.UIToolkit.Training.WorkoutAdjustment
{
    public class PowerControlWorkoutAdjustWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableEditation, ICustomizableAffected, ICustomizableMock, IHandle<CompAppActionMessage<CompAppSetTargetValueAction>>
    {
        /// <summary>
        /// Initial delay and repeat interval, in milliseconds, passed to Clicked for held buttons.
        /// </summary>
        private const double RepeatedActionDelay = 1_000.0;
        private const double RepeatedActionInterval = 200.0;

        private readonly VisualTreeAsset zoneTemplate;
        
        private readonly Button increaseButton;
        private readonly Button decreaseButton;
        private readonly Label currentValue;
        private readonly VisualElement zoneLine;
        
        /// <summary>
        /// Each built zone element paired with the profile item it came from. List order follows
        /// the profile's power zone items, and that order is the index space SetActiveZone works
        /// in.
        /// </summary>
        private readonly List<(global::Sydenor.UI.UIToolkit.Training.Main.Zone zone, IUserZoneItem zoneData)> zones = new();

        private PowerControlWorkoutTraining training;

        /// <summary>
        /// The value last drawn. SparseUpdate compares against it so the label and zones are
        /// redrawn only when the training's target actually changes.
        /// </summary>
        private double lastPowerValue;
        
        private readonly IRideScreenCustomizationManager customizationManager;
        private RideScreenVariant rideScreenVariant;
        
        public PowerControlWorkoutAdjustWidget(VisualElement root) : base(root)
        {
            rideScreenVariant = RideScreenVariant.Workout;
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
            
            increaseButton = root.AssertQ<Button>("Increase");
            decreaseButton = root.AssertQ<Button>("Decrease");
            currentValue = root.AssertQ("ValueLine").AssertQ<Label>("Value");
            zoneLine = root.AssertQ("ZoneLine");
            
            // The template is read from the placeholder child before LoadZones clears ZoneLine.
            // Reversing the order would leave no child to read, and First throws if the markup has
            // no child.
            zoneTemplate = zoneLine.Children().First().GetTemplate();
            
            increaseButton.Clicked(Increase, TimeSpan.FromMilliseconds(RepeatedActionDelay), TimeSpan.FromMilliseconds(RepeatedActionInterval));
            decreaseButton.Clicked(Decrease, TimeSpan.FromMilliseconds(RepeatedActionDelay), TimeSpan.FromMilliseconds(RepeatedActionInterval));
            
            currentValue.text = "0";
            lastPowerValue = 0;
            
            LoadZones();

            // training is still null at this point, so both buttons start soft-disabled until
            // SetTraining provides one.
            decreaseButton.SetSoftEnabled(training != null);
            increaseButton.SetSoftEnabled(training != null);

            // Polling picks up target values set outside this widget, for example by the workout
            // itself.
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(100));
        }

        public void SetTraining(PowerControlWorkoutTraining trainingToSet)
        {
            training = trainingToSet;

            SetDisplay(training != null);
            
            UpdateValues(training?.TargetValue ?? 0);

            decreaseButton.SetSoftEnabled(training != null);
            increaseButton.SetSoftEnabled(training != null);

            // Runs the full redraw path, so the button limits and zone highlight match the new
            // training's target.
            UpdateValues(training?.TargetValue ?? 0);
        }

        private void SparseUpdate()
        {
            if (training == null)
                return;

            // Exact comparison is enough here because lastPowerValue is always copied from a value
            // this check or a button handler passed in.
            if (training.TargetValue != lastPowerValue)
                UpdateValues(training.TargetValue);
        }

        private void UpdateValues(double currentPower)
        {
            lastPowerValue = currentPower;
            currentValue.text = $"{currentPower:0}";
            
            // These limits mirror the 0..2000 clamp. At 0, decrease is disabled; at 2000, increase
            // is disabled; anywhere in between, both stay enabled.
            decreaseButton.SetSoftEnabled(currentPower > 0);
            increaseButton.SetSoftEnabled(currentPower < 2_000);

            // Uses the rider's own power zones to pick an index into the profile-built strip. With
            // no training or rider, zone 0 is highlighted.
            var zoneIndex = training?.MainRider?.PowerZones.GetZone(currentPower) ?? 0;
            SetActiveZone(zoneIndex);
        }

        private void LoadZones()
        {
            IUserZoneItemsContainer powerUserZone = IoC.Get<IUserProfileManager>().GetUserZones().GetZone(ZoneType.Power);

            zoneLine.Clear();
            zones.Clear();

            // One zone element per profile item, in profile order, each named and coloured from
            // that item's hex colour.
            foreach (IUserZoneItem userZoneItem in powerUserZone.Items)
            {
                TemplateContainer zoneTemplateContainer = zoneTemplate.CloneTree();
                global::Sydenor.UI.UIToolkit.Training.Main.Zone zone = new(
                    zoneTemplateContainer, userZoneItem.Name,
                    ColorUtils.FromHex(userZoneItem.Color));
                zones.Add((zone, userZoneItem));
                zoneLine.Add(zoneTemplateContainer);
            }
            
            // Zones share the width equally, and every zone except the last gets a 2 px gap on its
            // right.
            zones.ForEach(x => x.zone.Root.style.flexGrow = 1);
            zones.SkipLast(1).ForEach(x => x.zone.Root.style.marginRight = new Length(2, LengthUnit.Pixel));
            
            SetActiveZone(0);
        }
        
        private void SetActiveZone(int index)
        {
            // An empty strip or an out-of-range index returns early, so the previously highlighted
            // zone stays lit.
            if (zones.Count == 0 || index < 0 || index >= zones.Count)
                return;

            for (int i = 0; i < zones.Count; i++)
            {
                zones[i].zone.CurrentActive = i == index;
            }
        }

        private void Increase()
        {
            // The clamped sum is written into the training, and the assignment's value is redrawn.
            // For example, 1998 + 5 = 2003 becomes 2000, which also disables the increase button.
            UpdateValues(training.TargetValue = Math.Clamp(training.TargetValue + 5, 0, 2_000));
        }
        
        private void Decrease()
        {
            UpdateValues(training.TargetValue = Math.Clamp(training.TargetValue - 5, 0, 2_000));
        }

        private void Change(double value)
        {
            // A remote value is clamped to the same 0..2000 range as button changes.
            UpdateValues(training.TargetValue = Math.Clamp((float)value, 0, 2_000));
        }

        void IHandle<CompAppActionMessage<CompAppSetTargetValueAction>>.Handle(CompAppActionMessage<CompAppSetTargetValueAction> message)
        {
            // Messages without data, or that arrive before a training is set, are ignored.
            if (message?.Data == null)
                return;

            if (training == null)
                return;
            
            Change(message.Data.Value);
        }
        
        public void MockInit(RideScreenVariant variant)
        {
        }

        void ICustomizableEditation.OnCustomizeEdit()
        {
            var customizationScreen = UitkScreensManager.Instance.InstantiateScreen<Customization.WorkoutAdjustmentCustomizationScreen>();
            // The screen is given a callback that re-runs this widget's MockInit with the current
            // variant.
            customizationScreen.Init(rideScreenVariant, Backend.Activity.Model.ActivityTrainingType.PowerControlWorkout, () => (this as ICustomizableMock).MockInit(rideScreenVariant));
            
            global::Sydenor.UI.Common.ScreenSystem.Screens.Push(customizationScreen);
        }

        void ICustomizableEditation.OnCustomizeReset()
        {
            customizationManager.SetPauseButtonWidget(rideScreenVariant, _ => PauseButtonWidgetCustomization.CreateDefault(rideScreenVariant));
        }

        public void OnCustomizeUpdate()
        {
        }
    }
}
