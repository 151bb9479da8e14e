/*
 * Restyles the reverse-trial indicator for training. It rounds the background into a pill and
 * makes the elapsed bar's own fill transparent. A gradient texture is placed inside the elapsed
 * bar and clipped by its mask. Labels switch to bold, the size depends on the platform, and
 * StretchView sets how wide the gradient is drawn.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Training.Trial;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.ReverseTrial
{
    public class ReverseTrialTrainingIndicatorView : ReverseTrialIndicatorView
    {
        private readonly Vector2 defaultTrainingtSize = new Vector2(366, 44);
        private readonly Vector2 defaultMobileTrainingtSize = new Vector2(266, 44);

        private const string FreeKmIndicatorGradientPath = "Images/Backgrounds/freekm-indicator-gradient";

        private UIRawImage elapsedGradient;

        protected override void Initialize()
        {
            base.Initialize();

            // Half the background height as radius makes both ends fully round, e.g. a height of
            // 44 gives a radius of 22.
            backgroundView.SetCornerRadius(backgroundView.Size.y / 2);
            elapsedView.SetCornerRadius(16);

            // The transparent fill leaves only the gradient child visible, and masking clips that
            // gradient to the elapsed view's rounded shape.
            elapsedView.BackgroundColor = Color.clear;
            elapsedView.MaskChildren = true;

            // The gradient is only created here, so StretchView depends on Initialize having run
            // first.
            elapsedGradient = UIRect.Create<UIRawImage>(elapsedView.transform);
            elapsedGradient.Texture = Resources.Load<Texture>(FreeKmIndicatorGradientPath);
            elapsedGradient.Position = Vector2.zero;
            elapsedGradient.Size = elapsedView.Size;

            titleLabel.Font = Fonts.WorkSansBold;
            elapsedKmLabel.Font = Fonts.WorkSansBold;
        }

        public override void SetPrefferedSize()
        {
            Size = Platform.IsMobile ? defaultMobileTrainingtSize : defaultTrainingtSize;
            if (Platform.IsMobile)
            {
                // On mobile the inner views are narrowed by hand to fit the smaller size; on other
                // platforms they keep their current widths.
                backgroundView.Width = 277;
                elapsedView.Width = 263;
            }
        }

        public override void StretchView(float newSize)
        {
            // Only the width follows newSize; the height stays at gradientSize.y.
            elapsedGradient.Size = new Vector2(newSize, gradientSize.y);
        }
    }
}
