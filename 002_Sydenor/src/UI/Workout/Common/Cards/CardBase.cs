/*
 * Gives workout cards a shared canvas background and an optional placeholder overlay for
 * continuous scroll. Setting IsPlaceholder to true creates a child view the first time, tints it
 * by PlaceholderColorCoefficient, raises it above the card's other children and requests layout.
 * LayoutChildren then stretches the overlay over the whole card. The setter also turns off the
 * MouseOverPointer and SelectableCard components on the same object while the card is a
 * placeholder, and turns them back on when it is not.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.Cards
{
    public abstract class CardBase : UIView
    {
        private static readonly Color PlaceholderColor = Colors.Design3.Background.Canvas;

        /// <summary>
        /// Null until IsPlaceholder is first set to true.
        /// </summary>
        private UIView placeholder;

        /// <summary>
        /// Setups a coefficient to lighten a placeholder color by it.
        /// Must be a value from [0, 1].
        /// </summary>
        public float PlaceholderColorCoefficient { get; set; }

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Canvas;
        }

        /// <inheritdoc />
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (placeholder != null)
            {
                // Resized and placed at the origin on every layout, so a resized card stays fully
                // covered.
                placeholder.Size = Size;
                placeholder.Position = Vector2.zero;
            }
        }

        /// <summary>
        /// Is this card currently used as placeholder (for continuous scroll).
        /// </summary>
        public bool IsPlaceholder
        {
            get => placeholder != null && placeholder.Active; 
            protected set
            {
                if (value)
                {
                    if (placeholder == null)
                    {
                        CreatePlaceholder();
                    }

                    var placeholderColor = PlaceholderColor;
                    // Alpha falls by 0.15 per unit of the coefficient and is clamped to [0, 1]. A
                    // coefficient of 2 gives 0.7, 0 keeps the overlay opaque, and 7 or more makes
                    // it fully transparent.
                    placeholderColor.a = Mathf.Clamp01(1f - PlaceholderColorCoefficient * 0.15f);
                    placeholder.BackgroundColor = placeholderColor;

                    placeholder.Active = true;
                    // Last sibling so the overlay draws over the card's content.
                    placeholder.SetAsLastSibling();

                    NeedsLayoutChildren = true;
                }
                else if (placeholder != null)
                {
                    placeholder.Active = false;
                }

                var mouseOverPointer = GetComponent<MouseOverPointer>();
                if (mouseOverPointer != null)
                {
                    mouseOverPointer.enabled = !value;
                }

                var selectableCard = GetComponent<SelectableCard>();
                if (selectableCard != null)
                {
                    selectableCard.enabled = !value;
                }
            }
        }
        
        private void CreatePlaceholder()
        {
            placeholder = Create<UIView>(transform, "placeholder");
            placeholder.BackgroundColor = Colors.Design3.Background.Canvas;
            placeholder.Active = false;
        }
    }
}
