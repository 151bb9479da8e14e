using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.Elite
{
    /// <summary>
    /// Parsed value of EliteStatusButtonsBike characteristic.
    ///
    /// Byte layout:
    ///
    /// | Offset | Size | Description |
    /// |--------|------|-------------|
    /// | 0      | 1    | Page selector (uint8). Only page 0 is supported. |
    /// | 1-10   | 10   | Ten counter bytes; each byte holds two 4-bit counters (low nibble, high nibble) for two consecutive buttons; <c>even count = released, odd count = pressed</c>. |
    /// </summary>
    public class EliteSquareButtonEventsValue : SuccessOnlyCharacteristicValue
    {
        public IReadOnlyList<EliteSquareButtonEvent> ButtonEvents { get; }

        /// <summary>
        /// Always produces exactly 20 events, numbered 1 to 20 in byte order: low nibble first,
        /// then high nibble. Bytes after offset 10 are ignored.
        /// </summary>
        public EliteSquareButtonEventsValue(byte[] data) : base(BleApi.Characteristics.EliteStatusButtonsBike, data)
        {    
            if (data == null || data.Length < 11)
            {
                throw new ArgumentException("StatusButtonsBike data must be at least 11 bytes (page selector + 10 counters).", nameof(data));
            }

            var page = data[0];
            // Any page other than 0 throws. For the status service, this turns a non-zero page
            // into a parse error that fails the service.
            if (page != 0)
            {
                throw new ArgumentException("Only page 0 is supported for parsing button events.", nameof(data));
            }
            
            var events = new List<EliteSquareButtonEvent>(20);
            int buttonNumber = 1;
            
            // Parse 10 counter bytes, each byte covers 2 buttons
            const int countersCount = 10;
            for (int i = 0, dataIndex = 1; i < countersCount; i++, dataIndex++)
            {
                // Low nibble: first button of the pair
                byte lowNibble = (byte)(data[dataIndex] & 0x0F);
                events.Add(CreateButtonEvent(buttonNumber++, lowNibble));

                // High nibble: second button of the pair
                byte highNibble = (byte)((data[dataIndex] & 0xF0) >> 4);
                events.Add(CreateButtonEvent(buttonNumber++, highNibble));
            }

            ButtonEvents = events.AsReadOnly();
        }

        private static EliteSquareButtonEvent CreateButtonEvent(int buttonNumber, byte count)
        {
            // Odd count = pressed, Even count = released
            bool isPressed = (count % 2) != 0;
            return new EliteSquareButtonEvent(buttonNumber, isPressed);
        }
    }
}
