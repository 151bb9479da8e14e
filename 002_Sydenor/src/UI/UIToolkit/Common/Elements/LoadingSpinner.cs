/*
 * A spinner that rotates itself through style.rotate from a callback scheduled about every 16 ms,
 * at one full turn per second.
 */
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    /// <summary>
    /// Spinning indicator for UXML layouts; it turns while it is displayed on a panel.
    /// </summary>
    public class LoadingSpinner : VisualElement
    {
        public const string UssClassName = "loading-spinner";
        private const float DegreesPerSecond = 360f;
        private const long FrameMs = 16;

        private float angle;

        public LoadingSpinner()
        {
            AddToClassList(UssClassName);
            pickingMode = PickingMode.Ignore;
            schedule.Execute(Turn).Every(FrameMs);
        }

        private void Turn(TimerState timer)
        {
            // The timer keeps firing while detached or hidden; it only skips the update, so the
            // angle holds where it was.
            if (panel == null || resolvedStyle.display == DisplayStyle.None)
            {
                return;
            }
            // deltaTime is in milliseconds: a 16 ms tick adds 5.76 degrees, and the modulo keeps
            // the angle below 360.
            angle = (angle + DegreesPerSecond * timer.deltaTime / 1000f) % 360f;
            style.rotate = new Rotate(new Angle(angle, AngleUnit.Degree));
        }

        public new class UxmlFactory : UxmlFactory<LoadingSpinner, UxmlTraits>
        {
        }
    }
}
