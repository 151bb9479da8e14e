using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Wahoo;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Characteristic;
using System.Linq;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.RemoteControl
{
    public class WahooShiftButtonControl : BaseBleRemoteControl
    {
        /// <summary>
        /// Hardware revisions are matched by exact, case-sensitive string equality against these
        /// values.
        /// </summary>
        private static readonly string[] WahooKickrBikeV3HwRevisions = new[] { "30", "31" };
      
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleWahoo;

        private ButtonsInfo currentState;

        public WahooShiftButtonControl(BleDevice device) : base(device, RemoteControlType.WahooShiftButtons)
        {
        }

        /// <summary>
        /// Maps Wahoo shifter button states to commands. Notifications are ignored unless the
        /// hardware revision is one listed above.
        /// </summary>
        protected override void OnCharacteristicChanged(BleService bleService, BaseCharacteristicValue value)
        {
            var hwRevision = Device.DeviceInfo.HwRevision;
            var isWahooKickrBikeV3 = WahooKickrBikeV3HwRevisions.Any(v => v.Equals(hwRevision));
            if (!isWahooKickrBikeV3)
            {
                Log.Debug("Received button characteristic update for device with hw revision {HwRevision}, which is not Wahoo Kickr Bike V3. Ignoring.", hwRevision);
                return;
            }

            if (Disposed || value is not WahooBikeShifterButton buttons)
            {
                return;
            }

            // The first notification after subscribing only records a baseline and emits nothing,
            // so buttons already held at connect do not fire.
            if (currentState == null)
            {
                currentState = buttons.Buttons;
                return;
            }

            var currentButtons = currentState;

            // An unchanged state emits nothing.
            if (currentButtons == buttons.Buttons)
            {
                return;
            }

            if (Debug)
            {
                Log.Debug("Wahoo shift button state changed: {OldState} -> {NewState}", currentButtons, buttons.Buttons);
            }

            //Wahoo kickr bike does not avaialble rotate shifting
            //https://wahoofitness.com/support/answers/how-to-shift-gears-with-your-wahoo-kickr-snap-kickr-kickr-bike-or-kickr-bike-pro
            currentState = buttons.Buttons;

            // Commands fire on the press edge (false to true), unlike the Zwift controls, which
            // fire on release. Several buttons changing in one update raise several commands, in
            // the order written below.
            if (buttons.Buttons.C5 && (!currentButtons.C5))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Decrease);
            }

            if (buttons.Buttons.C11 && (!currentButtons.C11))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Increase);
            }

            if (buttons.Buttons.C12 && (!currentButtons.C12))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.NavigateLeft);
            }

            if (buttons.Buttons.C13 && (!currentButtons.C13))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.NavigateRight);
            }

            if (buttons.Buttons.C1 && (!currentButtons.C1))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.NavigateUp);
            }

            if (buttons.Buttons.C2 && (!currentButtons.C2))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.NavigateDown);
            }

            if (buttons.Buttons.C8 && (!currentButtons.C8))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.BackAction);
            }

            if (buttons.Buttons.C15 && (!currentButtons.C15))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.SelectAction);
            }

            if (buttons.Buttons.C7 && (!currentButtons.C7))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Screenshot);
            }

            if (buttons.Buttons.C14 && (!currentButtons.C14))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Kudos);
            }
        }

        protected override void UnSubscribeRemoteControlEvents()
        {
            // Clearing the baseline makes the next subscription start fresh, so a stale state
            // cannot produce an edge.
            currentState = null;
            base.UnSubscribeRemoteControlEvents();
            if (Debug)
            {
                Log.Debug("Wahoo shift button control unsubscribed");
            }
        }
    }
}
