/*
 * Decodes a Zwift Ride controller notification: a 0x23 marker byte followed by a protobuf
 * RideKeyPadStatus. Each digital button flag is tested against the ButtonMap field. The left and
 * right analog values are read from the optional AnalogButtons list. A message without analog data
 * still produces a value, with both analog readings at 0, and logs a warning.
 */
using System;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Zwift.Characteristics
{
    public class RidePadStateCharacteristicValue : SuccessOnlyCharacteristicValue
    {
        public bool LeftButtonPressed { get; }
        public bool RightButtonPressed { get; }
        public bool UpButtonPressed { get; }
        public bool DownButtonPressed { get; }
        public bool AButtonPressed { get; }
        public bool BButtonPressed { get; }
        public bool ZButtonPressed { get; }
        public bool YButtonPressed { get; }
        public bool OnOffLeftButtonPressed { get; }
        public bool OnOffRightButtonPressed { get; }
        public bool ShiftUpLeftButtonPressed { get; }
        public bool ShiftDownLeftButtonPressed { get; }
        public bool ShiftUpRightButtonPressed { get; }
        public bool ShiftDownRightButtonPressed { get; }
        public bool PowerUpLeftButtonPressed { get; }
        public bool PowerUpRightButtonPressed { get; }
        public int LeftAnalogButtonValue { get; }
        public int RightAnalogButtonValue { get; }

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug output needs both debug-level logging and the Zwift BLE debug setting. The
        /// property is read on each use, so changing either setting takes effect for the next
        /// message.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleZwift;

        public RidePadStateCharacteristicValue(byte[] data) : base(BleApi.Characteristics.ZwiftTx, data)
        {
            // Shorter than 2 bytes means there is no protobuf body after the marker.
            if (data is { Length: < 2 })
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data[0] != 0x23)
            {
                throw new ArgumentException(
                    $"Unexpected data flag value. First data item should be {0x23}, {data[0]} found.");
            }

            var rideKeyPadStatus = RideKeyPadStatus.Parser.ParseFrom(data.Skip(1).ToArray());

            // All sixteen digital flags come from the single ButtonMap field, each tested against
            // its own RideButtonMask value.
            LeftButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.LeftBtn);
            RightButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.RightBtn);
            UpButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.UpBtn);
            DownButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.DownBtn);
            AButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.ABtn);
            BButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.BBtn);
            ZButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.ZBtn);
            YButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.YBtn);

            OnOffLeftButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.OnoffLBtn);
            OnOffRightButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.OnoffRBtn);

            ShiftUpLeftButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.ShftUpLBtn);
            ShiftDownLeftButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.ShftDnLBtn);
            ShiftUpRightButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.ShftUpRBtn);
            ShiftDownRightButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.ShftDnRBtn);

            PowerUpLeftButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.PowerupLBtn);
            PowerUpRightButtonPressed = ZwiftUtils.HasFlag(rideKeyPadStatus.ButtonMap, RideButtonMask.PowerupRBtn);

            // Analog values start at 0 so they are defined on the early return below and when a
            // side is absent from the list.
            LeftAnalogButtonValue = 0;
            RightAnalogButtonValue = 0;
            if (rideKeyPadStatus.AnalogButtons == null)
            {
                // The message lambda hex-dumps the whole frame and is only built if the helper
                // invokes it. MissingAnalogButtonMessagePart is passed as the key for this
                // warning.
                Log.WarnOncePerUserOrDebug(null, Debug, () =>
                    $"Analog buttons not found in RidePad state message. Msg [{data.ToHexString()}]",
                    "MissingAnalogButtonMessagePart");
                // Returning here keeps every button flag already set; only the analog readings
                // stay 0.
                return;
            }

            if (ZwiftUtils.TryGetAnalogControlValue(rideKeyPadStatus.AnalogButtons, RideAnalogLocation.Left,
                    out var controlValue))
            {
                LeftAnalogButtonValue = controlValue;
            }

            // controlValue is reused, and if the right lookup fails, RightAnalogButtonValue keeps
            // 0 whatever the left lookup returned.
            if (ZwiftUtils.TryGetAnalogControlValue(rideKeyPadStatus.AnalogButtons, RideAnalogLocation.Right,
                    out controlValue))
            {
                RightAnalogButtonValue = controlValue;
            }
        }
    }
}
