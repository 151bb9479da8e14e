/*
 * Adds keyboard and controller navigation to the automatic-connection screen. After Start and
 * after every page switch, it clears the navigation graph and rebuilds it from the buttons of the
 * page that is now visible, linking each button to its neighbours and choosing a default focus. If
 * the navigation component is disabled, the graph is left unchanged.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Training.Command;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.UI.Common.Buttons;
using UnityEngine;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Device
{
	public class DeviceAutomaticConnectionScreenDesktop : DeviceAutomaticConnectionScreenBase
	{
		private UINavigation navigation;

		protected override void Initialize()
		{
			base.Initialize();

			navigation = AddComponent<UINavigation>();
		}

        protected override void Start()
        {
            base.Start();

            // Builds the first graph once the screen is running, in case a page is already
            // visible.
            UpdateNavigation();
        }

        public override void ShowConnectingView()
		{
			base.ShowConnectingView();

			UpdateNavigation();
		}

		public override void ShowConnectedView(string deviceName)
		{
			base.ShowConnectedView(deviceName);

			UpdateNavigation();
		}

		public override void ShowErrorView()
		{
			base.ShowErrorView();

			UpdateNavigation();
		}

        private void UpdateNavigation()
        {
			if (!navigation.enabled) return;

            navigation.Clear();

			// The || short-circuits, so only the first visible page is wired; if no page is
			// visible, the graph stays empty and the topology is not updated.
			if (
				UpdateNavigationConnectingView() ||
				UpdateNavigationConnectedView() ||
				UpdateNavigationErrorView()
			) navigation.UpdateTopology();
		}

		private bool UpdateNavigationConnectingView()
		{
			if (ConnectingView.Hidden) return false;

			var close = navigation.Add(CloseButton.ButtonComponent);
			var manually = navigation.Add(ConnectingView.SkipSearchButton.ButtonComponent);

			// Pressing left or down from close moves to the skip button; right or up from the skip
			// button goes back to close.
			close.Left(manually).Down(manually);
			manually.Right(close).Up(close);

			// Focus starts on the skip button rather than on close.
			navigation.Default = manually;

			return true;
		}

		private bool UpdateNavigationConnectedView()
		{
			if (ConnectedView.Hidden) return false;

			var close = navigation.Add(CloseButton.ButtonComponent);
			var ride = navigation.Add(ConnectedView.ConnectedContinueButton.ButtonComponent);
			var manually = navigation.Add(ConnectedView.SelectManuallyButton.ButtonComponent);

			// Close leads down to the continue button; the manual button lies left of continue,
			// and up from either returns to close.
			close.Down(ride);
			ride.Left(manually).Up(close);
			manually.Right(ride).Up(close);

			// Focus starts on continue, the main action of the connected page.
			navigation.Default = ride;

			return true;
		}

		private bool UpdateNavigationErrorView()
		{
			if (ErrorView.Hidden) return false;

			var close = navigation.Add(CloseButton.ButtonComponent);
			var manually = navigation.Add(ErrorView.SelectManuallyButton.ButtonComponent);

			// The same two-button links as the connecting page, using the error page's
			// manual-selection button.
			close.Left(manually).Down(manually);
			manually.Right(close).Up(close);

			navigation.Default = manually;

			return true;
		}
	}
}
