/*
 * Turns stored source descriptions into live sample sources through a device adapter. CreateSource
 * switches on the data's Type. Single-device types build one device from the first DeviceInfoData
 * entry. Bike and run set types build a device set and fill each role by calling CreateSource
 * again on the nested source data. Each role goes through TrySetSource and TryCreateDevice, which
 * log and swallow CreateSourceException and ArgumentException, so one bad role leaves only that
 * role without a device. The two injected dependencies are only handed on to each BikeDeviceSet
 * built here.
 */
using System;
using System.Linq;
using ArApp.Bff.Model;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.RemoteControl;
using Sydenor.Backend.Device.Shifting.VirtualGearing;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device.Tire;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Utils;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device
{
    public class SampleSourceFactory : ISampleSourceFactory
    {
        /// <summary>
        /// Both dependencies are required. A null throws ArgumentNullException at construction, so
        /// set creation never has to check them later.
        /// </summary>
        public SampleSourceFactory(IVirtualGearManager virtualGearManager, IRemoteControlControllerFactory controllerFactory)
        {
            this.virtualGearManager = virtualGearManager ?? throw new ArgumentNullException(nameof(virtualGearManager));
            this.remoteControlControllerFactory = controllerFactory ?? throw new ArgumentNullException(nameof(controllerFactory));
        }

        /// <summary>
        /// Returns a bike set with no sources attached, built with the same gear manager and
        /// controller factory that CreateBikeSet uses.
        /// </summary>
        public BikeDeviceSet CreateEmptyBikeSet()
        {
            return new BikeDeviceSet(virtualGearManager, remoteControlControllerFactory);
        }

        /// <summary>
        /// Returns null for null data, for a disposed adapter, or when a single-device entry has no
        /// device info. Throws ArgumentNullException for a null adapter, and CreateSourceException
        /// for unsupported, unknown or mismatched types. The data check runs first, so a null
        /// adapter only throws when the data is not null.
        /// </summary>
        public ISampleSource CreateSource(SourceDeviceData deviceData, IDeviceAdapter deviceAdapter)
        {
            if (deviceData == null)
            {
                return null;
            }

            if (deviceAdapter == null)
            {
                throw new ArgumentNullException(nameof(deviceAdapter), $"{nameof(IDeviceAdapter)} must be valid in order to create device");
            }
            
            if (deviceAdapter.IsDisposed)
            {
                return null;
            }
            switch (deviceData.Type)
            {
                case SourceDeviceType.SimpleDevice:
                case SourceDeviceType.ClassicTrainer:
                case SourceDeviceType.ResistanceController:
                case SourceDeviceType.RemoteControlController:
                    // Only the first entry of Devices is used. A null or empty list gives a null
                    // infoData, and CreateDevice then returns null rather than throwing.
                    DeviceInfoData infoData = deviceData.Devices?.FirstOrDefault();
                    return CreateDevice(deviceAdapter, infoData);
                case SourceDeviceType.BikeDeviceSet:
                    // The type tag alone is not relied on. If the object is not actually a
                    // BikeDeviceSetData, the switch breaks out and the call ends with the
                    // inconsistency exception below.
                    if (deviceData is BikeDeviceSetData bikeData)
                    {
                        return CreateBikeSet(deviceAdapter, bikeData);
                    }

                    break;
                case SourceDeviceType.RunDeviceSet:
                    if (deviceData is RunDeviceSetData runData)
                    {
                        return CreateRunSet(deviceAdapter, runData);
                    }

                    break;
                case SourceDeviceType.DistributedSystem:
                    throw new CreateSourceException($"Not implemented creating of: {SourceDeviceType.DistributedSystem}");
                default:
                    throw new CreateSourceException($"Unknown {nameof(SourceDeviceType)}: {deviceData.Type}");
            }

            // Reached only when a set type's tag and the object's runtime class disagree, for
            // example Type = RunDeviceSet on a plain SourceDeviceData instance.
            throw new CreateSourceException($"Inconsistent {deviceData.Type} data");
        }

        /// <summary>
        /// Builds a DeviceInfo from the data and lets the adapter create the device. Whatever the
        /// adapter returns, including null, is passed through unchanged.
        /// </summary>
        private static BaseDevice CreateDevice(
            IDeviceAdapter deviceAdapter,
            DeviceInfoData infoData)
        {
            if (infoData != null)
            {
                DeviceInfo info = new DeviceInfo.DeviceInfoBuilder(infoData).Build();
                return deviceAdapter.CreateDevice(info);
            }

            return null;
        }

        private ISampleSource CreateBikeSet(
            IDeviceAdapter deviceAdapter,
            BikeDeviceSetData bikeData)
        {
            // Classic trainer parameters are converted only when present, while TireSize is always
            // converted from the stored value.
            var bikeSet = new BikeDeviceSet(virtualGearManager, remoteControlControllerFactory)
            {
                ClassicTrainer = bikeData.ClassicTrainer != null ?
                ClassicTrainerParametersConvertor.ToTrainerParameters(bikeData.ClassicTrainer) : null,
                TireSize = TireSize.From(bikeData.TireSize),
            };

            // Each role is filled on its own. A failure in one is logged inside the helpers and
            // the next role is still tried, so the set can come back partly filled.
            TrySetBikePowerSource(deviceAdapter, bikeSet, bikeData.PowerSource);
            TrySetBikeControllableSource(deviceAdapter, bikeSet, bikeData.ResistanceControllerSource);
            TrySetRemoteControlSource(deviceAdapter, bikeSet, bikeData.RemoteControlControllerSource);
            TrySetSource(deviceAdapter, DeviceSourceType.HeartRate, bikeSet, bikeData.HeartRateSource);
            TrySetSource(deviceAdapter, DeviceSourceType.CyclingCadence, bikeSet, bikeData.CadenceSource);
            return bikeSet;
        }

        [ObsoleteRunningMode]
        private ISampleSource CreateRunSet(
            IDeviceAdapter deviceAdapter,
            RunDeviceSetData runData)
        {
            RunDeviceSet runSet = new RunDeviceSet();

            // Run set roles all go through plain TrySetSource, with none of the type checks
            // applied to the bike power, resistance and remote control roles.
            TrySetSource(deviceAdapter, DeviceSourceType.RunningSpeed, runSet, runData.SpeedSource);
            TrySetSource(deviceAdapter, DeviceSourceType.HeartRate, runSet, runData.HeartRateSource);
            TrySetSource(deviceAdapter, DeviceSourceType.RunningCadence, runSet, runData.CadenceSource);

            return runSet;
        }

        /// <summary>
        /// Nested entry point for a role's source data. It casts the CreateSource result to
        /// BaseDevice. Exceptions of the two caught kinds are logged and turned into a null device;
        /// the full data is logged only at debug level.
        /// </summary>
        private BaseDevice TryCreateDevice(SourceDeviceData deviceData, IDeviceAdapter deviceAdapter)
        {
            try
            {
                return (BaseDevice)CreateSource(deviceData, deviceAdapter);
            }
            catch (CreateSourceException e)
            {
                Log.Warn(e, "Unable to create source device: {Message}", e.Message);

                // Skips the debug call, which writes out the whole data object, when debug logging
                // is off.
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(e, "Unable to create source device, cause data:{@Data}", deviceData);
                }
            }
            catch (ArgumentException e)
            {
                Log.Warn(e, "Unable to create source device: {Message}", e.Message);

                if (Log.IsDebugEnabled)
                {
                    Log.Debug(e, "Unable to create source device, cause data:{@Data}", deviceData);
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing for null data. Otherwise the device from TryCreateDevice, which may be
        /// null, is passed to SetSource under the given role. An ArgumentException from SetSource
        /// is logged and swallowed.
        /// </summary>
        private void TrySetSource(
            IDeviceAdapter deviceAdapter,
            DeviceSourceType deviceSourceType,
            BaseDeviceSet bikeSet,
            SourceDeviceData sourceData)
        {
            if (sourceData == null)
            {
                return;
            }

            try
            {
                bikeSet.SetSource(deviceSourceType, TryCreateDevice(sourceData, deviceAdapter));
            }
            catch (ArgumentException e)
            {
                Log.Warn(e, "Error setting {Settings}: {Message}", nameof(deviceSourceType), e.Message);
                Log.Debug("Error setting {Settings} sourceData: {@Data}", nameof(deviceSourceType), sourceData);
            }
        }

        private void TrySetBikePowerSource(
            IDeviceAdapter deviceAdapter,
            BaseDeviceSet bikeSet,
            SourceDeviceData sourceData)
        {
            if (sourceData == null)
            {
                return;
            }

            // ClassicTrainer data is put in the CyclingSpeedToPower role and any other type in
            // CyclingPower. For example, Type = SimpleDevice maps to CyclingPower.
            var type = sourceData.Type == SourceDeviceType.ClassicTrainer ? DeviceSourceType.CyclingSpeedToPower : DeviceSourceType.CyclingPower;
            TrySetSource(deviceAdapter, type, bikeSet, sourceData);
        }

        private void TrySetBikeControllableSource(
            IDeviceAdapter deviceAdapter,
            BaseDeviceSet bikeSet,
            SourceDeviceData sourceData)
        {
            if (sourceData == null)
            {
                return;
            }

            // Only ResistanceController data is accepted for this role. Any other type is logged
            // as inconsistent and no device is set.
            if (sourceData.Type == SourceDeviceType.ResistanceController)
            {
                TrySetSource(deviceAdapter, DeviceSourceType.CyclingControllable, bikeSet, sourceData);
                return;
            }
            
            Log.Warn("Inconsistent {ResistanceController} data: {SourceType}", nameof(BikeDeviceSetData.ResistanceControllerSource), sourceData.Type);
        }
        
        private void TrySetRemoteControlSource(
            IDeviceAdapter deviceAdapter,
            BaseDeviceSet bikeSet,
            SourceDeviceData sourceData)
        {
            if (sourceData == null)
            {
                return;
            }

            // Only RemoteControlController data is accepted for this role. Any other type is
            // logged and no device is set.
            if (sourceData.Type == SourceDeviceType.RemoteControlController)
            {
                TrySetSource(deviceAdapter, DeviceSourceType.RemoteControl, bikeSet, sourceData);
                return;
            }
            
            Log.Warn("Inconsistent {ResistanceController} data: {SourceType}", nameof(BikeDeviceSetData.RemoteControlControllerSource), sourceData.Type);
        }


        /// <summary>
        /// Held only to be handed to each BikeDeviceSet this factory creates.
        /// </summary>
        private readonly IVirtualGearManager virtualGearManager;
        private readonly IRemoteControlControllerFactory remoteControlControllerFactory;
        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
