using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Zwift.Characteristics;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.RemoteControl
{
    /// <summary>
    /// Maps every Zwift Ride pad button to a command, firing on release. The first value after
    /// construction only sets the baseline.
    /// </summary>
    public class ZwiftRideRemoteControl : BaseBleRemoteControl
    {
        private RidePadStateCharacteristicValue currentClickState;

        public ZwiftRideRemoteControl(BleDevice device) : base(device, RemoteControlType.ZwiftRide) { }

        protected override void OnCharacteristicChanged(BleService bleService, BaseCharacteristicValue value)
        {
            // Only ride-pad values from the shifting service are handled.
            if (Disposed || bleService != ShiftingService || value is not RidePadStateCharacteristicValue clickValue)
            {
                return;
            }

            if (currentClickState == null)
            {
                currentClickState = clickValue;
                return;
            }

            var oldClickValue = currentClickState;
            currentClickState = clickValue;

            // Both left shift buttons mean Decrease. If both are released in the same update,
            // Decrease fires only once.
            if ((oldClickValue.ShiftDownLeftButtonPressed && !currentClickState.ShiftDownLeftButtonPressed)
                 || (oldClickValue.ShiftUpLeftButtonPressed && !currentClickState.ShiftUpLeftButtonPressed))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Decrease);
            }

            // Both right shift buttons mean Increase, again at most once per update.
            if ((oldClickValue.ShiftDownRightButtonPressed && !currentClickState.ShiftDownRightButtonPressed)
                 || (oldClickValue.ShiftUpRightButtonPressed && !currentClickState.ShiftUpRightButtonPressed))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Increase);
            }

            // Each remaining button raises its own command. Several releases in one update fire in
            // the order written below.
            if (oldClickValue.YButtonPressed && !currentClickState.YButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Kudos);
            }

            if (oldClickValue.ZButtonPressed && !currentClickState.ZButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Screenshot);
            }

            if (oldClickValue.AButtonPressed && !currentClickState.AButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.SelectAction);
            }

            if (oldClickValue.BButtonPressed && !currentClickState.BButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.BackAction);
            }


            if (oldClickValue.LeftButtonPressed && !currentClickState.LeftButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.NavigateLeft);
            }

            if (oldClickValue.RightButtonPressed && !currentClickState.RightButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.NavigateRight);
            }

            if (oldClickValue.DownButtonPressed && !currentClickState.DownButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.NavigateDown);
            }

            if (oldClickValue.UpButtonPressed && !currentClickState.UpButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.NavigateUp);
            }
        }
    }
}
