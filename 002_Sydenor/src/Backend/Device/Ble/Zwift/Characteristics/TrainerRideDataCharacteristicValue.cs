/*
 * Parses a Zwift hub riding-data notification, a bare protobuf HubRidingData with no marker byte,
 * into power, cadence, speed and heart rate.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;

namespace Sydenor.Backend.Device.Ble.Zwift.Characteristics
{
    public class TrainerRideDataCharacteristicValue : SuccessOnlyCharacteristicValue
    {
        public int? Power { get; }
        public int? Cadence { get; }
        public double? Speed { get; }
        public int? HeartRate { get; }

        public TrainerRideDataCharacteristicValue(byte[] data) : base(BleApi.Characteristics.ZwiftAsync, data)
        {
            var hubRidingData = HubRidingData.Parser.ParseFrom(data);
            Power = (int)hubRidingData.Power;
            Cadence = (int)hubRidingData.Cadence;
            // Speed arrives multiplied by 100, so a raw 2550 becomes 25.5.
            Speed = hubRidingData.SpeedX100 / 100.0;
            HeartRate = (int)hubRidingData.HR;
        }
    }
}
