/*
 * Holds the callback that MainRiderPinTrainingView invokes with distance deltas during edit mode.
 */
using System;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinController : ViewController
    {
        public Action<float> PerformDistanceChangeAction { get; set; }
    }
}
