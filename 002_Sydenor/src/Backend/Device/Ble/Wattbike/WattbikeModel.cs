namespace Sydenor.Backend.Device.Ble.Wattbike
{
    /// <summary>
    /// The Wattbike models the app talks to, one per BLE service.
    /// </summary>
    public enum WattbikeModel
    {
        Atom,
        AtomX,
        Proton
    }
}
