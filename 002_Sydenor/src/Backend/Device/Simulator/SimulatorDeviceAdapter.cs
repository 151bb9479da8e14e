/*
 * Supplies an adapter with one fixed simulated device that offers power, cadence and heart rate.
 * Enable and Disable switch its state. While the adapter is on, a scan records and announces the
 * single SimulatorDeviceInfo, and CreateDevice builds at most one SimulatorDevice, returning it
 * again on later calls. Disable first resets the base adapter, which stops the scan and releases
 * the device.
 */
using System.Collections.Generic;
using Caliburn.Micro;

namespace Sydenor.Backend.Device.Simulator
{
    /// <summary>
    /// The simulated trainer, for riding without hardware. Off until enabled; a scan then finds the
    /// one simulator device.
    /// </summary>
    public class SimulatorDeviceAdapter : DeviceAdapter
    {
        public const string SimulatorAddress = "simulator";

        /// <summary>
        /// Shared by every instance. Because DeviceInfo equality uses only the address, any info
        /// whose address is SimulatorAddress equals this one.
        /// </summary>
        public static readonly DeviceInfo SimulatorDeviceInfo =
            new DeviceInfo.DeviceInfoBuilder(SimulatorAddress, ConnectionInterface.Simulator)
                .WithName("Simulator")
                .WithAttributes(new List<SydenorAttribute> { SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.HeartRate })
                .WithSourceTypes(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.HeartRate)
                .Build();

        public SimulatorDeviceAdapter(IDeviceEnvironment settings, IEventAggregator messenger = null) : base(settings, messenger)
        {
            State = DeviceAdapterState.Unavailable;
        }

        protected override ConnectionInterface Interface => ConnectionInterface.Simulator;

        public void Enable() => State = DeviceAdapterState.On;

        public void Disable()
        {
            Reset();
            State = DeviceAdapterState.Unavailable;
        }

        protected override bool StartScanInternal()
        {
            // While the adapter is unavailable the scan reports failure, so IsScanning stays
            // false.
            if (State != DeviceAdapterState.On)
            {
                return false;
            }

            // The find is reported at once and no work continues after this returns, which is why
            // StopScanInternal has nothing to stop.
            DiscoveredDevicesInternal[SimulatorAddress] = SimulatorDeviceInfo;
            PublishDiscoveredDeviceMessage(SimulatorDeviceInfo);
            return true;
        }

        protected override void StopScanInternal()
        {
        }

        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();
            // Any info on the simulator interface is accepted, not only SimulatorDeviceInfo, but
            // nothing is created unless the adapter is enabled.
            if (deviceInfo?.Interface != ConnectionInterface.Simulator || State != DeviceAdapterState.On)
            {
                return null;
            }

            if (IsDeviceCreated(deviceInfo))
            {
                return DevicesInternal[deviceInfo.Address];
            }

            var device = new SimulatorDevice(deviceInfo, EnvironmentSettings, messenger);
            // Copies the map with the new entry added, following the base rule that
            // DevicesInternal is replaced rather than changed.
            DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal) { { device.Address, device } };
            return device;
        }
    }
}
