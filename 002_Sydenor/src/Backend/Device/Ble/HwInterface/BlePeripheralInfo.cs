namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// A BLE peripheral as the platform reports it; the address keys it.
    /// </summary>
    public class BlePeripheralInfo
    {
        public string Address { get; }
        public string Name { get; }

        public BlePeripheralInfo(string address, string name)
        {
            Address = address;
            Name = name;
        }
    }
}
