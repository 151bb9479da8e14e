/*
 * Counts frames in a MonoBehaviour: every Update adds one frame and the unscaled frame time, so
 * time scaling or a paused game does not skew it. Once a second or more has built up, Fps becomes
 * frames over that time and both tallies restart. SharedInstance builds one counter that survives
 * scene loads.
 */
using UnityEngine;

namespace PeldaRia.Utils.Performance
{
    /// <summary>
    /// Counts frames and their rate, averaged over about a second.
    /// </summary>
    public class FpsCounter : MonoBehaviour, IFpsCounter
    {
        private const float Window = 1f;

        private static FpsCounter sharedInstance;
        private float elapsed;
        private int frames;

        /// <summary>
        /// The app-wide counter, made on first use.
        /// </summary>
        public static FpsCounter SharedInstance
        {
            get
            {
                // Unity's == treats a destroyed component as null, so a counter lost with its
                // object is rebuilt on the next access.
                if (sharedInstance == null)
                {
                    var go = new GameObject(nameof(FpsCounter));
                    DontDestroyOnLoad(go);
                    sharedInstance = go.AddComponent<FpsCounter>();
                }
                return sharedInstance;
            }
        }

        public double Fps { get; private set; }

        public long FrameIndex { get; private set; }

        private void Update()
        {
            FrameIndex++;
            frames++;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= Window)
            {
                // 61 frames over 1.02 s give about 59.8. Fps keeps that value until the next
                // window closes and reads 0 before the first one closes.
                Fps = frames / elapsed;
                frames = 0;
                elapsed = 0;
            }
        }
    }
}
