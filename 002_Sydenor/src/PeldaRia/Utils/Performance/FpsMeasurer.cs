using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Measures the frame rate over intervals of a given length; frames marked as skipped (UI above
    /// the video, paused video) are not counted. Keeps one FpsInfo per interval and the peaks of
    /// memory use.
    /// </summary>
    public class FpsMeasurer
    {
        public class FpsInfo
        {
            public double Timestamp { get; set; }
            public double Fps { get; set; }
            public double MainThreadFps { get; set; }
            public double RenderThreadFps { get; set; }
            public double GpuFps { get; set; }
            public int Lags { get; set; }
            public long GpuMemory { get; set; }
            public long TotalMemory { get; set; }
        }

        private readonly double intervalSeconds;
        private double lastFrameTime = -1;
        private int intervalFrames;
        private double intervalTime;
        private long totalFrames;
        private double totalTime;

        public List<FpsInfo> InfoList { get; } = new List<FpsInfo>();
        public double AvgFps => totalTime > 0 ? totalFrames / totalTime : 0;
        // The main thread runs one loop a frame, so its rate is the measured frame rate; the
        // render thread and GPU rates need engine frame timings and stay 0 when there are none.
        public double AvgMainThreadFps => AvgFps;
        public double AvgRenderThreadFps => 0;
        public double AvgGpuFps => 0;
        public long MaxGpuMemory { get; private set; }
        public long MaxTotalMemory { get; private set; }

        public FpsMeasurer(double intervalSeconds)
        {
            this.intervalSeconds = intervalSeconds;
        }

        /// <summary>The next frame starts timing anew, so a jump (a seek) is not measured.</summary>
        public void ResetStartTime() => lastFrameTime = -1;

        public void RecordFrame(bool skip, int lagsCount)
        {
            double now = Time.realtimeSinceStartup;
            if (lastFrameTime >= 0 && !skip)
            {
                var frameTime = now - lastFrameTime;
                intervalFrames++;
                intervalTime += frameTime;
                totalFrames++;
                totalTime += frameTime;
            }

            lastFrameTime = now;
            var gpuMemory = Profiler.GetAllocatedMemoryForGraphicsDriver();
            var totalMemory = Profiler.GetTotalReservedMemoryLong();
            if (gpuMemory > MaxGpuMemory) MaxGpuMemory = gpuMemory;
            if (totalMemory > MaxTotalMemory) MaxTotalMemory = totalMemory;

            if (intervalTime >= intervalSeconds && intervalTime > 0)
            {
                var fps = intervalFrames / intervalTime;
                InfoList.Add(new FpsInfo { Timestamp = now, Fps = fps, MainThreadFps = fps, Lags = lagsCount, GpuMemory = gpuMemory, TotalMemory = totalMemory });
                intervalFrames = 0;
                intervalTime = 0;
            }
        }
    }
}
