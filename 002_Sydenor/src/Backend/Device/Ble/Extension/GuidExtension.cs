using System;

namespace Sydenor.Backend.Device.Ble.Extension
{
    public static class GuidExtension
    {
        /// <summary>
        /// A BLE id as logs show it: upper case, with dashes.
        /// </summary>
        public static string ToLogString(this Guid id) => id.ToString().ToUpperInvariant();
    }
}
