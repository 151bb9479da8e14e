// Stand-in for the Muov bike's protocol enums: only the names the code reads; the device's values are not in the program.
namespace Sydenor.Backend.Device.Ble.Muov
{
    public enum MuovCharacteristicType { Async, SyncRx, SyncTx }

    [System.Flags]
    public enum MuovButtonStatus : byte { None }

    public enum MuovOdinKey : uint { }
}
