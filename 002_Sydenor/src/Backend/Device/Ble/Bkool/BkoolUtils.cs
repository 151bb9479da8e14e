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
    }
}
