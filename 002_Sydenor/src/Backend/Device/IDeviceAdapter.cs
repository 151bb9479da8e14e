using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Finds devices on one or more interfaces and makes the device objects that talk to them.
    /// </summary>
    public interface IDeviceAdapter : IDisposable
    {
        DeviceAdapterState State { get; }
        bool IsScanning { get; }
        bool IsDisposed { get; }
        IEnumerable<ConnectionInterface> Interfaces { get; }

        bool StartScan();
        void StopScan();
        void Reset();
        SignalStrength SignalStrength(string deviceAddress);
        bool IsDeviceCreated(DeviceInfo deviceInfo);
        BaseDevice CreateDevice(DeviceInfo deviceInfo);
        bool ReleaseDevice(BaseDevice device);
        IEnumerable<BaseDevice> GetDevices();
    }
}
