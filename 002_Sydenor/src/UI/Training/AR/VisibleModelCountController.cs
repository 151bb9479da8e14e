using NLog;
using Sydenor.UI.Sys.GraphicQuality;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using System;
using UnityEngine;

namespace Sydenor.UI.Training.AR
{
    /// <summary>
    /// Caps how many rider models the AR controller may show, growing the limit one step at a time
    /// up to the quality setting and cutting it for a while after a low-memory warning.
    /// </summary>
    public class VisibleModelCountController : MonoBehaviour
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private const int LowMemoryWarningModeDuration = 30; // how many seconds low memory mode lasts after low memory warning
        private const int LowMemoryMinimumVisibleRiderModels = 15;
        private const int IncreaseModelCountStep = 1;

        private TrainingARController arController;

        private int maximumVisibleRiderModels;
        private TimeSpan? lastIncreaseCheckTimestamp;

        private bool lowMemoryWarningMode;
        private TimeSpan? lowMemoryWarningTimestamp;
        private int lowMemoryMaximumVisibleRiderModels;

        /// <summary>
        /// Starting limit when the controller reports zero: 25 on desktop, otherwise the low-memory
        /// floor of 15.
        /// </summary>
        private int DefaultVisibleRiderModels => Platform.IsDesktop ? 25 : LowMemoryMinimumVisibleRiderModels;
        /// <summary>
        /// Seconds between one-step increases, so the limit grows at most once per second on
        /// desktop and once per two seconds elsewhere.
        /// </summary>
        private double IncreaseModelCountInterval => Platform.IsDesktop ? 1 : 2;

        private void Awake()
        {
            // Stays null when no TrainingARController sits on the same object, and then Update and
            // the low-memory handler do nothing.
            arController = GetComponent<TrainingARController>();
            // The static event outlives this component, so OnDestroy has to unsubscribe or the
            // handler keeps firing on a destroyed object.
            LowMemoryWarning.lowMemory += OnLowMemoryWarning;
        }

        private void OnDestroy()
        {
            LowMemoryWarning.lowMemory -= OnLowMemoryWarning;
        }

        private void Update()
        {
            if (arController == null)
            {
                return;
            }

            // Order matters: the low-memory mode has to expire first so the maximum computed next
            // no longer includes the reduced cap.
            UpdateLowMemoryWarningMode();
            UpdateMaximumVisibleRiderModels();
            UpdateVisibleModelsLimit();
        }

        private void UpdateLowMemoryWarningMode()
        {
            if (!lowMemoryWarningMode ||
                !lowMemoryWarningTimestamp.HasValue ||
                Clock.SecondsSince(lowMemoryWarningTimestamp.Value) < LowMemoryWarningModeDuration)
            {
                return;
            }

            lowMemoryWarningMode = false;
            // Zeroed so a stale cap cannot linger; it is only read while the mode is on.
            lowMemoryMaximumVisibleRiderModels = 0;
            Log.Info("Low memory warning mode finished.");
        }

        private void UpdateMaximumVisibleRiderModels()
        {
            int newMaximumVisibleRiderModels = GraphicsQualityController.SharedInstance.MaximumVisibleRiderModels;
            if (lowMemoryWarningMode)
            {
                // During low-memory mode the tighter of the quality setting and the reduced cap
                // wins.
                newMaximumVisibleRiderModels = Math.Min(newMaximumVisibleRiderModels, lowMemoryMaximumVisibleRiderModels);
            }

            if (maximumVisibleRiderModels != newMaximumVisibleRiderModels)
            {
                maximumVisibleRiderModels = newMaximumVisibleRiderModels;
                Log.Info($"Set number of maximum visible riders to {newMaximumVisibleRiderModels}");
            }
        }

        private void UpdateVisibleModelsLimit()
        {
            if (arController.VisibleModelsLimit == 0)
            {
                arController.VisibleModelsLimit = DefaultVisibleRiderModels;
            }


            // Grows only once every allowed slot is already in use, so the limit stays near the
            // number of models actually drawn.
            if (arController.VisibleModelsLimit < maximumVisibleRiderModels && arController.VisibleModelsLimit == arController.VisibleModels)
            {
                if (!lastIncreaseCheckTimestamp.HasValue ||
                    Clock.SecondsSince(lastIncreaseCheckTimestamp.Value) > IncreaseModelCountInterval)
                {
                    arController.VisibleModelsLimit = Math.Min(maximumVisibleRiderModels, arController.VisibleModelsLimit + IncreaseModelCountStep);
                    lastIncreaseCheckTimestamp = Clock.Now;
                }
            }
            else if (arController.VisibleModelsLimit > maximumVisibleRiderModels)
            {
                // Lowering takes effect at once, unlike raising, which moves one step per
                // interval.
                arController.VisibleModelsLimit = maximumVisibleRiderModels;
            }
        }

        private void OnLowMemoryWarning()
        {
            if (arController == null)
            {
                return;
            }

            lowMemoryWarningMode = true;
            lowMemoryWarningTimestamp = Clock.Now;
            // Keeps two thirds of the models currently drawn, rounded down by integer division; 30
            // visible gives 20.
            int visibleModelsReduceTo = arController.VisibleModels * 2 / 3;
            // Never drops below 15, so a second warning while 15 are visible keeps the cap at 15.
            lowMemoryMaximumVisibleRiderModels = Math.Max(LowMemoryMinimumVisibleRiderModels, visibleModelsReduceTo);
            Log.Info($"Maximum number of rider models limited to {lowMemoryMaximumVisibleRiderModels} because of low memory warning.");
        }
    }
}
