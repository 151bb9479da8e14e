/*
 * Turns Heart Rate measurements into heart rate samples. Discovery finds the measurement
 * characteristic and subscribes to it, and the subscription's answer sets measurementSubscribed,
 * which CheckState reports as readiness. Each notification that parses into a MeasurementValue
 * records one sample.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.HeartRate
{
    /// <summary>
    /// Heart Rate service. It reports the heart rate and is ready once the measurement subscription
    /// is confirmed.
    /// </summary>
    public class HeartRateService : BleService
    {
        private bool measurementSubscribed;

        internal HeartRateService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
            // Declared at construction, so the device lists the HeartRate source type before this
            // service is ready.
            CheckAndAddCapabilities(SydenorAttribute.HeartRate, DeviceSourceType.HeartRate, false);
        }

        protected override bool CheckState() => measurementSubscribed;

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            var measurement = response.Data.FirstOrDefault(c => c.MatchGuid(BleApi.Characteristics.HrMeasurement));
            if (measurement == null)
            {
                // A service without the measurement characteristic has nothing to report, so it
                // fails at once.
                State = ServiceState.Failed;
                return;
            }

            SubscribeCharacteristic(measurement, (_, _, subscribed) =>
            {
                measurementSubscribed = subscribed.IsSuccess;
                if (!subscribed.IsSuccess)
                {
                    State = ServiceState.Failed;
                }

                CheckAndSetState();
            }, MeasurementRead);
        }

        /// <summary>
        /// No command type maps to a characteristic, so this service accepts no writes.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type) => null;

        private void MeasurementRead(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // A notification that fails the check records nothing and raises no change.
            if (CheckCharacteristicResponse(characteristic, response, (_, r) => new MeasurementValue(r.Data), out var value) == CommandResponseCode.Success)
            {
                RecordValue(SydenorAttribute.HeartRate, value.HeartRate);
                InvokeCharacteristicChanged(value);
            }
        }
    }
}
