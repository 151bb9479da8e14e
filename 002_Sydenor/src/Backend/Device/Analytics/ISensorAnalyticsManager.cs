/*
 * Contract for reporting sensor scans and connection attempts to analytics: the async methods each
 * build and send one report, for a single sensor's connection or failure, an automatic connection
 * of a whole device set, or a scan's found devices over the given interfaces.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.Backend.Device.Analytics
{
    /// <summary>
    /// Reports sensor scans and connections to analytics.
    /// </summary>
    public interface ISensorAnalyticsManager
    {
        Task CreateAndSendSensorConnectionAsync(DeviceSourceType sensorType, ConnectionInterface connInterface, string sensorName);

        Task CreateAndSendSensorConnectionFailedAsync(DeviceSourceType sensorType, ConnectionInterface connInterface,
            string sensorName, bool cancelledByUser);

        Task CreateAndSendAutoConnectionAsync(DeviceSet.BaseDeviceSet deviceSet, IEnumerable<ConnectionInterface> cis, bool cancelledByUser);

        Task CreateAndSendSensorScanAsync(IEnumerable<DeviceInfo> devices, IEnumerable<ConnectionInterface> cis);

        void ConnectionStarted();

        void ScanStarted();
    }
}
