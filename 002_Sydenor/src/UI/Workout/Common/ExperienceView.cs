/*
 * Points view that shows experience beside the experience icon, with its label in the Eucalyptus
 * default colour instead of the base text colour.
 */
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class ExperienceView : PointsViewBase
    {
        public const string Path = "Images/Workouts/experience";

        protected override string GetIconPath() => Path;

        protected override Color GetDefaultColor() => Colors.Design3.NonContextual.Eucalyptus.Default;
    }
}
