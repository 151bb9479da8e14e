/*
 * Keeps a clamped fill fraction, and on layout stretches a lazily created child view from the left
 * edge to that fraction of its own width, at full height.
 */
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A bar filled from the left by Value, from 0 to 1.
    /// </summary>
    public class UIProgressBar : UIView
    {
        private UIView fillView;
        private float value;

        public UIView FillView => fillView != null ? fillView : fillView = Create<UIView>(transform, "fill");

        public float Value
        {
            get => value;
            set
            {
                this.value = Mathf.Clamp01(value);
                // The fill is resized on the next layout pass, not immediately.
                NeedsLayoutChildren = true;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            FillView.Position = Vector2.zero;
            // A Value of 0.25 on a 200-wide bar gives a fill 50 wide.
            FillView.Size = new Vector2(Width * value, Height);
        }
    }
}
