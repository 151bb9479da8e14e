/*
 * Draws a time axis: one baseline plus evenly spaced ticks and centred labels, with spacing that
 * adapts to the pixels per second. Redraw runs on every geometry change and whenever Duration or
 * Type changes. It keeps the baseline and rebuilds all ticks and labels. FormatDuration serves
 * both the tick labels and GetDurationStringAt, so pointer readouts and axis labels read alike.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Graph
{
    /// <summary>
    /// Horizontal ruler under a graph: marks and time labels along the horizontal axis, from zero at
    /// the left edge to Duration at the right edge.
    /// </summary>
    [UxmlElement]
    public partial class HorizontalGraphRuler : VisualElement
    {
        public enum DurationType
        {
            DurationInSeconds
        }

        public const string UssClassName = "horizontal-graph-ruler";
        public const string LineClassName = "line";
        public const string HorizontalLineClassName = "horizontal-line";
        public const string TickLineClassName = "tick-line";
        public const string TickLabelClassName = "tick-label";

        /// <summary>
        /// Minimum width of a label, which sets how dense the marks may be.
        /// </summary>
        private const float LabelMinWidth = 80;

        /// <summary>
        /// Candidate tick spacings in seconds, smallest first. Redraw takes the first one that is
        /// wide enough on screen.
        /// </summary>
        private static readonly float[] markSpans = { 10, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 14400 };

        private float duration;
        private DurationType type;

        public float Duration
        {
            get => duration;
            set
            {
                // An equal value skips the redraw. Type has no such check and always redraws.
                if (duration == value)
                    return;
                duration = value;
                Redraw();
            }
        }

        public DurationType Type
        {
            get => type;
            set
            {
                type = value;
                Redraw();
            }
        }

        public HorizontalGraphRuler()
        {
            AddToClassList(UssClassName);
            RegisterCallback<GeometryChangedEvent>(_ => Redraw());
        }

        /// <summary>
        /// The time under a point x pixels from the left edge, clamped to the ruler.
        /// </summary>
        public string GetDurationStringAt(float x)
        {
            var width = contentRect.width;
            // With width 800 and duration 3600, x = 400 gives 1800 seconds, shown as "30:00". An x
            // outside the ruler clamps to 0 or 3600, and a zero width gives "0:00".
            var seconds = width > 0 ? Mathf.Clamp01(x / width) * duration : 0f;
            return FormatDuration(seconds);
        }

        private static string FormatDuration(float seconds)
        {
            // Rounds to whole seconds first: 3725 gives "1:02:05" and 125.4 gives "2:05".
            var time = TimeSpan.FromSeconds(Math.Round(seconds));
            return time.TotalHours >= 1 ? time.ToString(@"h\:mm\:ss") : time.ToString(@"m\:ss");
        }

        private void Redraw()
        {
            // Before the first layout the width is NaN, and a zero duration or width leaves no
            // usable seconds-per-pixel, so nothing is drawn in those cases.
            if (float.IsNaN(layout.width) || duration <= 0 || contentRect.width <= 0)
                return;

            // The baseline is created once and survives later redraws.
            if (this.Q(className: HorizontalLineClassName) == null)
            {
                var line = new VisualElement { name = "HorizontalLine" };
                line.AddToClassList(HorizontalLineClassName);
                line.AddToClassList(LineClassName);
                line.style.position = Position.Absolute;
                line.style.left = line.style.right = line.style.top = 0;
                Add(line);
            }

            this.Query(className: TickLineClassName).ToList().ForEach(x => x.RemoveFromHierarchy());
            this.Query(className: TickLabelClassName).ToList().ForEach(x => x.RemoveFromHierarchy());

            var width = contentRect.width;
            var secondsPerPixel = duration / width;
            var span = markSpans[^1];
            // Example: 3600 seconds over 800 px is 4.5 s/px. A 300 s span is about 67 px, so 600 s
            // (about 133 px) is the first above 80 and becomes the span. If no span is wide
            // enough, the largest, 14400, is kept.
            foreach (var markSpan in markSpans)
            {
                if (markSpan / secondsPerPixel > LabelMinWidth)
                {
                    span = markSpan;
                    break;
                }
            }

            // Starts one span in and stops below duration, so no tick sits at zero or at the right
            // edge. The 600 s example gives ticks from 600 through 3000.
            for (var value = span; value < duration; value += span)
            {
                var left = value / secondsPerPixel;

                var tick = new VisualElement { name = "TickLine" };
                tick.AddToClassList(LineClassName);
                tick.AddToClassList(TickLineClassName);
                tick.style.position = Position.Absolute;
                tick.style.top = 0;
                tick.style.left = left;
                Add(tick);

                var tickLabel = new Label { name = "TickLabel", text = FormatDuration(value) };
                tickLabel.AddToClassList(TickLabelClassName);
                tickLabel.style.position = Position.Absolute;
                tickLabel.style.width = LabelMinWidth;
                // Shifting left by half the label width centres the text on the tick.
                tickLabel.style.left = left - LabelMinWidth / 2;
                tickLabel.style.unityTextAlign = TextAnchor.UpperCenter;
                Add(tickLabel);
            }
        }
    }
}
