/*
 * Turns the rider's recent power samples into an effort ratio for EffortView each frame. When new
 * samples arrive it averages the latest three, converts the average to workout units and compares
 * it with the rider's target, then tints the gauge with the current interval's colour. Nothing
 * runs until SydenorRider is set, or while the workout uses slope segments.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class EffortViewController : ViewController
    {
        private const int MovingAverageBufferSize = 3;

        public WorkoutRider SydenorRider { get; set; }
        
        private EffortView effortView;
		
        private double currentAverage;
        /// <summary>
        /// Sample count at the last averaging; a new average is computed only when the buffer count
        /// differs.
        /// </summary>
        private int powerValuesAveragedCount;

        private IReadOnlyList<double> PowerSamplesBuffer => SydenorRider?.GetSamplesBuffer(Backend.SydenorAttribute.Power)?.Samples;

        protected override void Awake()
        {
            base.Awake();
            effortView = GetComponent<EffortView>();
        }
		
        protected void Update()
        {
            if (SydenorRider == null)
            {
                return;
            }

            if (SydenorRider.Workout.WorkoutSegmentsType == SegmentType.Slope)
            {
                return;
            }
			
            if (TryUpdateAverage())
            {
                UpdateEffort();
            }
        }

        private bool TryUpdateAverage()
        {
            if (PowerSamplesBuffer.Count == powerValuesAveragedCount)
            {
                return false;
            }
            
            // Takes up to the last three samples, fewer at the start of a ride.
            double[] samples = PowerSamplesBuffer.TakeLast(MovingAverageBufferSize).ToArray();

            double totalPower = 0;
            foreach (double sample in samples)
            {
                // NaN samples count as zero but still count toward the divisor: 200, NaN and 220
                // average to 140.
                totalPower += double.IsNaN(sample) ? 0 : sample;
            }

            currentAverage = samples.Length == 0 ? 0 : totalPower / samples.Length;

            powerValuesAveragedCount = PowerSamplesBuffer.Count;

            return true;
        }

        private void UpdateEffort()
        {
            // Converts watts into the segment type's units using the rider's weight and FTP, so
            // the result can be compared with TargetValue.
            float power = SydenorRider.Workout.WorkoutSegmentsType.ConvertWattsToWorkoutUnits(currentAverage, SydenorRider.Weight, SydenorRider.Ftp);

            effortView.UpdateEffort((float)SydenorRider.TargetValue, power);
            ColorEffortView();
        }

        private void ColorEffortView()
        {
            Color color = SydenorRider.Workout.GetInterval(SydenorRider.WorkoutTime).GetColor(SydenorRider.Ftp, SydenorRider.Weight);
            effortView.SetCurrentIntervalColor(color);
        }
    }
}
