using UnityEngine;

namespace PeldaRia.Utils.Performance
{
    /// <summary>
    /// Frame rates of the main thread, the render thread and the GPU, from the engine's timing of
    /// the last frame; zero while the engine reports no timings.
    /// </summary>
    public class FrameTimingCounter : MonoBehaviour
    {
        private static FrameTimingCounter sharedInstance;
        private readonly FrameTiming[] timings = new FrameTiming[1];

        /// <summary>
        /// The app-wide counter, made on first use.
        /// </summary>
        public static FrameTimingCounter SharedInstance
        {
            get
            {
                if (sharedInstance == null)
                {
                    var go = new GameObject(nameof(FrameTimingCounter));
                    DontDestroyOnLoad(go);
                    sharedInstance = go.AddComponent<FrameTimingCounter>();
                }
                return sharedInstance;
            }
        }

        public double MainThreadFps { get; private set; }

        public double RenderThreadFps { get; private set; }

        public double GpuFps { get; private set; }

        private void Update()
        {
            FrameTimingManager.CaptureFrameTimings();
            if (FrameTimingManager.GetLatestTimings(1, timings) == 0)
                return;

            MainThreadFps = ToFps(timings[0].cpuMainThreadFrameTime);
            RenderThreadFps = ToFps(timings[0].cpuRenderThreadFrameTime);
            GpuFps = ToFps(timings[0].gpuFrameTime);
        }

        private static double ToFps(double frameMilliseconds) => frameMilliseconds > 0 ? 1000.0 / frameMilliseconds : 0;
    }
}
