using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Training.AR.RiderTitle
{
    /// <summary>
    /// Thin power bar whose fill width and colour, from yellow to red, follow a 0..1 progress.
    /// </summary>
    public class RiderPowerBarView : UIView
    {
        private float value;

        public UIView ValueBar { get; private set; }
        /// <summary>
        /// Remembers whether the bar is wanted, separately from Active, which the label also ties
        /// to name visibility.
        /// </summary>
        public bool Enabled { get; set; } = true;

        protected override void Initialize()
        {
            base.Initialize();
            ValueBar = Create<UIView>(transform, "ValueBar");
            ValueBar.Height = 4;
            BackgroundColor =  Colors.Design3.Background.Canvas;
            Size = new Vector2(120, 8);
            ResetProgress();
        }

        public void TrySetProgress(float progress)
        {
            // Any real reading shows at least a 5% sliver; only ResetProgress reaches zero.
            progress = Mathf.Clamp(progress, 0.05f, 1);

            // Changes under about 5% are ignored to avoid constant relayout; 0.50 to 0.54 is
            // skipped, 0.50 to 0.55 applies.
            if (Math.Abs(value - progress) < 0.049f)
            {
                return;
            }

            SetProgress(progress);
        }

        public void ResetProgress()
        {
            SetProgress(0);
        }

        private void SetProgress(float progress)
        {
            value = progress;
            ValueBar.BackgroundColor = Color.Lerp(Colors.Design3.NonContextual.JonquilYellow.Default, Colors.Design3.NonContextual.CrimsonRed.Default, progress);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Two units of padding on each side: at a width of 120 a full bar is 116 wide.
            ValueBar.Width = value * (Width - 4);
            ValueBar.Center = Size / 2;
            ValueBar.Left = 2;
            ValueBar.CenterY = Height / 2;
        }
    }
}
