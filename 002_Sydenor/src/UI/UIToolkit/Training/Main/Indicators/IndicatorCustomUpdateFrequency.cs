/*
 * Throttles repeated work by game time: ShouldUpdate returns true and records the current
 * Time.time only once the configured span has passed since the last true result.
 */
using System;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Training.Main.Indicators
{
    public class IndicatorCustomUpdateFrequency
    {
        public IndicatorCustomUpdateFrequency(TimeSpan updateFrequency) => UpdateFrequency = updateFrequency;

        private TimeSpan UpdateFrequency { get; }
        private double LastUpdateAt { get; set; }

        public bool ShouldUpdate()
        {
            var now = UnityEngine.Time.time;
            
            // LastUpdateAt starts at 0, so calls return false until Time.time first reaches the
            // span.
            if (now - LastUpdateAt < UpdateFrequency.TotalSeconds)
            {
                return false;
            }

            LastUpdateAt = now;
            
            return true;
        }
    }
}
