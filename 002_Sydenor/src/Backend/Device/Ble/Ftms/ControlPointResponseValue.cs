using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// The control point's answer to a request: 0x80, the request's op code and the result code
    /// (1 success, 2 op code not supported, 3 invalid parameter, 4 operation failed, 5 control not
    /// permitted).
    /// </summary>
    public class ControlPointResponseValue : BaseCharacteristicValue
    {
        public const byte ResponseCode = 0x80;

        public ControlPointResponseValue(byte[] data) : base(BleApi.Characteristics.FitnessMachineControlPoint, data)
        {
            if (data == null || data.Length < 3 || data[0] != ResponseCode)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            RequestOpCode = data[1];
            Result = data[2];
        }

        public byte RequestOpCode { get; }
        public byte Result { get; }

        public override CommandResponseCode ToDeviceCommandResponseCode() => Result switch
        {
            1 => CommandResponseCode.Success,
            2 => CommandResponseCode.NotSupported,
            3 => CommandResponseCode.InvalidParameter,
            _ => CommandResponseCode.OperationFailed,
        };
    }
}
