/*
 * Lets the user choose which value the main widget shows: a unit option such as power, speed or
 * heart rate, and for the power options a 3-second-average switch. LoadViews maps each option
 * element in the layout to a TrainingStatsMainIndicatorType, fills the options with mock values,
 * and wraps each option's "Toggle" child, where one exists, in the nested Toggle class. Init must
 * run after that: it splits the combined type into a base option plus the switch state and shows
 * it. Any user change goes through SettingsChanged, which rebuilds the combined type from the
 * selected option and the first toggle and passes it to OnSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Main.Customize
{
    public class MainWidgetTweakValuesScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private const string SelectedClassName = "selected";

        public override string AnalyticName => "main-widget-tweak-values";

        [CanBeNull] public Action<TrainingStatsMainIndicatorType> OnSelected { get; set; }

        protected override bool ApplySafeRightOffset => true;

        private VisualElement leftPanel;
        /// <summary>
        /// There is one toggle for each option that has a "Toggle" child. They always hold the same
        /// value, so the first one stands for all of them.
        /// </summary>
        private List<Toggle> use3SecAvgToggles;

        private Button closeButton;

        /// <summary>
        /// Maps only the base types; the 3SecAvg variants are expressed as a base type plus the
        /// toggle state.
        /// </summary>
        private Dictionary<TrainingStatsMainIndicatorType, VisualElement> unitOptions;

        public void Init(TrainingStatsMainIndicatorType current)
        {
            ReloadValues(current);
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            leftPanel = root.AssertQ("LeftPanel");
            var rootOptions = root.AssertQ("MenuPanel").AssertQ("UnitOptions");
            unitOptions = new Dictionary<TrainingStatsMainIndicatorType, VisualElement>
            {
                { TrainingStatsMainIndicatorType.Power, rootOptions.AssertQ("Absolute") },
                { TrainingStatsMainIndicatorType.PowerPerWeight, rootOptions.AssertQ("Weighted") },
                { TrainingStatsMainIndicatorType.Ftp, rootOptions.AssertQ("Percentual") },
                { TrainingStatsMainIndicatorType.Speed, rootOptions.AssertQ("Speed") },
                { TrainingStatsMainIndicatorType.HeartRate, rootOptions.AssertQ("HeartRate") },
                { TrainingStatsMainIndicatorType.Cadence, rootOptions.AssertQ("Cadence") },
                { TrainingStatsMainIndicatorType.Calories, rootOptions.AssertQ("Calories") },
                { TrainingStatsMainIndicatorType.KJ, rootOptions.AssertQ("KJ") },
                { TrainingStatsMainIndicatorType.Distance, rootOptions.AssertQ("Distance") },
                { TrainingStatsMainIndicatorType.Elevation, rootOptions.AssertQ("Elevation") },
            };

            closeButton = root.AssertQ<Button>("CloseButton");

            foreach (var unitButton in unitOptions)
            {
                unitButton.Value.DeactivateChildrenPicking();
                unitButton.Value.Clicked(() => UnitSwitched(unitButton.Key));
            }

            // Options without a "Toggle" child produce no entry, so this list can be shorter than
            // unitOptions.
            use3SecAvgToggles = unitOptions.Values
                .Select(x => x.Q("Toggle"))
                .Where(x => x != null)
                .Select(x => new Toggle(x, false))
                .ToList();

            use3SecAvgToggles.ForEach(x =>
            {
                // Picking is turned back on for the toggle root after DeactivateChildrenPicking
                // ran on its parent option in the loop above, so the toggle can take clicks of its
                // own.
                x.Root.pickingMode = PickingMode.Position;
                x.ValueChanged += Use3SecAvgSwitched;
            });

            leftPanel.AddManipulator(new Clickable(Close));

            closeButton.Clicked(Close);

            ApplyUnitsAndValues();
        }

        private void ReloadValues(TrainingStatsMainIndicatorType mainType)
        {
            // Example: Ftp3SecAvg gives is3SecAvg true and valueType Ftp, so the "Percentual"
            // option is selected and every toggle is switched on.
            var is3SecAvg = mainType == TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg
                            || mainType == TrainingStatsMainIndicatorType.Power3SecAvg
                            || mainType == TrainingStatsMainIndicatorType.Ftp3SecAvg;

            var valueType =
                mainType == TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg
                    ? TrainingStatsMainIndicatorType.PowerPerWeight
                    : mainType == TrainingStatsMainIndicatorType.Ftp3SecAvg
                        ? TrainingStatsMainIndicatorType.Ftp
                        : mainType == TrainingStatsMainIndicatorType.Power3SecAvg
                            ? TrainingStatsMainIndicatorType.Power
                            : mainType;

            // The toggle Value setter raises no ValueChanged, so loading the initial state does
            // not fire OnSelected.
            use3SecAvgToggles.ForEach(x => { x.Value = is3SecAvg; });

            foreach (var keyValuePair in unitOptions)
            {
                var isOn = valueType == keyValuePair.Key;

                keyValuePair.Value.EnableInClassList(SelectedClassName, isOn);
                // The "expanded" class goes only to the selected option's toggle, if that option
                // has one; all others lose it.
                keyValuePair.Value.Q("Toggle")?.EnableInClassList("expanded", isOn);
            }
        }

        /// <summary>
        /// Changes the selected option but leaves the toggle value as it is, so a 3-second-average
        /// choice carries over to the newly picked unit.
        /// </summary>
        private void UnitSwitched(TrainingStatsMainIndicatorType type)
        {
            foreach (var keyValuePair in unitOptions)
            {
                var isOn = keyValuePair.Key == type;

                keyValuePair.Value.EnableInClassList(SelectedClassName, isOn);
                keyValuePair.Value.Q("Toggle")?.EnableInClassList("expanded", isOn);
            }

            SettingsChanged();
        }

        private void Use3SecAvgSwitched(bool value)
        {
            // The change is copied to every toggle because SettingsChanged reads only the first
            // one.
            use3SecAvgToggles.ForEach(x => { x.Value = value; });

            SettingsChanged();
        }

        private void SettingsChanged()
        {
            // First throws if no option has a toggle, and the next line throws if no option
            // carries the selected class, which can happen when Init received a type that is not
            // in unitOptions.
            var is3SecAvg = use3SecAvgToggles.First().Value;
            var type = unitOptions.First(x => x.Value.ClassListContains(SelectedClassName)).Key;
            // Example: Power selected with the toggle on gives Power3SecAvg. Speed with the toggle
            // on stays Speed, because only Power, PowerPerWeight and Ftp have average variants.
            var power3SecAvg = type switch
            {
                TrainingStatsMainIndicatorType.PowerPerWeight when is3SecAvg => TrainingStatsMainIndicatorType
                    .PowerPerWeight3SecAvg,
                TrainingStatsMainIndicatorType.Power when is3SecAvg => TrainingStatsMainIndicatorType.Power3SecAvg,
                TrainingStatsMainIndicatorType.Ftp when is3SecAvg => TrainingStatsMainIndicatorType.Ftp3SecAvg,
                _ => type,
            };

            OnSelected?.Invoke(power3SecAvg);
        }

        private void ApplyUnitsAndValues()
        {
            foreach (var (type, values) in unitOptions)
            {
                // Every option must have a "PowerLabel". The average line is filled only where an
                // "AdditionalValue" element with a "Value" label exists.
                values.AssertQ<Label>("PowerLabel").text =
                    MainWidgetIndicators.GetMainIndicatorMockValue(type, UnitSystem);

                var avgValue = values.Q("AdditionalValue")?.Q<Label>("Value");

                if (avgValue != null)
                {
                    avgValue.text = MainWidgetIndicators.GetMainIndicatorAvgMockValue(type, UnitSystem);
                }
            }
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = unitOptions.Values.First();

            // The navigation order is the close button, then each option, each followed by its
            // toggle when it has one.
            var allElements = new List<VisualElement> { closeButton };

            foreach (var unitOption in unitOptions.Values)
            {
                allElements.Add(unitOption);
                var option = unitOption.Q("Toggle");
                
                if(option != null)
                    allElements.Add(option);
            }

            for (var i = 0; i < allElements.Count; i++)
            {
                var element = allElements[i];
                // element1Up is the previous entry and element2Up the one two back; element2Down
                // is the next entry and element1Down the one two ahead. For [Close, Absolute,
                // AbsToggle, Weighted, …] at index 2, Up gets Absolute then Close, and Down gets
                // Weighted then the entry after it. Missing neighbours at either end stay null.
                var element2Up = i < 2 ? null : allElements[i - 2];
                var element1Up = i == 0 ? null : allElements[i - 1];
                var element2Down = i == allElements.Count - 1 ? null : allElements[i + 1];
                var element1Down = i >= allElements.Count - 2 ? null : allElements[i + 2];

                element.Navigation(navigationToSet)
                    .Up(element1Up, element2Up)
                    .Down(element2Down, element1Down);
            }
        }

        // ------------- overrides ------------------- //

        public override void OnEscape()
        {
            Close();
        }

        /// <summary>
        /// Wraps a template element whose "Slider" child shows the state through the "on" class.
        /// </summary>
        private class Toggle : UitkTemplateScript
        {
            private VisualElement slider;
            private bool currentValue;

            public bool Value
            {
                get => currentValue;
                // Setting Value from code only updates the state and its look; ValueChanged fires
                // only for clicks.
                set => SetValue(value);
            }

            public Action<bool> ValueChanged { get; set; }

            public Toggle(VisualElement root, bool value)
                : base(root)
            {
                slider = root.AssertQ("Slider");
                
                // A click flips the state first and then raises ValueChanged, so handlers read the
                // new value.
                Root.Clicked(() =>
                {
                    SetValue(!currentValue);
                    
                    ValueChanged?.Invoke(currentValue);
                });

                SetValue(value);
            }

            private void SetValue(bool value)
            {
                currentValue = value;
                slider.EnableInClassList("on", value);
            }
        }
    }
}
