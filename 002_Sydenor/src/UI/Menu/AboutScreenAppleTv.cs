/*
 * Builds the Apple TV version of the about screen. It uses a desktop title view. Inside the
 * deactivate-account panel it places a bold heading above the deactivation button, and the
 * button's text is the full public URL. Both overrides return early when that panel is absent.
 */
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;
using I18n = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.Menu
{
    public class AboutScreenAppleTv : AboutScreenBase
    {
        private UILabel deleteAccountTitleLabel;

        protected override TitleViewBase CreateTitleView() => Create<TitleViewDesktop>(transform);
        
        protected override void CreateDeactivateAccountLinkLabel()
        {
            if (deactivateAccountBackground == null)
            {
                return;
            }
            
            deleteAccountTitleLabel = LabelFactory.Create(deactivateAccountBackground.transform, 16, Fonts.WorkSansBold);
            deleteAccountTitleLabel.name = "deleteAccountTitleLabel";
            deleteAccountTitleLabel.Color = Colors.White;
            deleteAccountTitleLabel.Text = I18n.Other.Get("aboutDeactivateAccountTvOSLabel", true);
            deleteAccountTitleLabel.TrimSize();

            deactivateAccountButton.FontSize = 16;
            deactivateAccountButton.Text = controller.DeactivateAccountPublicUrl.AbsoluteUri;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (deactivateAccountBackground == null)
            {
                return;
            }

            deleteAccountTitleLabel.CenterX = deactivateAccountBackground.Width / 2;
            // The heading and button are centered as one stack with a 5-unit gap. For example,
            // with a panel height of 205, a heading of 20 and a button of 30, the heading top is
            // (205-20-30-5)/2 = 75 and the button top is 100, leaving 75 above and 75 below.
            deleteAccountTitleLabel.Top = (deactivateAccountBackground.Height - deleteAccountTitleLabel.Height - deactivateAccountButton.Height - 5) / 2;
            deactivateAccountButton.Top = deleteAccountTitleLabel.Bottom + 5;
        }
    }
}
