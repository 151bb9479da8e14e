/*
 * Reuses the desktop training screen for Apple TV and changes only which magnet view it creates.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.Notifications;
using Sydenor.UI.Workout.Career;
using Sydenor.UI.Career;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class TrainingScreenAppleTv : TrainingScreenDesktop
    {
        /// <summary>
        /// Returns a SimpleMagnetView parented to this screen's transform.
        /// </summary>
        protected override MagnetViewBase CreateMagnetView () {
            return UIRect.Create<SimpleMagnetView>(transform);
        }
    }
}
