using System;

namespace Sydenor.Backend.Device.Ble.Bkool
{
    public static class BkoolUtils
    {
        /// <summary>
        /// A Bkool trainer names itself after its maker; the check ignores case.
        /// </summary>
        public static bool IsBkoolDevice(string advName) =>
            advName != null && advName.IndexOf("bkool", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Stand-in: how the reported power is corrected from speed, rider weight and slope is not
        /// in the program. Reached only when BkoolService.PowerAdjustmentAllowed is set, which
        /// nothing does.
        /// </summary>
        public static int AdjustPowerOutput(int power, double speed, double userWeight, double slope) =>
            throw new NotSupportedException("Bkool power adjustment is not in the program");
    }
}
