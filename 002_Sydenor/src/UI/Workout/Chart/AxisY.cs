/*
 * Vertical power axis for the chart: each item is a right-aligned label at the left plus a
 * horizontal grid line from x = 136 to the right edge, running through the label's centre. Item
 * positions map 1 to the top and 0 to the bottom of InnerHeight, which BaseWorkoutChart sizes to
 * match the plot.
 */
using System.Linq;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class AxisY : Axis
    {
        private class ItemY : Item
        {
            public UIView Line;

            public ItemY(Transform transform)
            {
                Line = Create<UIView>(transform, "Line");
                Line.Height = LineThickness;
                Line.BackgroundColor = AxisColor;
            }

            public override void SetLabel(Transform transform, string text)
            {
                base.SetLabel(transform, text);

                // Caps the trimmed label at 120 so it stays inside the 136-unit column left of the
                // grid lines.
                Label.Width = Mathf.Min(Label.Width, MaxLabelWidth);
            }

            protected override TextAnchor LabelAlignment => TextAnchor.MiddleRight;

            public override void BeforeDestroy()
            {
                base.BeforeDestroy();

                if (Line == null)
                {
                    return;
                }

                Destroy(Line.gameObject);
            }
        }

        /// <summary>
        /// Half the first label's height, e.g. 12 for a 24-high label, so labels centred on the top
        /// and bottom lines stay inside the axis.
        /// </summary>
        public float LineInset => items.Count > 0 ? items[0].Label.Height * 0.5f : 0;
        public float InnerHeight => Height - 2 * LineInset;

        protected override Item CreateItem()
        {
            return new ItemY(transform);
        }

        private static float MaxLabelWidth => 120f;

        private float LabelRightAlignment => items.Max(item => item.Label.Width);

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Also guards LabelRightAlignment, because Max throws on an empty list.
            if (Width <= 0 || items.Count == 0)
            {
                return;
            }

            var labelRightAlignment = LabelRightAlignment;

            foreach (var item in items)
            {
                // Every label's right edge lines up with the widest label; y is InnerHeight * (1 -
                // Position), so Position 1 sits at 0 and 0.5 at mid-height.
                item.Label.Position = new Vector2(labelRightAlignment - item.Label.Width,
                    InnerHeight * (1 - item.Position));

                if (item is ItemY itemY)
                {
                    // 136 matches the offset BaseWorkoutChart gives the plot, so grid lines start
                    // at the plot's left edge.
                    itemY.Line.Left = 136;

                    itemY.Line.Width = Width - itemY.Line.Left;
                    itemY.Line.CenterY = item.Label.CenterY;
                }
            }
        }
    }
}
