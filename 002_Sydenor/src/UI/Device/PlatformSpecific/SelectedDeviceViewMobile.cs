/*
 * Mobile layout of the selected-device panel. It stacks the base class's labels from the top, puts
 * an info button beside the disconnect button at the bottom, and hands the info view to the
 * enclosing ScanDevicesScreenMobile. Each time the base class shows or hides the calibration,
 * crank length or classic trainer views, UpdateView runs again and flags a relayout.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class SelectedDeviceViewMobile : SelectedDeviceViewBase
    {
        protected override int TopMargin => 15;
        protected override int BottomMargin => 15;
        
        protected override int VerticalSpace => 10;

        /// <summary>
        /// Receives the panel's InfoView when the info button is pressed; nothing happens while it
        /// is unset.
        /// </summary>
        public System.Action<HWInfoView> ShowInfoAction;

        SimpleButton showInfoButton;

        protected override void Initialize()
        {
            base.Initialize();
            // The icon stays hidden while a device is shown; ShowEmpty shows it only for the empty
            // state.
            iconImage.Hidden = true;
            
            showInfoButton = ButtonFactory.Design3.Create(transform, "showInfoButton",
                ButtonStyles.Secondary.Large, I18n.Settings.Get("deviceInfoButton"),
                action: () => ShowInfoAction?.Invoke(InfoView));
        }

        protected override void Start()
        {
            base.Start();
            UpdateView();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            nameLabel.Top = TopMargin;
            typeLabel.Top = nameLabel.Bottom + VerticalSpace;
            connectionStatusLabel.Top = typeLabel.Bottom + VerticalSpace;
            signalIcon.CenterY = connectionStatusLabel.CenterY;
            batteryLabel.Top = connectionStatusLabel.Top;
            batteryValueLabel.Top = signalIcon.Top;
            valuesView.Top = signalIcon.Bottom + VerticalSpace;
            
            // Splits the bottom row around the centre with SideMargin on each side: the info
            // button takes the left half and the disconnect button the right half.
            if (ShouldShowInfoButton())
            {
                showInfoButton.Top = DisconnectButton.Top;
                showInfoButton.Right = Width * 0.5f - SideMargin;
                DisconnectButton.Left = Width * 0.5f + SideMargin;
            }
            
            DisconnectButton.Bottom = Height - BottomMargin;
        }

        protected override void ShowClassicTrainerViews(bool show)
        {
            base.ShowClassicTrainerViews(show);
            UpdateView();
        }

        protected override void ShowCrankLengthViews(bool show)
        {
            base.ShowCrankLengthViews(show);
            UpdateView();
        }

        protected override void ShowCalibrationViews(bool show)
        {
            base.ShowCalibrationViews(show);
            UpdateView();
        }

        public override void ShowEmpty(bool showEmpty = true)
        {
            base.ShowEmpty(showEmpty);
            showInfoButton.Active = !showEmpty;
            iconImage.Hidden = !showEmpty;
        }

        void UpdateView()
        {
            // Guards calls that arrive before Initialize has created the button or after the view
            // is destroyed.
            if (showInfoButton == null || IsDestroyed()) return;

            if (ShouldShowInfoButton())
            {
                showInfoButton.Active = true;
                GetComponentInParent<ScanDevicesScreenMobile>().InfoView = InfoView;
            }
            else
            {
                showInfoButton.Hidden = true;
                // When the button is not shown, the info view is moved back under this panel.
                InfoView.transform.SetParent(transform);
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Returns true on every call, so UpdateView and LayoutChildren always take the info-button
        /// branch.
        /// </summary>
        bool ShouldShowInfoButton()
        {
            return true;
        }
    }
}
