namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// The outcome of a hardware call: success when no error is set.
    /// </summary>
    public class BleResponse
    {
        public BleHwInterfaceErrorCodes? Error { get; }
        public bool IsSuccess => Error == null;

        public BleResponse(BleHwInterfaceErrorCodes? error = null)
        {
            Error = error;
        }
    }

    public class BleResponse<T> : BleResponse
    {
        public T Data { get; }

        public BleResponse(T data, BleHwInterfaceErrorCodes? error = null) : base(error)
        {
            Data = data;
        }
    }
}
