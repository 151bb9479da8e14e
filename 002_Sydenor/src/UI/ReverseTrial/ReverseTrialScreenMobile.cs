/*
 * Mobile variant of the reverse trial screen, with smaller margins, no gap under the title, 70%
 * secondary font sizes, a small, narrower call-to-action button, and the title placed higher.
 */
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.ReverseTrial
{
    public class ReverseTrialScreenMobile : ReverseTrialScreenBase
    {
        protected override float Margin => 30f;

        protected override float PrimaryTopMargin => 0f;

        protected override void Initialize()
        {
            base.Initialize();

            // Update mobile design
            secondaryTitleLabel.FontSize *= 0.7f;
            secondaryDescLabel.FontSize *= 0.7f;
            ButtonFactory.Design3.Style(ctaButton, ButtonStyles.Accent.Small);
            ctaButton.Width *= 0.8f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Primary
            primaryTitleLabel.Top = 40f;
        }
    }
}
