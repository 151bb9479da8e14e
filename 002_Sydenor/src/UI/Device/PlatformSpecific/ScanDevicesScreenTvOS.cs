/*
 * tvOS scan screen: it uses the desktop selected-device view and, in place of support buttons,
 * shows one white text label. The label is left-aligned at 40 px and lined up vertically with the
 * continue button.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenTvOS : ScanDevicesScreenBase
    {
        
        private UILabel supportLabel;

        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            return UIRect.Create<SelectedDeviceViewDesktop>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            supportLabel = LabelFactory.Create(transform, 16);
            supportLabel.name = "supportLabel";
            // The text joins a translated prefix with a fixed suffix, and TrimSize runs
            // afterwards, so the label is sized to the full string.
            supportLabel.Text = I18n.Settings.Get("needHelpGoTo ", true) + " https://bit.ly/KBGetStarted";
            supportLabel.Color = Colors.White;
            supportLabel.TrimSize();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            supportLabel.Left = 40;
            // continueButton is laid out by the base class first, so its CenterY is already final
            // here.
            supportLabel.CenterY = continueButton.CenterY;
        }
    }
}
