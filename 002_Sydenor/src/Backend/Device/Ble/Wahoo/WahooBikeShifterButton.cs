using System;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.Wahoo
{
    /// <summary>
    /// Parses a shifter button notification: a 16-bit flag field first, then button data only when
    /// a flag is set.
    /// </summary>
    public class WahooBikeShifterButton : SuccessOnlyCharacteristicValue
    {
        /// <summary>
        /// Returns the raw data for button flags.
        /// </summary>
        public WahooBikeShifterButtonFlags Flags { get; }
        /// <summary>
        /// Returns the button information if available.
        /// </summary>
        public ButtonsInfo Buttons { get; }

        public WahooBikeShifterButton(byte[] data)
            : base(BleApi.Characteristics.WahooBikeShifterButtonCharacteristic, data)
        {
            // Null or a payload shorter than two bytes throws instead of yielding an empty value.
            if (data == null || data.Length < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(data), "Data length must be greater than or equal to 2");
            }

            // Bytes 0-1 are little-endian on common platforms, e.g. {0x01,0x00} gives flag value
            // 1.
            Flags = (WahooBikeShifterButtonFlags)BitConverter.ToUInt16(data, 0);
            Buttons = null;

            // no flags, no buttons to read
            if (Flags == WahooBikeShifterButtonFlags.None)
            {
                return;
            }

            // Everything after the flag bytes goes to the button parser; with exactly two bytes
            // that is an empty array.
            Buttons = new ButtonsInfo(Flags, data[2..]);
        }

        /// <summary>
        /// Checks if button flags contain information about actual buttons.
        /// </summary>
        /// <returns><c>true</c> if there are info about buttons, <c>false</c> otherwise.</returns>
        public bool HasButtonsInfo()
        {
            return Flags != WahooBikeShifterButtonFlags.None && Buttons != null;
        }
    }
}
