/*
 * A rounded horizontal bar whose inner view fills the value times its width, with the value
 * clamped to 0..1.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;
using static Sydenor.UI.Common.Consts.Colors.Design3;

namespace Sydenor.UI.UserProfile.Career {

    public class CareerProgressBar : UIView {
        private const float ReferenceHeight = 16f;

        private UIView progressView;
        private float value = 0.0f;

        protected override void Initialize() {
            base.Initialize();
            Height = ReferenceHeight;
            BackgroundColor = Background.Subtle;
            progressView = Create<UIView>(transform);
            progressView.name = "progressView";
            progressView.BackgroundColor = NonContextual.Eucalyptus.Default;
            // float.MaxValue requests fully rounded ends, and progressView has to exist first
            // because the override rounds it too.
            SetCornerRadius(float.MaxValue);
        }

        public void SetValue(float value) {
            // Out-of-range input is clamped, so 1.4 becomes 1; an unchanged value skips the
            // update.
            value = Mathf.Clamp01(value);
            if (this.value == value) {
                return;
            }
            this.value = value;
            UpdateProgress();
        }

        public override void SetCornerRadius(float radius) {
            base.SetCornerRadius(radius);
            if (radius == float.MaxValue) {
                // The inner view gets half the current height, 8 at the 16 px reference height, so
                // its ends are semicircles.
                radius = Height / 2;
            }
            progressView.SetCornerRadius(radius);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            progressView.Position = new Vector2(0, 0);
            progressView.Height = Height;
            // Width may have changed, so the fill width is recomputed on every layout.
            UpdateProgress();
        }

        private void UpdateProgress() {
            progressView.Width = value * Width;
        }
    }
}
