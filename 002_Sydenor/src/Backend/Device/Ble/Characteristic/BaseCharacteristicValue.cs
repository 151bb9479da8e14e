using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
    /// <summary>
    /// A decoded characteristic value; it tells what its frame means for the command that waits on it.
    /// </summary>
    public abstract class BaseCharacteristicValue
    {
        public Guid Id { get; }

        public byte[] Data { get; }

        protected BaseCharacteristicValue(Guid id, byte[] data)
        {
            Id = id;
            Data = data;
        }

        public abstract CommandResponseCode ToDeviceCommandResponseCode();
    }

    /// <summary>
    /// A value whose every parsed frame counts as success; a bad frame throws while parsing.
    /// </summary>
    public abstract class SuccessOnlyCharacteristicValue : BaseCharacteristicValue
    {
        protected SuccessOnlyCharacteristicValue(Guid id, byte[] data) : base(id, data)
        {
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
