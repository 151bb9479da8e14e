using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// The user's own rider: it keeps the activity's samples (one a second), laps, work and the
    /// training load, drafts behind the riders ahead and is told of braking ahead. Power is W,
    /// work kJ, distances m.
    /// </summary>
    public abstract partial class RealRider : SydenorRider, IRealRider
    {
        // Share of the food energy that reaches the pedals.
        private const double GrossEfficiency = 0.24;
        private const double KJoulesPerKCal = 4.184;
        // Normalized power averages the power over this window (s) before the 4th-power mean.
        private const int NormalizedPowerWindow = 30;

        private readonly Dictionary<SydenorAttribute, ActivityValuesBuffer> samplesBuffers = new();
        private readonly List<Lap> laps = new();
        private BrakingEstimator brakingEstimator;
        private int normalizedPowerSamples = -1;
        private double normalizedPower = double.NaN;

        protected RealRider(RiderSettings settings) : base(settings)
        {
        }

        public abstract int Id { get; }
        public bool UsedSimulators { get; protected set; }
        public IReadOnlyList<Lap> Laps => laps;
        public double FinishTime { get; private set; } = double.NaN;
        public double ActivityDistance { get; protected set; }
        public double Distance => ActivityDistance;
        public double Work { get; private set; }
        public double BurnedKCal => Work / (KJoulesPerKCal * GrossEfficiency);

        public FtpSource FtpSource { get; set; }
        public double? MaxHeartRate { get; set; }
        public int? Age { get; set; }
        public double Height { get; set; }
        public IUserZoneItemsContainer PowerZones { get; set; }
        public IUserZoneItemsContainer HrZones { get; set; }
        public string SelectedFrameId { get; set; }
        public string SelectedWheelsId { get; set; }

        public DraftingController DraftingController { get; private set; }
        public bool IsBrakingEnabled => RouteMaxSpeed != null;
        public BrakingEstimator.BrakingEvent BrakingEvent => brakingEstimator?.Event ?? BrakingEstimator.BrakingEvent.None;
        public double BrakingEventTime => brakingEstimator?.EventTime ?? 0;

        public IReadOnlyDictionary<SydenorAttribute, ActivityValuesBuffer> SamplesBuffers => samplesBuffers;
        public ActivityValuesBuffer PowerBuffer => GetSamplesBuffer(SydenorAttribute.Power);
        public ActivityValuesBuffer DistanceBuffer => GetSamplesBuffer(SydenorAttribute.Distance);

        /// <summary>Normalized power of the samples so far; NaN before the first full window.</summary>
        public double NormalizedPower
        {
            get
            {
                var samples = PowerBuffer?.Samples;
                if (samples == null || samples.Count < NormalizedPowerWindow)
                    return double.NaN;
                if (samples.Count != normalizedPowerSamples)
                {
                    normalizedPowerSamples = samples.Count;
                    normalizedPower = CalculateNormalizedPower(samples, NormalizedPowerWindow);
                }

                return normalizedPower;
            }
        }

        public double IntensityFactor => Ftp > 0 ? NormalizedPower / Ftp : double.NaN;

        /// <summary>Training load: an hour at FTP gives 100.</summary>
        public double TrainingStressScore => Ftp > 0 ? TrainingTime * NormalizedPower * IntensityFactor / (Ftp * 3600) * 100 : double.NaN;

        public ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute) =>
            samplesBuffers.TryGetValue(attribute, out var buffer) ? buffer : null;

        /// <summary>Best average power over the duration; NaN until that much has been ridden.</summary>
        public double GetPeakPower(TimeSpan duration) => PowerBuffer?.PeakAverage((int)duration.TotalSeconds) ?? double.NaN;

        /// <summary>The FTP this ride shows: 95% of the best 20-minute power; 0 until 20 minutes are ridden.</summary>
        public double EstimatedFtp
        {
            get
            {
                var peak = GetPeakPower(TimeSpan.FromMinutes(20));
                return double.IsNaN(peak) ? 0 : 0.95 * peak;
            }
        }

        /// <summary>Restarts the moving averages of each buffer whose window (s) the predicate picks.</summary>
        public void ResetMovingAverageStats(Func<int, bool> window)
        {
            foreach (var buffer in samplesBuffers.Values)
                buffer.ResetMovingAverageStats(window);
        }

        public void SetDraftingController(DraftingController controller) => DraftingController = controller;

        public void SetBrakingController(IRouteMaxSpeed controller)
        {
            RouteMaxSpeed = controller;
            brakingEstimator = controller == null ? null : new BrakingEstimator(controller);
        }

        public Lap Lap(double movingTime, double elapsedTime)
        {
            var last = laps.Count > 0 ? laps[laps.Count - 1] : null;
            var lap = new Lap($"Lap {laps.Count + 1}", last?.EndOffsetMovingTime ?? 0, last?.EndOffsetElapsedTime ?? 0,
                movingTime, elapsedTime, last?.EndDistance ?? 0, ActivityDistance, samplesBuffers);
            laps.Add(lap);
            return lap;
        }

        public void Finish(double time)
        {
            if (double.IsNaN(FinishTime))
                FinishTime = time;
        }

        /// <summary>
        /// Called by the riding step with the power (W) held over the step (s) and where the rider
        /// is now.
        /// </summary>
        protected void OnRidden(double power, double deltaTrainingTime, double distance)
        {
            Work += power * deltaTrainingTime / 1000;
            brakingEstimator?.Update(TrainingTime, distance, Speed, IsBraking);
            OnPedalled(power, deltaTrainingTime);
        }

        partial void OnPedalled(double power, double deltaTrainingTime);

        protected void AddSample(SydenorAttribute attribute, double value)
        {
            if (!samplesBuffers.TryGetValue(attribute, out var buffer))
                samplesBuffers[attribute] = buffer = new ActivityValuesBuffer();
            buffer.Add(value);
        }

        public static double CalculateNormalizedPower(IReadOnlyList<double> samples, int window)
        {
            if (samples == null || samples.Count < window)
                return double.NaN;
            double sum = 0, fourth = 0;
            int count = 0;
            for (var i = 0; i < samples.Count; i++)
            {
                sum += double.IsNaN(samples[i]) ? 0 : samples[i];
                if (i >= window)
                    sum -= double.IsNaN(samples[i - window]) ? 0 : samples[i - window];
                if (i < window - 1)
                    continue;
                fourth += Math.Pow(sum / window, 4);
                count++;
            }

            return Math.Pow(fourth / count, 0.25);
        }
    }
}
