/*
 * Once per second, reads the sample buffers for power, cadence and heart rate from a
 * BaseRouteRider and sends each buffer's average and maximum to the PerformanceValuesView on the
 * same object. An attribute is skipped when its buffer is null or either statistic is NaN, so its
 * strip is neither created nor updated.
 */
using System;
using PeldaRia.UI.Controller;
using Sydenor.UI.Device;
using Sydenor.UI.Training.Extensions;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Workout.Training
{
    public class PerformanceValuesViewController : ViewController
    {
        private static readonly TimeSpan updateInterval = TimeSpan.FromSeconds(1);

        private TimeSpan lastUpdate;
        private PerformanceValuesView view;

        public Backend.Training.Riders.BaseRouteRider SydenorRider { get; set; }

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<PerformanceValuesView>();
        }

        /// <summary>
        /// Idle until SydenorRider is assigned. After that it refreshes only when a full interval
        /// has passed since lastUpdate.
        /// </summary>
        private void Update()
        {
            if(SydenorRider == null) return;
            var lastUpdateInterval = Clock.SecondsSince(lastUpdate);
            if (lastUpdateInterval < updateInterval.TotalSeconds) return;

            UpdateValue(Backend.SydenorAttribute.Power);
            UpdateValue(Backend.SydenorAttribute.Cadence);
            UpdateValue(Backend.SydenorAttribute.HeartRate);

            lastUpdate = Clock.Now;
        }

        private void UpdateValue(Backend.SydenorAttribute attribute)
        {
            var buffer= SydenorRider.GetSamplesBuffer(attribute);
            if (buffer == null)
            {
                return;
            }

            var avg = buffer.Average;
            var max = buffer.Maximum;

            // A NaN average or maximum skips the attribute for this round. The strip keeps its
            // previous text.
            if (double.IsNaN(avg) || double.IsNaN(max)) return;

            view.UpdateValue(attribute, avg, max);
        }
    }
}
