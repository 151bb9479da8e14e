/*
 * tvOS variant of the pairing screen. It reuses the desktop source panels and, in place of a help
 * button, shows a text label at the left inset, level with the save button.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
    public class CyclingPairedDevicesScreenTvOS : CyclingPairedDevicesScreenBase
    {
        protected UILabel needHelpLabel;
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return UIRect.Create<DeviceSourceViewDesktop>(transform);
        }
        
        /// <summary>
        /// CreateSupportButtons is not called here, so helpButton stays null and UpdateNavigation
        /// leaves it out.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            
            needHelpLabel = LabelFactory.Design3.Create(transform, "needHelpLabel",
                LabelStyles.Text20Bold, Colors.Design3.Text.Default, Backend.Translation.I18n.Settings.Get("needHelpGoTo ") + " https://help.example/getting-started");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            needHelpLabel.Left = Inset;
            needHelpLabel.CenterY = saveAndCloseButton.CenterY;
        }
    }
}
