using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    /// <summary>
    /// Turns any element steadily while it is displayed on a panel (e.g. the sunbeams behind a
    /// record badge).
    /// </summary>
    public static class Spinner
    {
        private const long FrameMs = 16;

        public static void Spin(VisualElement element, float degreesPerSecond)
        {
            float angle = 0;
            element.schedule.Execute(timer =>
            {
                if (element.panel == null || element.resolvedStyle.display == DisplayStyle.None)
                {
                    return;
                }
                angle = (angle + degreesPerSecond * timer.deltaTime / 1000f) % 360f;
                element.style.rotate = new Rotate(new Angle(angle, AngleUnit.Degree));
            }).Every(FrameMs);
        }
    }
}
