using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Logging
{
    /// <summary>
    /// Every ToLogObject overload returns the same shape (Device, Service, Characteristic), so
    /// structured logs have the same fields whatever the source. Levels that do not apply are empty
    /// strings.
    /// </summary>
    public static class DeviceLogFormatter
    {
        public static object ToLogObject(this DeviceInfo di)
        {
            return new
            {
                Device = di.ToDeviceLogObject(),
                Service = string.Empty,
                Characteristic = string.Empty
            };
        }

        public static object ToLogObject(this BlePeripheralInfo peripheral)
        {
            return new
            {
                Device = peripheral.ToDeviceLogObject(),
                Service = string.Empty,
                Characteristic = string.Empty
            };
        }

        /// <summary>
        /// A null service gives null fields instead of throwing. A service with a null Peripheral
        /// still yields a device entry whose Name and Address are null.
        /// </summary>
        public static object ToLogObject(this BleServiceInfo service)
        {
            return new
            {
                Device = service?.Peripheral.ToDeviceLogObject(),
                Service = service?.Id,
                Characteristic = string.Empty
            };
        }

        /// <summary>
        /// Null-propagation at each step means a partly populated characteristic still logs.
        /// </summary>
        public static object ToLogObject(this BleCharacteristicInfo characteristic) => new
        {
            Device = characteristic?.Peripheral?.ToDeviceLogObject(),
            Service = characteristic?.Service?.Id,
            Characteristic = characteristic?.Id
        };

        private static object ToDeviceLogObject(this DeviceInfo info)
        {
            return new
            {
                Name = info?.Name,
                Address = info?.Address
            };
        }

        private static object ToDeviceLogObject(this BlePeripheralInfo info)
        {
            return new
            {
                Name = info?.Name,
                Address = info?.Address
            };
        }
    }
}
