/*
 * Provides a plus/minus stepper for a float value with a formatted label. Init sets the start
 * value, the bounds, the two step sizes and the formatter. Each button press goes through
 * ModifyValue, which clamps the value, redraws the label and raises ValueChanged only when the
 * value really moved.
 */
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class StartingValueWidget : UitkTemplateScript
    {
        /// <summary>
        /// Holding a button waits 1000 ms before repeating, then repeats every 200 ms.
        /// </summary>
        private const double RepeatedActionDelay = 1000;
        private const double RepeatedActionInterval = 200;

        private readonly Label valueLabel;
        private float currentValue;

        private float minValue;
        private float maxValue;
        private float stepValue;
        private float longStepValue;
        private Func<float, string> formatter;
        
        public float CurrentValue => this.currentValue;

        public Action<float> ValueChanged { get; set; }

        public StartingValueWidget(VisualElement root) : base(root)
        {
            Button minusButton = root.AssertQ<Button>("MinusButton");
            Button plusButton = root.AssertQ<Button>("PlusButton");
            this.valueLabel = root.AssertQ<Label>("ValueLabel");

            // The first action applies the normal step, and the second applies the long step,
            // timed by the delay and interval constants.
            minusButton.Clicked(
                () => ModifyValue(-stepValue),
                () => ModifyValue(-longStepValue),
                TimeSpan.FromMilliseconds(RepeatedActionDelay),
                TimeSpan.FromMilliseconds(RepeatedActionInterval)
            );
            
            plusButton.Clicked(
                () => ModifyValue(stepValue),
                () => ModifyValue(longStepValue),
                TimeSpan.FromMilliseconds(RepeatedActionDelay),
                TimeSpan.FromMilliseconds(RepeatedActionInterval)
            );
        }

        /// <summary>
        /// Must run before the first press, because ModifyValue uses the bounds, steps and
        /// formatter stored here. The starting value is shown as given and is not clamped.
        /// </summary>
        public void Init(float startingValue, float minValue, float maxValue, float stepValue, float longStepValue, Func<float, string> formatter)
        {
            this.currentValue = startingValue;
            this.valueLabel.text = formatter(this.currentValue);
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.stepValue = stepValue;
            this.longStepValue = longStepValue;
            this.formatter = formatter;
        }

        private void ModifyValue(float delta)
        {
            var oldValue = this.currentValue;

            // Clamped to the bounds: with a maximum of 0.2, pressing plus by 0.005 from 0.198
            // yields 0.2, not 0.203.
            this.currentValue = Mathf.Clamp(this.currentValue + delta, this.minValue, this.maxValue);
            
            this.valueLabel.text = formatter(this.currentValue);

            // At a bound the label is redrawn but no event fires, because the clamped value equals
            // the old one.
            if (!Mathf.Approximately(oldValue, this.currentValue))
            {
                ValueChanged?.Invoke(this.currentValue);
            }
        }
    }
}
