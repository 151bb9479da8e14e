// Stand-in for the frame-rate meter of Iceland.MiniGui.Util: measures frame rates and says when graphics quality should step up or down.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Iceland.MiniGui.Util
{
    public class QualityFpsMeasurer
    {
        private const float Window = 5f;
        private const float FastWindow = 1f;
        private const float DefaultIncreaseInterval = 30f;

        private readonly List<float> frameTimes = new List<float>();
        private float qualityIncreaseHighFps, qualityIncreaseLowFps, qualityDecreaseLowFps;
        private float fastQualityIncreaseHighFps, fastQualityIncreaseLowFps, fastQualityDecreaseLowFps;
        private float measuredTime;
        private float timeSinceRestart;
        private float increaseInterval = DefaultIncreaseInterval;
        private bool measuring = true;

        public QualityFpsMeasurer(float qualityIncreaseHighFps, float qualityIncreaseLowFps, float qualityDecreaseLowFps,
            float fastQualityIncreaseHighFps, float fastQualityIncreaseLowFps, float fastQualityDecreaseLowFps)
        {
            SetThresholds(qualityIncreaseHighFps, qualityIncreaseLowFps, qualityDecreaseLowFps,
                fastQualityIncreaseHighFps, fastQualityIncreaseLowFps, fastQualityDecreaseLowFps);
        }

        public void SetThresholds(float qualityIncreaseHighFps, float qualityIncreaseLowFps, float qualityDecreaseLowFps,
            float fastQualityIncreaseHighFps, float fastQualityIncreaseLowFps, float fastQualityDecreaseLowFps)
        {
            this.qualityIncreaseHighFps = qualityIncreaseHighFps;
            this.qualityIncreaseLowFps = qualityIncreaseLowFps;
            this.qualityDecreaseLowFps = qualityDecreaseLowFps;
            this.fastQualityIncreaseHighFps = fastQualityIncreaseHighFps;
            this.fastQualityIncreaseLowFps = fastQualityIncreaseLowFps;
            this.fastQualityDecreaseLowFps = fastQualityDecreaseLowFps;
        }

        public void StartMeasuring()
        {
            measuring = true;
            RestartMeasuring(increaseInterval);
        }

        public void StopMeasuring()
        {
            measuring = false;
            ClearWindow();
        }

        // Starts a new measurement; a step up is considered only after increaseInterval seconds.
        public void RestartMeasuring(float increaseInterval = DefaultIncreaseInterval)
        {
            this.increaseInterval = increaseInterval;
            timeSinceRestart = 0;
            ClearWindow();
        }

        public void RequestIncreaseTimeReset() => timeSinceRestart = 0;

        // Returns +1 to raise quality, -1 to lower it, 0 to keep it.
        public int MeasureNextFrame()
        {
            if (!measuring) return 0;
            var dt = Time.unscaledDeltaTime;
            if (dt <= 0) return 0;
            frameTimes.Add(dt);
            measuredTime += dt;
            timeSinceRestart += dt;

            if (measuredTime >= FastWindow && measuredTime < Window)
            {
                var (fastAverage, fastLow) = Rates();
                if (fastLow < fastQualityDecreaseLowFps) return Decided(-1);
                if (timeSinceRestart >= increaseInterval && fastAverage >= fastQualityIncreaseHighFps && fastLow >= fastQualityIncreaseLowFps)
                    return Decided(1);
                return 0;
            }

            if (measuredTime < Window) return 0;
            var (average, low) = Rates();
            if (low < qualityDecreaseLowFps) return Decided(-1);
            if (timeSinceRestart >= increaseInterval && average >= qualityIncreaseHighFps && low >= qualityIncreaseLowFps)
                return Decided(1);
            ClearWindow();
            return 0;
        }

        // Average rate, and the rate of the slowest tenth of frames.
        private (float average, float low) Rates()
        {
            var average = frameTimes.Count / measuredTime;
            var sorted = frameTimes.OrderByDescending(t => t).ToList();
            var slowest = sorted.Take(Math.Max(1, sorted.Count / 10)).Average();
            return (average, 1f / slowest);
        }

        private int Decided(int change)
        {
            RestartMeasuring(increaseInterval);
            return change;
        }

        private void ClearWindow()
        {
            frameTimes.Clear();
            measuredTime = 0;
        }
    }
}
