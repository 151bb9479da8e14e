/*
 * Handles the Running Speed and Cadence BLE service. It registers speed and cadence capabilities
 * at construction, then subscribes to the measurement characteristic and reads the sensor location
 * once characteristics are discovered. The service reports a ready state only after the
 * measurement subscription is confirmed. Each measurement is decoded into a MeasurementValue:
 * speed is recorded directly, while cadence first passes through RunningCadenceHelper. No command
 * type maps to a characteristic here.
 */
using System.Collections.Generic;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    public class RscService : BleService
    {
        /// <summary>
        /// Stays null until a sensor location read succeeds.
        /// </summary>
        public SensorLocation? SensorLocation;

        /// <summary>
        /// Set only by the subscribe callback. CheckState returns it, so the service becomes ready
        /// only after that confirmation.
        /// </summary>
        private bool rscMeasurementCharacteristicSubscribed;

        /// <summary>
        /// A single helper instance is reused for every measurement this service receives.
        /// </summary>
        private RunningCadenceHelper cadenceHelper;

        internal RscService(BleServiceInfo service, 
            IDeviceEnvironment settings, 
            IBleHwInterface hwInterface, 
            Service.ServiceStateChanged serviceStateChanged, 
            Service.ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
        {
            this.CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.RunningSpeed, false);
            this.CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.RunningCadence, false);
            cadenceHelper = new RunningCadenceHelper();
        }
 
        protected override bool CheckState()
        {
            return rscMeasurementCharacteristicSubscribed;
        }

        /// <summary>
        /// Characteristics whose GUID matches neither the measurement nor the sensor location are
        /// ignored.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.RscMeasurement))
                {
                    this.SubscribeCharacteristic(characteristic, RscMeasurementCharacteristicSubscribed, RscMeasurementCharacteristicRead, true);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.SensorLocation))
                {
                    this.ReadCharacteristic(characteristic, SensorLocationCharacteristicRead);
                }
            });
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // Returning null means no command type is routed to any characteristic of this
            // service.
            return null;
        }
        
        private void RscMeasurementCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            this.rscMeasurementCharacteristicSubscribed = true;
            // The flag is set before the state is recomputed, so CheckState already sees the
            // subscription.
            this.CheckAndSetState();
        }
        
        private void RscMeasurementCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            var responseCode = this.CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new MeasurementValue(response.Data), out var value);
            // Speed and cadence are recorded and listeners notified only on Success with a parsed
            // value. Any other response code drops the notification.
            if (responseCode == CommandResponseCode.Success)
            {
                if (value != null)
                {
                    this.RecordValue(SydenorAttribute.Speed, value.Speed);
                    // The raw cadence from byte 3 goes through the helper, so the recorded cadence
                    // can differ from the byte sent.
                    this.RecordValue(SydenorAttribute.Cadence, cadenceHelper.GetCadence(value.Cadence));
                    this.InvokeCharacteristicChanged(value);
                }
            }
        }
        
        private void SensorLocationCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            var responseCode = this.CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new SensorLocationValue(response.Data), out var value);
            if (responseCode == CommandResponseCode.Success)
            {
                // The location is stored before the change event is raised, so handlers can read
                // SensorLocation.
                this.SensorLocation = value.SensorLocation;
                this.InvokeCharacteristicChanged(value);
            }
        }
    }
}
