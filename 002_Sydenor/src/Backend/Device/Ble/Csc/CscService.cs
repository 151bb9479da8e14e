/*
 * Turns Cycling Speed and Cadence measurements into speed and cadence samples. Discovery looks for
 * the measurement characteristic and subscribes to it, and the subscription's answer sets
 * measurementSubscribed, which CheckState reports as readiness. Each notification is parsed into a
 * MeasurementValue, and its wheel and crank counters go through separate RevolutionRate objects.
 * The resulting rates are scaled by the wheel circumference for speed and by 60 for cadence.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Csc
{
    /// <summary>
    /// Cycling Speed and Cadence service. Speed (m/s) comes from the wheel revolutions over the
    /// wheel circumference, cadence (rpm) from the crank revolutions; it is ready once the
    /// measurement subscription is confirmed.
    /// </summary>
    public class CscService : BleService
    {
        /// <summary>
        /// A 700 x 23C wheel, in metres, until SetCircumference gives the wheel's own.
        /// </summary>
        public const double WheelCircumference = 2.096;

        /// <summary>
        /// In metres. It is changed only by a SetCircumference command and is used for every later
        /// speed sample.
        /// </summary>
        private double wheelCircumference = WheelCircumference;

        /// <summary>
        /// The wheel and the crank each keep their own RevolutionRate because each counter comes
        /// with its own event time.
        /// </summary>
        private readonly RevolutionRate wheelRate = new(1024, false);
        private readonly RevolutionRate crankRate = new(1024, true);
        private bool measurementSubscribed;

        internal CscService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
            CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower, false);
            CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, false);
            // SetCircumference is offered from the start because it needs no write to the sensor.
            AddSupportedCommand(CommandType.SetCircumference);
        }

        /// <summary>
        /// The sensor counts revolutions only, so the wheel's circumference (mm) is kept here.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            if (command?.Type != CommandType.SetCircumference)
            {
                return base.SendCommand(command);
            }

            // Parameters holds millimetres as an int, so 2096 becomes 2.096 m. Success is reported
            // at once because nothing is written to the sensor.
            wheelCircumference = (int)command.Parameters / 1000.0;
            command.InvokeSuccessAction();
            return true;
        }

        protected override bool CheckState() => measurementSubscribed;

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            var measurement = response.Data.FirstOrDefault(c => c.MatchGuid(BleApi.Characteristics.CscMeasurement));
            if (measurement == null)
            {
                // Without the measurement characteristic the service has nothing to report, so it
                // fails at once.
                State = ServiceState.Failed;
                return;
            }

            SubscribeCharacteristic(measurement, (_, _, subscribed) =>
            {
                // A failed subscription both leaves the service not ready and marks it failed.
                measurementSubscribed = subscribed.IsSuccess;
                if (!subscribed.IsSuccess)
                {
                    State = ServiceState.Failed;
                }

                CheckAndSetState();
            }, MeasurementRead);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type) => null;

        private void MeasurementRead(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (_, r) => new MeasurementValue(r.Data), out var value) != CommandResponseCode.Success)
            {
                return;
            }

            // Next gives null when no rate can be derived yet. Example: 1.5 revolutions per second
            // times 2.096 m gives 3.144 m/s.
            if (value.WheelRevolutions != null && wheelRate.Next(value.WheelRevolutions.Value, value.WheelEventTime) is { } wheel)
            {
                RecordValue(SydenorAttribute.Speed, wheel * wheelCircumference);
            }

            if (value.CrankRevolutions != null && crankRate.Next(value.CrankRevolutions.Value, value.CrankEventTime) is { } crank)
            {
                // Revolutions per second times 60 gives rpm, so 1.5 becomes 90.
                RecordValue(SydenorAttribute.Cadence, crank * 60);
            }

            InvokeCharacteristicChanged(value);
        }
    }
}
