// Stand-in for the Wattbike command and shifter codes: the program shows only the init command (0x39); the other codes are not in it, so they lie outside the byte range and no reply is ever read as one of them.
namespace Sydenor.Backend.Device.Ble.Wattbike
{
    public enum WattbikeCommand
    {
        SystemInit = 0x39,
        CurrentGear = 0x100,
        InitRotationAndCalibration,
        EventId,
        ProtonSysName,
        GetGear,
        BikeRightShifterEvent,
        BikeLeftShifterEvent,
        GetGradient,
        GetErgMode
    }

    public enum ShifterButton
    {
    }

    public enum ShifterEventType
    {
    }
}
