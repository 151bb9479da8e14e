/*
 * Horizontal axis drawn under the plot: a line across the top, and for each item a short tick
 * hanging from the line with a label 16 units below the tick. AddItem extends the base version by
 * creating the tick right after the label, under the same transform. TrimHeight sizes the axis to
 * fit line, ticks and labels, and BaseWorkoutChart calls it once the axis is filled.
 */
using System.Linq;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class AxisX : Axis
    {
        private class ItemX : Item
        {
            public UIView Tick;

            protected override TextAnchor LabelAlignment => TextAnchor
                .MiddleCenter;

            public override void BeforeDestroy()
            {
                if (Tick == null)
                {
                    return;
                }

                Destroy(Tick.gameObject);

                base.BeforeDestroy();
            }

            public void SetTick(Transform transform)
            {
                Tick = Create<UIView>(transform);
                Tick.BackgroundColor = AxisColor;
                Tick.Size = new Vector2(TickThickness, TickLenght);
            }
        }

        private const int TickLabelSpace = 16;

        protected override Item CreateItem()
        {
            return new ItemX();
        }

        protected override void Initialize()
        {
            base.Initialize();

            line = Create<UIView>(transform, "line");
            line.BackgroundColor = AxisColor;
            line.Height = LineThickness;
        }

        /// <summary>
        /// Shorten AxisX in height, according to true need
        /// </summary>
        public void TrimHeight()
        {
            Height = GetTrimmedHeight();
        }

        public override Item AddItem(string text, float position)
        {
            var item = base.AddItem(text, position) as ItemX;

            item.SetTick(transform);

            return item;
        }

        /// <summary>
        /// With labels the height is 1.33 + 10.67 + 16 + 24 = 52 units; with no items it is only
        /// the line's 1.33.
        /// </summary>
        private float GetTrimmedHeight()
        {
            var height = LineThickness;

            if (HasLabels)
            {
                height += TickLenght + TickLabelSpace + LabelHeight;
            }

            return height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            line.Width = Width;
            line.Position = new Vector2(0, 0);

            // Tick and label are centred at the item's fraction of the width, then pushed back
            // inside the axis; e.g. Width 900, Position 1.0 and a label 60 wide give Right 930,
            // clamped to 900, so the last label ends flush with the axis.
            foreach (var item in items.OfType<ItemX>())
            {
                var tick = item.Tick;

                tick.Top = line.Bottom;
                tick.CenterX = Width * item.Position;

                if (tick.Left < 0)
                {
                    tick.Left = 0;
                }

                if (tick.Right > Width)
                {
                    tick.Right = Width;
                }

                var label = item.Label;

                label.Top = tick.Bottom + TickLabelSpace;
                label.CenterX = Width * item.Position;

                if (label.Left < 0)
                {
                    label.Left = 0;
                }

                if (label.Right > Width)
                {
                    label.Right = Width;
                }
            }
        }
    }
}
