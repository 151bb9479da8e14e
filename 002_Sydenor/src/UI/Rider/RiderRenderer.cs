using System.Threading;
using PeldaRia.AR;
using UnityEngine;

namespace Sydenor.UI.Rider
{
    /// <summary>
    /// A rider's 3D model in the video scene. The controller feeds it each frame with the rider's
    /// power, cadence, slope and state, which drive the model's animation; UpdateTransform puts the
    /// model on the route at its frame and lane and tilts it by its lean. The animation itself is
    /// the engine's; this holds its inputs.
    /// </summary>
    public class RiderRenderer : ARLaneObject
    {
        public bool Male { get; private set; }
        public bool KeepHighestSpeed { get; private set; }
        public ARAvatarSetup AvatarSetup { get; private set; }
        public CancellationTokenSource LoadingStopper { get; } = new CancellationTokenSource();

        public GameObject BasicAoGameObject { get; set; }
        public GameObject BasicShadowGameObject { get; set; }

        public float Weight { get; set; }
        public float Power { get; set; }
        public float Cadence { get; set; }
        public float Slope { get; set; }
        public bool IsBraking { get; set; }
        public bool Paused { get; set; }
        public bool Warmup { get; set; }
        public bool WinAnimation { get; set; }
        public bool LockIdleAnimations { get; set; }
        public Vector3 Lean { get; set; }
        public Vector3 FutureLean { get; set; }

        /// <summary>Set when a live segment ends: whether the rider beat a competitor's time.</summary>
        public bool? LiveSegmentFinishCelebration { get; private set; }

        public void Initialize(bool male, bool keepHighestSpeed)
        {
            Male = male;
            KeepHighestSpeed = keepHighestSpeed;
            AvatarSetup = gameObject.GetComponent<ARAvatarSetup>() ?? gameObject.AddComponent<ARAvatarSetup>();
            AvatarSetup.Init();
        }

        public void TriggerLiveSegmentFinishAnimation(bool competitorBeaten) => LiveSegmentFinishCelebration = competitorBeaten;

        public void UpdateTransform()
        {
            if (Route == null)
            {
                return;
            }
            var frame = Frame;
            transform.position = Route.GetMainRiderPosition(frame) + Vector3.right * Lane;
            transform.localRotation = Quaternion.Euler(Lean);
        }

        private void OnDestroy()
        {
            LoadingStopper.Cancel();
            LoadingStopper.Dispose();
        }
    }
}
