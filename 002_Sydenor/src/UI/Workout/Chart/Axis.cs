/*
 * Base for chart axes: keeps a list of items, each a label plus a position from 0 to 1 along the
 * axis, and leaves their placement to each subclass's LayoutChildren. Subclasses supply the item
 * type through CreateItem. AddItem builds the item's label, stores the item and flags a relayout.
 * Clear destroys every item's objects, so an axis can be rebuilt from scratch whenever the chart's
 * data or size changes.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public abstract class Axis : UIRect
    {
        /// <summary>
        /// One axis entry; Position is a fraction of the axis length, so 0.5 places the entry at
        /// the middle of the axis.
        /// </summary>
        public class Item
        {
            public UILabel Label { get; private set; }

            public float Position;

            protected virtual TextAnchor LabelAlignment => TextAnchor.MiddleCenter;

            public virtual void BeforeDestroy()
            {
                Destroy(Label.gameObject);
            }

            /// <summary>
            /// Creates and styles the label only on the first call and reuses it afterwards, so
            /// later calls just change the text; TrimSize runs after the text is set so the width
            /// fits the new text.
            /// </summary>
            public virtual void SetLabel(Transform transform, string text)
            {
                if (Label == null)
                {
                    Label = LabelFactory.Design3.Create(transform, "AxisLabel", LabelStyles.Text20, Colors.Design3.Text.Subtle, text);
                    Label.EnableWordWrapping = false;
                    Label.Height = LabelHeight;
                    Label.Alignment = LabelAlignment;
                }

                Label.Text = text;
                Label.TrimSize();
            }
        }

        protected const float LineThickness = 1.33f;
        protected const float TickThickness = 1.43f;
        protected const float TickLenght = 10.67f;

        protected const int LabelHeight = 24;

        protected static Color AxisColor => Colors.Design3.Border.Default;

        protected readonly List<Item> items = new();
        protected UIView line;

        private float labelRight;

        protected abstract Item CreateItem();

        public virtual Item AddItem(string text, float position)
        {
            var item = CreateItem();

            item.SetLabel(transform, text);
            item.Position = position;

            labelRight = Mathf.Max(labelRight, item.Label.Width);

            items.Add(item);

            // Labels are placed in the next layout pass, not here.
            NeedsLayoutChildren = true;

            return item;
        }

        public void Clear()
        {
            // Each item destroys its own GameObjects before the list drops its references.
            items.ForEach(item => item.BeforeDestroy());

            items.Clear();

            labelRight = 0;
        }

        protected bool HasLabels => items.Count > 0;
    }
}
