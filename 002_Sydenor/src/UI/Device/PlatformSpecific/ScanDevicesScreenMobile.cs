/*
 * Mobile scan screen: it adds the support buttons and places them 20 px from the bottom, and it
 * creates the mobile selected-device view together with a hidden HwInfoDialog. The selected-device
 * view's show-info action brings the dialog forward. InfoView forwards the view to that dialog, so
 * it can only be set after CreateSelectedDeviceView has created the dialog.
 */
using Sydenor.UI.Common.Buttons;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenMobile : ScanDevicesScreenBase
    {
        private HwInfoDialog infoDialog;
        private HWInfoView infoView;
        
        protected override void Initialize()
        {
            base.Initialize();
            CreateSupportButtons();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            continueButton.Bottom = Height - 20;

            helpButton.Left = 52;
            helpButton.Bottom = Height - 20;
        }

        public HWInfoView InfoView
        {
            get => infoView;
            set
            {
                infoView = value;
                infoDialog.InfoView = infoView;
            }
        }

        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            var selectedDevice = UIRect.Create<SelectedDeviceViewMobile>(transform);
            // The selected view raises this action when the user asks for hardware info.
            selectedDevice.ShowInfoAction = ShowInfoDialog;

            // The dialog is created after the selected view, so it sits above it among the
            // screen's children, and it starts hidden.
            infoDialog = UIRect.Create<HwInfoDialog>(transform);
            infoDialog.Hidden = true;
            return selectedDevice;
        }

        private void ShowInfoDialog(HWInfoView a)
        {
            infoDialog.Active = true;
            // Moving the dialog to the last sibling makes it draw above every other child of the
            // screen.
            infoDialog.SetAsLastSibling();
        }
        
    }
}
