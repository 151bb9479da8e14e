/*
 * Mobile variant of the pairing screen. It creates mobile source panels and the help button, and
 * places that button at the left inset with its bottom on the same line as the save button's.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
    public class CyclingPairedDevicesScreenMobile : CyclingPairedDevicesScreenBase
    {
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return UIRect.Create<DeviceSourceViewMobile>(transform);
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
            helpButton.Bottom = Height - Inset;
        }
    }
}
