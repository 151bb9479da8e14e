// Stand-in for the Cycplus BC2 remote's button message: the byte layout is not in the program, so nothing is decoded.
using System;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
    public enum CycplusButtonState { Released, Pressed, LongPress }

    public class CycplusBc2Value : SuccessOnlyCharacteristicValue
    {
        public CycplusButtonState MinusButtonState { get; }
        public CycplusButtonState PlusButtonState { get; }

        public CycplusBc2Value(byte[] data) : base(BleApi.Characteristics.CycplusBc2Rx, data) =>
            throw new NotSupportedException("Cycplus BC2 message layout is not in the program");
    }
}
