// Stand-in for the ANT+ radio (a device, not rebuilt): ANT+ is reported unsupported, so the adapter is never made; made anyway, it finds nothing and makes no AntDevice.
using Caliburn.Micro;

namespace Sydenor.Backend.Device.Ant
{
    public static class AntDeviceAdapterFactory
    {
        public static bool AntPlusSupported => false;
    }

    public class AntDeviceAdapter : DeviceAdapter
    {
        public AntDeviceAdapter(IDeviceEnvironment settings, IEventAggregator messenger = null) : base(settings, messenger)
        {
            State = DeviceAdapterState.Unavailable;
        }

        protected override ConnectionInterface Interface => ConnectionInterface.ANT;

        protected override bool StartScanInternal() => false;

        protected override void StopScanInternal()
        {
        }

        public override BaseDevice CreateDevice(DeviceInfo deviceInfo) => null;
    }

    /// <summary>
    /// A device reached over ANT+.
    /// </summary>
    public abstract class AntDevice : BaseDevice
    {
        protected AntDevice(DeviceInfo deviceInfo, IDeviceEnvironment settings, IEventAggregator messenger = null) : base(deviceInfo, settings, messenger)
        {
        }
    }
}
