using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Elite
{
    /// <summary>
    /// Parsed value of EliteStatusSquareBike characteristic.
    ///
    /// Byte layout:
    /// Offset | Size | Field
    /// 0      | 1    | Byte0: bit0=SequentialGear flag
    /// 1      | 1    | ActiveProfile
    /// 2      | 1    | BatteryPercent
    /// 3-6    | 4    | PressedButtons (uint32, SwapBytes needed)
    ///
    /// Non-sequential (bit0=0):
    /// 8      | 1    | FrontGearCount (N_front)
    /// 9      | 1    | RearGearCount (N_back)
    /// 10     | 1    | FrontTeethCount
    /// 11     | 1    | RearTeethCount
    /// 12     | 1    | CurrentFrontGear (1-based)
    /// 13     | 1    | CurrentRearGear (1-based)
    ///
    /// Sequential (bit0=1):
    /// 8      | 1    | SequentialTotalGear
    /// 9-10   | 2    | SequentialRatio (SwapBytes needed)
    /// 11     | 1    | CurrentSequentialGear (1-based)
    /// </summary>
    public class EliteSquareStatusValue : SuccessOnlyCharacteristicValue
    {
        public EliteSquareStatusValue(byte[] data) : base(BleApi.Characteristics.EliteStatusSquareBike, data)
        {
            // The 12-byte minimum covers the sequential layout. Offset 11 is the last byte it
            // reads. The non-sequential check below raises the minimum to 14.
            if (data == null || data.Length < 12)
            {
                throw new ArgumentException($"Invalid data length for {Id.ToLogString()} {data?.ToHexString()}. EliteStatusSquareBike data must be at least 14 bytes for non-sequential mode or 12 bytes for sequential mode.", nameof(data));
            }

            var byte0 = data[0];
            var activeProfile = BitConvertHelper.ToUInt8(data, 1);
            var batteryPercent = BitConvertHelper.ToUInt8(data, 2);
            // Bytes 3-6 are read and then byte-swapped. Byte 7 is never read.
            var pressedButtonsRaw = BitConvertHelper.ToUInt32(data, 3);

            IsSequentialGear = (byte0 & 0b1) != 0;
            ActiveProfile = activeProfile;
            BatteryPercent = batteryPercent;
            PressedButtons = (EliteSquareButtons)BitConvertHelper.SwapBytes(pressedButtonsRaw);

            if (!IsSequentialGear)
            {
                if (data.Length < 14)
                {
                    throw new ArgumentException($"Invalid data length for {Id.ToLogString()} {data?.ToHexString()}. EliteStatusSquareBike data must be at least 14 bytes for non-sequential mode or 12 bytes for sequential mode.", nameof(data));
                }
                
                FrontGearCount = BitConvertHelper.ToUInt8(data, 8);
                RearGearCount = BitConvertHelper.ToUInt8(data, 9);
                FrontTeethCount = BitConvertHelper.ToUInt8(data, 10);
                RearTeethCount = BitConvertHelper.ToUInt8(data, 11);
                CurrentFrontGear = BitConvertHelper.ToUInt8(data, 12);
                CurrentRearGear = BitConvertHelper.ToUInt8(data, 13);
            }
            else
            {
                SequentialTotalGears = BitConvertHelper.ToUInt8(data, 8);
                // The ratio is byte-swapped the same way as the buttons field.
                SequentialRatio = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 9));
                CurrentSequentialGear = BitConvertHelper.ToUInt8(data, 11);
            }
        }

        /// <summary>
        /// True if device is in sequential gear mode
        /// </summary>
        public bool IsSequentialGear { get; }
        
        /// <summary>
        /// Active profile. Indicates which profile reported the current gear state.
        /// </summary>
        public byte ActiveProfile { get; }
        
        /// <summary>
        /// Bike battery percentage (0..100)
        /// </summary>
        public byte BatteryPercent { get; }
        
        /// <summary>
        /// Pressed buttons bitmask for the active profile.
        /// </summary>
        public EliteSquareButtons PressedButtons { get; }

        /// <summary>
        /// Total number of front gears (multi-mode). Valid only when IsSequentialGear == false.
        /// </summary>
        public byte FrontGearCount { get; }
        
        /// <summary>
        /// Total number of rear gears (multi-mode). Valid only when IsSequentialGear == false.
        /// </summary>
        public byte RearGearCount { get; }
        
        /// <summary>
        /// Number of teeth on front cassette/chainring. Valid only when IsSequentialGear == false.
        /// </summary>
        public byte FrontTeethCount { get; }
        
        /// <summary>
        /// Number of teeth on rear cassette. Valid only when IsSequentialGear == false.
        /// </summary>
        public byte RearTeethCount { get; }
        
        /// <summary>
        /// Current front gear, 1-indexed (range: 1..FrontGearCount). Valid only when IsSequentialGear == false.
        /// </summary>
        public byte CurrentFrontGear { get; }
        
        /// <summary>
        /// Current rear gear, 1-indexed (range: 1..RearGearCount). Valid only when IsSequentialGear == false.
        /// </summary>
        public byte CurrentRearGear { get; }

        /// <summary>
        /// Total number of gears in sequential mode. Valid only when IsSequentialGear == true.
        /// </summary>
        public byte SequentialTotalGears { get; }
        
        /// <summary>
        /// Gear ratio in sequential mode. Valid only when IsSequentialGear == true.
        /// </summary>
        public ushort SequentialRatio { get; }
        
        /// <summary>
        /// Current gear in sequential mode, 1-indexed (range: 1..SequentialTotalGears). Valid only when IsSequentialGear == true.
        /// </summary>
        public byte CurrentSequentialGear { get; }
    }
}
