using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Zwift.Characteristics;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.RemoteControl
{
    /// <summary>
    /// Turns Zwift Click plus and minus buttons into Increase and Decrease.
    /// </summary>
    public class ZwiftClickRemoteControl : BaseBleRemoteControl
    {
        private ClickStateCharacteristicValue currentClickState;

        public ZwiftClickRemoteControl(BleDevice device) : base(device, RemoteControlType.ZwiftClick) { }

        protected override void OnCharacteristicChanged(BleService bleService, BaseCharacteristicValue value)
        {
            // Only click-state values from the shifting service are handled.
            if (Disposed || bleService != ShiftingService || value is not ClickStateCharacteristicValue clickValue)
            {
                return;
            }

            // The first value is only a baseline; no command comes from it.
            if (currentClickState == null)
            {
                currentClickState = clickValue;
                return;
            }

            var oldClickValue = currentClickState;
            currentClickState = clickValue;

            // Commands fire on release (pressed to not pressed), once per release.
            if (oldClickValue.MinusButtonPressed && !currentClickState.MinusButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Decrease);
            }

            if (oldClickValue.PlusButtonPressed && !currentClickState.PlusButtonPressed)
            {
                InvokeOnCommandReceived(RemoteControlCommandType.Increase);
            }
        }

        protected override void UnSubscribeRemoteControlEvents()
        {
            // Resetting the baseline stops a state saved before resubscribing from producing a
            // release.
            currentClickState = null;

            base.UnSubscribeRemoteControlEvents();
        }
    }
}
