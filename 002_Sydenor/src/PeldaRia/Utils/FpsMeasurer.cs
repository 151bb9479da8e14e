using System;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;
using UnityEngine.Profiling;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Averages the frame rate over windows of a fixed length and keeps one FpsInfo per window, with
    /// the lag count and the memory peaks seen in it. Ignored frames and the gap after a reset are
    /// left out of the time.
    /// </summary>
    public class FpsMeasurer
    {
        public class FpsInfo
        {
            /// <summary> Measured seconds from the start to the end of the window. </summary>
            public double Timestamp { get; set; }
            public double Fps { get; set; }
            public double MainThreadFps { get; set; }
            public double RenderThreadFps { get; set; }
            public double GpuFps { get; set; }
            public int Lags { get; set; }
            public long GpuMemory { get; set; }
            public long TotalMemory { get; set; }
        }

        private readonly IClock clock;
        private readonly TimeSpan window;
        private TimeSpan? lastFrame;
        private int windowFrames;
        private double windowSeconds;
        private long windowGpuMemory;
        private long windowTotalMemory;
        private int totalFrames;
        private double totalSeconds;

        public List<FpsInfo> InfoList { get; } = new List<FpsInfo>();

        public double AvgFps => totalSeconds > 0 ? totalFrames / totalSeconds : 0;
        // The host gives no per-thread or GPU frame timings, so these follow the whole-frame rate.
        public double AvgMainThreadFps => AvgFps;
        public double AvgRenderThreadFps => AvgFps;
        public double AvgGpuFps => AvgFps;
        public long MaxGpuMemory { get; private set; }
        public long MaxTotalMemory { get; private set; }

        public FpsMeasurer(int windowSeconds, IClock clock = null)
        {
            window = TimeSpan.FromSeconds(windowSeconds);
            this.clock = clock ?? Clock.ClockInstance;
        }

        public void ResetStartTime()
        {
            lastFrame = null;
        }

        public void RecordFrame(bool ignore, int lagsCount)
        {
            var now = clock.Now;
            var previous = lastFrame;
            lastFrame = now;
            if (ignore || previous == null) return;

            double seconds = (now - previous.Value).TotalSeconds;
            windowFrames++;
            windowSeconds += seconds;
            totalFrames++;
            totalSeconds += seconds;
            windowGpuMemory = Math.Max(windowGpuMemory, Profiler.GetAllocatedMemoryForGraphicsDriver());
            windowTotalMemory = Math.Max(windowTotalMemory, Profiler.GetTotalAllocatedMemoryLong());
            MaxGpuMemory = Math.Max(MaxGpuMemory, windowGpuMemory);
            MaxTotalMemory = Math.Max(MaxTotalMemory, windowTotalMemory);

            if (windowSeconds < window.TotalSeconds) return;
            double fps = windowFrames / windowSeconds;
            InfoList.Add(new FpsInfo
            {
                Timestamp = totalSeconds,
                Fps = fps,
                MainThreadFps = fps,
                RenderThreadFps = fps,
                GpuFps = fps,
                Lags = lagsCount,
                GpuMemory = windowGpuMemory,
                TotalMemory = windowTotalMemory
            });
            windowFrames = 0;
            windowSeconds = 0;
            windowGpuMemory = windowTotalMemory = 0;
        }
    }
}
