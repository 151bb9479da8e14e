/*
 * Desktop scan screen: it adds the base support buttons, pins the help button 40 px from the
 * bottom-left corner and uses the desktop selected-device view.
 */
using Sydenor.UI.Common.Buttons;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenDesktop : ScanDevicesScreenBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            CreateSupportButtons();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // helpButton is created by CreateSupportButtons in Initialize, so it already exists
            // when layout runs.
            helpButton.Left = 40;
            helpButton.Bottom = Height - 40;
        }

        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            return UIRect.Create<SelectedDeviceViewDesktop>(transform);
        }
    }
}
