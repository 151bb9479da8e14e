/*
 * Stores a raw RSSI reading together with a stepped percent value and a capture time, and decides
 * whether a reading is still recent enough to use.
 */
using System;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device
{
    public class SignalStrength
    {
        /// <summary>
        /// Public, static and mutable, so assigning it changes the window for every IsValid call
        /// that passes no window.
        /// </summary>
        public static TimeSpan DefaultValidTimeSpan = TimeSpan.FromSeconds(10);
        
        public int Value { get; }
        
        public int RawValue { get; }
        
        public TimeSpan Timestamp { get; }

        public SignalStrength(int value, TimeSpan? timestamp = null)
        {
            RawValue = value;
            Value = ConvertSignalStrengthToPercent(value);
            Timestamp = timestamp ?? Clock.Now;
        }

        public static bool IsValid(
            SignalStrength value,
            TimeSpan? currentTime = null,
            TimeSpan? validTimeSpan = null)
        {
            // A reading is valid only when it is non-null and strictly younger than the window.
            // With the default 10 s window, a reading stamped at 5 s is valid at 14.9 s but not at
            // 15 s.
            return value != null && (currentTime ?? Clock.Now) - value.Timestamp < (validTimeSpan ?? DefaultValidTimeSpan);
        }

        /// <summary>
        /// The first threshold met, checked from the top, sets the percent. For example, -60 fails
        /// -57 but meets -64, giving 60, and anything below -89 gives 0. No input maps to 30.
        /// </summary>
        public static int ConvertSignalStrengthToPercent(int rssi)
        {
            if (rssi >= -20)
                return 100;
            if (rssi >= -40)
                return 90;
            if (rssi >= -51)
                return 80;
            if (rssi >= -57)
                return 70;
            if (rssi >= -64)
                return 60;
            if (rssi >= -70)
                return 50;
            if (rssi >= -75)
                return 40;
            if (rssi >= -85)
                return 20;
            if (rssi >= -89)
                return 10;
            return 0;
        }
    }
}
