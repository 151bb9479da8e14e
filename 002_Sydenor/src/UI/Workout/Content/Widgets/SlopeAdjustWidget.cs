/*
 * Adjusts a slope held as a fraction with plus and minus buttons. A tap moves it by 0.001 (0.1%)
 * and a hold by 0.005, clamped to the range -0.01 through 0.2. SlopeChanged fires only for user
 * steps that actually change the value, not for SetSlope.
 */
using System;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using UnityEngine;

namespace Sydenor.UI.Workout.Content.Widgets
{
    public class SlopeAdjustWidget : AdjustValueActionButtonsWidget
    {
        public Action<float> SlopeChanged { get; set; }

        private float value = 0;

        protected override void Initialize()
        {
            base.Initialize();

            PlusAction = () =>
            {
                UpdateSlope(0.001f);
            };
            
            PlusHoldAction = () =>
            {
                UpdateSlope(0.005f);
            };
            
            MinusAction = () =>
            {
                UpdateSlope(-0.001f);
            };
            
            MinusHoldAction = () =>
            {
                UpdateSlope(-0.005f);
            };
        }
        
        public void SetSlope(float newValue)
        {
            value = newValue;
            
            ShowSlope(value);
        }

        private void UpdateSlope(float delta)
        {
            float newValue = Mathf.Clamp(value + delta, -0.01f, 0.2f);

            // At the 0.2 ceiling another +0.005 clamps back to 0.2, so nothing is shown or
            // reported. From 0.198 the same step yields 0.2 and is reported.
            if (Math.Abs(value - newValue) < 0.0001f)
                return;

            SetSlope(newValue);
            
            SlopeChanged?.Invoke(value);
        }

        private void ShowSlope(float newValue)
        {
            SetValue(new Slope(newValue * 100).GetFormattedValue());
        }
    }
}
