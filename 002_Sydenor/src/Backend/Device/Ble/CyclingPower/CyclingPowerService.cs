/*
 * Turns Cycling Power measurements into power samples and, when the meter sends crank revolutions,
 * into cadence samples. It subscribes to the measurement characteristic found at discovery, and
 * readiness follows that subscription's answer through measurementSubscribed and CheckState. No
 * commands are routed to it, since it names no characteristic for any command type.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Csc;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    /// <summary>
    /// Cycling Power service. It reports the power, and the cadence (rpm) where the meter sends
    /// crank revolutions; it is ready once the measurement subscription is confirmed.
    /// </summary>
    public class CyclingPowerService : BleService
    {
        /// <summary>
        /// Kept across notifications, because each cadence comes from the counter and event time of
        /// one notification together with this object's earlier state.
        /// </summary>
        private readonly RevolutionRate crankRate = new(1024, true);
        private bool measurementSubscribed;

        internal CyclingPowerService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
            CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower, false);
            CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, false);
        }

        protected override bool CheckState() => measurementSubscribed;

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            var measurement = response.Data.FirstOrDefault(c => c.MatchGuid(BleApi.Characteristics.CyclingPowerMeasurement));
            if (measurement == null)
            {
                // Without the measurement characteristic there is nothing to report, so the
                // service fails at once.
                State = ServiceState.Failed;
                return;
            }

            SubscribeCharacteristic(measurement, (_, _, subscribed) =>
            {
                // A failed subscription both clears readiness and marks the service failed, which
                // the device then logs.
                measurementSubscribed = subscribed.IsSuccess;
                if (!subscribed.IsSuccess)
                {
                    State = ServiceState.Failed;
                }

                CheckAndSetState();
            }, MeasurementRead);
        }

        /// <summary>
        /// Returning null for every type means this service offers no characteristic to write
        /// commands to.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type) => null;

        private void MeasurementRead(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (_, r) => new MeasurementValue(r.Data), out var value) != CommandResponseCode.Success)
            {
                return;
            }

            // Power is recorded on every valid notification. Cadence is recorded only when crank
            // data is present and Next yields a rate; for example, 1.25 revolutions per second
            // gives 75 rpm.
            RecordValue(SydenorAttribute.Power, value.Power);
            if (value.CrankRevolutions != null && crankRate.Next(value.CrankRevolutions.Value, value.CrankEventTime) is { } crank)
            {
                RecordValue(SydenorAttribute.Cadence, crank * 60);
            }

            InvokeCharacteristicChanged(value);
        }
    }
}
