/*
 * Maps numbered button events from a BLE button pad onto remote-control commands. Each
 * notification carries a list of button events. ProcessButtonEvents compares each event with the
 * last known state in buttonStates, and only a change from released to pressed reaches
 * HandleButtonPressed, which looks the number up in MapButtonToCommand and raises the command
 * through the base class. Buttons without a mapping are still tracked but produce nothing, and
 * every state returns to released when the subscription is dropped.
 */
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Service;
using Elite = Sydenor.Backend.Device.Ble.Elite;
using PeldaRia.Logging;
using System;
using NLog;
using System.Collections.Generic;

namespace Sydenor.Backend.Device.RemoteControl
{
    public class EliteSquareRemoteControl : BaseBleRemoteControl
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Last known pressed state per button number; buttons 1 to 20 start as released, so their
        /// first reported press already counts.
        /// </summary>
        private readonly Dictionary<int, bool> buttonStates = new Dictionary<int, bool>(20);

        public EliteSquareRemoteControl(BleDevice device) : base(device, RemoteControlType.EliteSquareButtons)
        {
            for (int i = 1; i <= 20; i++)
            {
                buttonStates[i] = false;
            }
        }

        protected override void OnCharacteristicChanged(BleService bleService, BaseCharacteristicValue value)
        {
            // Unlike a check against ShiftingService, this accepts the value from any service as
            // long as it has this value type.
            if (Disposed || value is not Elite.EliteSquareButtonEventsValue buttonEvents)
            {
                return;
            }

            // Exceptions are logged and swallowed, so a bad event list does not escape into the
            // characteristic notification path.
            try
            {
                ProcessButtonEvents(buttonEvents.ButtonEvents);
            }
            catch (Exception e)
            {
                Log.Error(e, "[EliteSquare] Error processing button events");
            }
        }

        private void ProcessButtonEvents(IReadOnlyList<Elite.EliteSquareButtonEvent> events)
        {
            foreach (var evt in events)
            {
                var buttonNumber = evt.ButtonNumber;
                var isPressed = evt.IsPressed;

                // A button number outside the pre-filled range is only recorded the first time it
                // appears; its later presses fire.
                if (!buttonStates.TryGetValue(buttonNumber, out var previousState))
                {
                    buttonStates[buttonNumber] = isPressed;
                    continue;
                }

                // Repeated reports of the same state are ignored, so a held button fires once.
                // Example for button 9: pressed, pressed, released, pressed gives Increase twice.
                if (previousState == isPressed)
                {
                    continue;
                }

                buttonStates[buttonNumber] = isPressed;
                
                // Releases only update the stored state.
                if (isPressed)
                {
                    HandleButtonPressed(buttonNumber);
                }
            }
        }

        private void HandleButtonPressed(int buttonNumber)
        {
            var remoteCommand = MapButtonToCommand(buttonNumber);

            if (!remoteCommand.HasValue)
            {
                return;
            }

            // The guard skips building the boxed log arguments when debug logging is off.
            if (Log.IsDebugEnabled)
            {
                Log.Debug("[EliteSquare] Button {Button} mapped to {Command}", buttonNumber, remoteCommand);
            }

            InvokeOnCommandReceived(remoteCommand.Value);
        }

        private RemoteControlCommandType? MapButtonToCommand(int buttonNumber)
        {
            // Two buttons each map to Decrease and to Increase; buttons 5 to 8, 15 to 18 and any
            // number above 20 return null.
            switch (buttonNumber)
            {
                case 10: 
                case 20: return RemoteControlCommandType.Decrease;
                
                case 9:
                case 19: return RemoteControlCommandType.Increase;
                
                case 1: return RemoteControlCommandType.NavigateLeft;
                case 2: return RemoteControlCommandType.NavigateUp;
                case 3: return RemoteControlCommandType.NavigateRight;
                case 4: return RemoteControlCommandType.NavigateDown;
                
                case 11: return RemoteControlCommandType.SelectAction;
                case 12: return RemoteControlCommandType.Kudos;
                case 13: return RemoteControlCommandType.Screenshot;
                case 14: return RemoteControlCommandType.BackAction;
                
                default: return null;
            }
        }

        protected override void UnSubscribeRemoteControlEvents()
        {
            // After a reconnect buttons 1 to 20 start as released again, so their first reported
            // press fires a command.
            buttonStates.Clear();
            for (int i = 1; i <= 20; i++)
            {
                buttonStates[i] = false;
            }
            base.UnSubscribeRemoteControlEvents();
        }
    }
}
