/*
 * Desktop variant of the pairing screen. It creates desktop source panels, adds the help button
 * after the base screen is built, and places that button at the left inset, level with the save
 * button.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
    public class CyclingPairedDevicesScreenDesktop : CyclingPairedDevicesScreenBase
    {
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return UIRect.Create<DeviceSourceViewDesktop>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            CreateSupportButtons();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            helpButton.Left = Inset;
            helpButton.CenterY = saveAndCloseButton.CenterY;
        }
    }
}
