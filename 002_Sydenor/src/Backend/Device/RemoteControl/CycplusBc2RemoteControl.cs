/*
 * Turns the two-button remote's state notifications into Decrease and Increase commands by
 * comparing each sample with the previous one, held in previousState.
 */
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.RemoteControl
{
    public class CycplusBc2RemoteControl : BaseBleRemoteControl
    {
        private CycplusBc2Value previousState;

        public CycplusBc2RemoteControl(BleDevice device) : base(device, RemoteControlType.CycplusBc2)
        {
        }

        protected override void OnCharacteristicChanged(BleService bleService, BaseCharacteristicValue value)
        {
            // Values from any service other than the current ShiftingService are ignored.
            if (Disposed || bleService != ShiftingService || value is not CycplusBc2Value currentState)
            {
                return;
            }

            // The first sample after subscribing only sets the baseline, so a button already held
            // at connect time fires nothing.
            if (previousState == null)
            {
                previousState = currentState;
                return;
            }

            // Fires only on the transition into Pressed or LongPress from any other state; Pressed
            // followed by LongPress is one hold and gives no second command. Minus is checked
            // before plus, so both in one sample give Decrease, then Increase.
            if (currentState.MinusButtonState is CycplusButtonState.Pressed or CycplusButtonState.LongPress &&
                (previousState.MinusButtonState is not CycplusButtonState.Pressed and not CycplusButtonState.LongPress))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Decrease);
            }

            if (currentState.PlusButtonState is CycplusButtonState.Pressed or CycplusButtonState.LongPress &&
                (previousState.PlusButtonState is not CycplusButtonState.Pressed and not CycplusButtonState.LongPress))
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Increase);
            }

            previousState = currentState;
        }

        protected override void UnSubscribeRemoteControlEvents()
        {
            // Cleared so that the first sample after a reconnect becomes a fresh baseline again.
            previousState = null;

            base.UnSubscribeRemoteControlEvents();
        }
    }
}
