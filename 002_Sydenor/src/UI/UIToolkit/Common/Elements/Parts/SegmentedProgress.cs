/*
 * Rebuilds a progress bar inside the template root. Each call clears the root and adds one
 * flex-growing segment per value, with a fill child whose width is that value as a percentage and
 * a completed class on full segments.
 */
using System.Linq;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Parts
{
    /// <summary>
    /// A bar split into one segment per step, each filled by its own progress from 0 to 1.
    /// </summary>
    public class SegmentedProgress : UitkTemplateScript
    {
        public const string SegmentClassName = "segmented-progress__segment";
        public const string FillClassName = "segmented-progress__fill";
        public const string CompletedClassName = "segmented-progress__segment--completed";

        public SegmentedProgress(VisualElement root) : base(root)
        {
        }

        /// <summary>
        /// Total segments, the first completed of them full.
        /// </summary>
        public void SetProgress(int total, int completed) =>
            SetProgress(Enumerable.Range(0, Mathf.Max(total, 0)).Select(i => i < completed ? 1f : 0f).ToArray());

        public void SetProgress(float[] progresses)
        {
            // Every call replaces all segments, so the segment count always follows the latest
            // array.
            Root.Clear();
            foreach (var progress in progresses)
            {
                // Out-of-range values are clamped: 1.4 draws full and gets the completed class,
                // while -0.2 draws an empty fill.
                var value = Mathf.Clamp01(progress);
                var segment = new VisualElement();
                segment.AddToClassList(SegmentClassName);
                segment.EnableInClassList(CompletedClassName, value >= 1f);
                segment.style.flexGrow = 1;
                var fill = new VisualElement();
                fill.AddToClassList(FillClassName);
                fill.style.width = new Length(value * 100f, LengthUnit.Percent);
                fill.style.height = new Length(100f, LengthUnit.Percent);
                segment.Add(fill);
                Root.Add(segment);
            }
        }
    }
}
