/*
 * Plots lines and quadratic Bézier curves by stamping round dots at evenly spaced points. A Pen
 * supplies the colour and the dot thickness.
 */
using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    public class Pen
    {
        public Pen(Color color, float thickness = 1)
        {
            Color = color;
            Thickness = thickness;
        }

        public Color Color { get; }

        public float Thickness { get; }
    }

    /// <summary>
    /// Draws on a texture's pixels; the caller applies the texture.
    /// </summary>
    public static class Graphics2D
    {
        public static void DrawLine(Texture2D texture, Pen pen, float x0, float y0, float x1, float y1)
        {
            // One step per pixel along the longer axis, with at least one, so (0,0) to (10,3) gets
            // 10 steps and 11 dots.
            var steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Max(Mathf.Abs(x1 - x0), Mathf.Abs(y1 - y0))));
            for (var i = 0; i <= steps; i++)
            {
                var t = (float)i / steps;
                Dot(texture, pen, Mathf.Lerp(x0, x1, t), Mathf.Lerp(y0, y1, t));
            }
        }

        /// <summary>
        /// The curve from (x0, y0) to (x2, y2) pulled towards the control point (x1, y1).
        /// </summary>
        public static void DrawQuadraticBezier(Texture2D texture, Pen pen, float x0, float y0, float x1, float y1, float x2, float y2)
        {
            // The two control-polygon legs are at least as long as the curve, so one step per unit
            // of their sum leaves no gaps.
            var length = Vector2.Distance(new Vector2(x0, y0), new Vector2(x1, y1)) + Vector2.Distance(new Vector2(x1, y1), new Vector2(x2, y2));
            var steps = Mathf.Max(1, Mathf.CeilToInt(length));
            for (var i = 0; i <= steps; i++)
            {
                var t = (float)i / steps;
                var u = 1 - t;
                // The Bernstein form: weights u², 2ut and t² always sum to 1.
                Dot(texture, pen, u * u * x0 + 2 * u * t * x1 + t * t * x2, u * u * y0 + 2 * u * t * y1 + t * t * y2);
            }
        }

        private static void Dot(Texture2D texture, Pen pen, float x, float y)
        {
            // Thickness 1 or less gives radius 0, a single pixel. Thickness 5 gives radius 2,
            // which stamps offsets whose squared distance is at most 4.5.
            var radius = Mathf.Max(0, (pen.Thickness - 1) / 2);
            var r = Mathf.CeilToInt(radius);
            for (var dy = -r; dy <= r; dy++)
            {
                for (var dx = -r; dx <= r; dx++)
                {
                    if (dx * dx + dy * dy <= radius * radius + 0.5f)
                    {
                        texture.SetPixel(Mathf.RoundToInt(x) + dx, Mathf.RoundToInt(y) + dy, pen.Color);
                    }
                }
            }
        }
    }
}
