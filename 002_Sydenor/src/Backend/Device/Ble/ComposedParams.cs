namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// Two parameters that go to the device as separate packets; either may be null while only
    /// the other is known to be on the device.
    /// </summary>
    public class ComposedParams<T1, T2>(T1 param1, T2 param2)
    {
        public T1 Param1 { get; } = param1;

        public T2 Param2 { get; } = param2;
    }
}
