/*
 * Draws a progress ring with the UI Toolkit vector painter. Setting Value clamps it to 0..1 and
 * requests a repaint, and Draw, hooked to generateVisualContent, strokes an arc built from
 * straight line segments.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    /// <summary>
    /// A ring drawn clockwise from the top, Value (0 to 1) of the way round, in the element's text
    /// colour.
    /// </summary>
    public class CircleProgressElement : VisualElement
    {
        private const int Segments = 64;
        private const float LineWidth = 4f;

        private float value;

        public float Value
        {
            get => value;
            set
            {
                this.value = Mathf.Clamp01(value);
                MarkDirtyRepaint();
            }
        }

        public CircleProgressElement()
        {
            generateVisualContent += Draw;
        }

        private void Draw(MeshGenerationContext context)
        {
            // Nothing is drawn at zero, so an empty ring is invisible rather than a dot.
            if (value <= 0f)
                return;

            var rect = contentRect;
            var center = rect.center;
            // The radius is pulled in by half the line width so the stroke stays inside the
            // content rect; a 40 by 30 rect gives 15 - 2 = 13.
            var radius = Mathf.Min(rect.width, rect.height) / 2f - LineWidth / 2f;
            if (radius <= 0f)
                return;

            var painter = context.painter2D;
            painter.lineWidth = LineWidth;
            painter.strokeColor = resolvedStyle.color;
            painter.BeginPath();
            // The arc gets its share of the 64 segments rounded up, at least 1: Value 0.3 gives
            // ceil(19.2) = 20 steps and 21 points.
            var steps = Mathf.Max(1, Mathf.CeilToInt(Segments * value));
            for (var i = 0; i <= steps; i++)
            {
                // Starting at minus a quarter turn puts the first point at the top, since screen y
                // grows downward; rising angles then run clockwise on screen.
                var angle = 2f * Mathf.PI * value * i / steps - Mathf.PI / 2f;
                var point = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                if (i == 0)
                    painter.MoveTo(point);
                else
                    painter.LineTo(point);
            }

            painter.Stroke();
        }

        public new class UxmlFactory : UxmlFactory<CircleProgressElement, UxmlTraits>
        {
        }
    }
}
