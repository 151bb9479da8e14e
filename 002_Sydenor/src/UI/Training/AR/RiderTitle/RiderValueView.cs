/*
 * Small horizontal bar whose fill width and colour follow a value from 0 to 1, shading from yellow
 * at 0 to red at 1. TrySetProgress skips small changes. Layout applies the stored value on the
 * next pass.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Training.AR.RiderTitle
{
    public class RiderValueView : UIView
    {
        private float value;

        public UIView ValueBar { get; private set; }
        public bool Enabled { get; set; } = true;

        protected override void Initialize()
        {
            base.Initialize();

            ValueBar = UIRect.Create<UIView>(transform, "ValueBar");
            ValueBar.Height = 4f;
            BackgroundColor = Colors.Design3.Background.Canvas;
            Size = new UnityEngine.Vector2(120f, 8f);
            ResetProgress();
        }

        public void TrySetProgress(float progress)
        {
            // Clamped to at least 0.05, so a short stub always shows; only ResetProgress sets 0.
            progress = UnityEngine.Mathf.Clamp(progress, 0.05f, 1);
            // Changes under 0.049 are dropped. For example, from 0.5, a value of 0.54 is ignored
            // but 0.55 is applied.
            if (System.Math.Abs(value - progress) < 0.049f)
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
            ValueBar.BackgroundColor = UnityEngine.Color.Lerp(Colors.Design3.NonContextual.JonquilYellow.Default,
                Colors.Design3.NonContextual.CrimsonRed.Default, progress);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The fill is value times the width minus 4, which leaves 2 units on each side. At
            // width 120 and value 0.5 it is 58. Left and CenterY below replace the centring set
            // next.
            ValueBar.Width = value * (Width - 4);
            ValueBar.Center = Size / 2f;
            ValueBar.Left = 2;
            ValueBar.CenterY = Height / 2f;
        }
    }
}
