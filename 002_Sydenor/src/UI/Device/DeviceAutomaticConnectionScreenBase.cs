/*
 * Hosts the three automatic-connection pages (connecting, connected, error) as full-size views
 * stacked on top of each other, plus a close button. A controller component is added in Awake, and
 * Initialize then binds its methods to each page's buttons. The controller switches pages through
 * the Show methods, which hide every page except one and re-tag the close button's analytics for
 * that page.
 */
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Common.Consts;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.UI.Training.Command;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using UnityEngine;
using Sydenor.UI.Common.Buttons;

namespace Sydenor.UI.Device
{
	public class DeviceAutomaticConnectionScreenBase : BaseScreen, IScaling<DashboardScaling>, IScaling
	{
		private DeviceAutomaticConnectionScreenController controller;

        protected UIButton CloseButton;

		protected DeviceAutomaticConnectionConnectedView ConnectedView;
		protected DeviceAutomaticConnectionConnectingView ConnectingView;
		protected DeviceAutomaticConnectionErrorView ErrorView;

		protected override void Awake()
		{
			base.Awake();
            // Initialize reads controller to wire the button callbacks, so the controller must
            // already exist when Initialize runs.
            controller = AddComponent<DeviceAutomaticConnectionScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

            CreateBackgroundImage();
            ConnectingView = UIRect.Create<DeviceAutomaticConnectionConnectingView>(transform);
			// All three pages share the same manual-selection handler, so skipping behaves the
			// same from any state.
			ConnectingView.SelectManuallyButtonAction = controller.SkipSelectManually;

			ConnectedView = UIRect.Create<DeviceAutomaticConnectionConnectedView>(transform);
			ConnectedView.SelectManuallyButtonAction = controller.SkipSelectManually;
            ConnectedView.ConnectedContinueButtonAction = () =>
            {
                controller.StartFirstRide();
            };

			ErrorView = UIRect.Create<DeviceAutomaticConnectionErrorView>(transform);
			ErrorView.SelectManuallyButtonAction = controller.SkipSelectManually;

            // Created after the pages, so it comes later in the sibling order and is drawn on top
            // of them.
            CloseButton = ButtonFactory.Design3.Create(transform , "CloseButton", ButtonStyles.Close.LargeDark, null, Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"), true, controller.Close);
		}

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The three pages fill the screen and overlap; only their Hidden flags decide which
            // one is seen.
            ConnectingView.Size = Size;
            ConnectedView.Size = Size;
            ErrorView.Size = Size;

            // The close button is centred 88 units in from the right edge and placed 88 units
            // along the y axis.
            CloseButton.Center = new Vector2(Width - 88, 88);
        }

        public virtual void ShowConnectingView()
        {
            // Each Show method re-initialises the close button's analytics, so an exit click is
            // reported under whichever page is visible.
            CloseButton.GetAnalytics().Init("Autoconnecting_ExitScreen", "DeviceAutomaticConnectionScreenConnecting_CloseButton");

            ConnectingView.Hidden = false;
            ConnectedView.Hidden = true;
            ErrorView.Hidden = true;
        }

        public virtual void ShowConnectedView(string deviceName)
        {
            CloseButton.GetAnalytics().Init("CongratulationsReadyToRide_ExitScreen", "DeviceAutomaticConnectionScreenConnected_CloseButton");

            ConnectingView.Hidden = true;
            ConnectedView.Hidden = false;
            ErrorView.Hidden = true;

            // The device name goes to the connected page after the switch; the controller passes
            // the name of the cycling power source.
            ConnectedView.SetDevice(deviceName);
        }

        public virtual void ShowErrorView()
        {
            CloseButton.GetAnalytics().Init("AutoconnectUnsuccessful_ExitScreen", "DeviceAutomaticConnectionScreenError_CloseButton");

            ConnectingView.Hidden = true;
            ConnectedView.Hidden = true;
            ErrorView.Hidden = false;
        }
    }
}
