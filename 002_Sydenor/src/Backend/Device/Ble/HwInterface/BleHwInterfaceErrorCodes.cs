/*
 * Error codes from the BLE hardware interface, with fixed values; NotAvailable is -1.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public enum BleHwInterfaceErrorCodes
    {
        CBErrorConnectionLimitReached = 11,
        NotAvailable = -1,
    }
}
