/*
 * Sends sensor analytic events for connection, failed connection, auto connection and scan through
 * the analytic event manager. Each send first registers a SensorContextDataCollector context with
 * elapsed time, sensor names, types and connection interfaces, then creates and sends the named
 * event. Failure events also register a failure reason. Elapsed time is measured from the last
 * ConnectionStarted or ScanStarted call, or from construction if neither was called. Callers
 * should mark the start before the matching send. Most senders log and swallow exceptions, but the
 * scan sender writes the exception to the console and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using PeldaRia.Analytics;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Analytics
{
    [UsedImplicitly]
    public class SensorAnalyticsManager : ISensorAnalyticsManager
    {
        /// <summary>
        /// Used as the failure reason only when the user cancelled; otherwise an empty string is
        /// registered.
        /// </summary>
        private const string UserCanceledReason = "Canceled by user";

        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IClock clock;
        private TimeSpan connectionStartedTime;
        private TimeSpan scanStartedTime;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public SensorAnalyticsManager(IAnalyticEventManager analyticEventManager, IClock clock)
        {
            this.analyticEventManager = analyticEventManager;
            this.clock = clock;

            // Both start times begin at construction, so a send made without a prior start call
            // reports the time since this object was created.
            connectionStartedTime = scanStartedTime = clock.Now;
        }

        public async Task CreateAndSendSensorConnectionAsync(DeviceSourceType sensorType, ConnectionInterface connInterface,
            string sensorName)
        {
            const string eventName = "sensor_connection";

            try
            {
                // The context is registered before the event is created.
                // SensorContextDataCollector lists "sensor_connection" and the other sensor event
                // names among the events it applies to.
                RegisterContext(sensorType, connInterface, GetConnectionTime(), sensorName);

                await analyticEventManager.CreateEventDataCollector(eventName).SendAsync();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Sending analytic event: {EventName} was failed", eventName);
            }
        }

        public async Task CreateAndSendSensorConnectionFailedAsync(DeviceSourceType sensorType,
            ConnectionInterface connInterface,
            string sensorName, bool cancelledByUser)
        {
            const string eventName = "sensor_connection_failed";

            try
            {
                RegisterContext(sensorType, connInterface, GetConnectionTime(), sensorName);

                analyticEventManager.RegisterEventFailedContext(eventName, cancelledByUser ? UserCanceledReason : string.Empty);
                await analyticEventManager.CreateEventDataCollector(eventName).SendAsync();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Sending analytic event: {EventName} was failed", eventName);
            }
        }

        /// <summary>
        /// The outcome depends only on ReadyForTraining. A null deviceSet makes
        /// `deviceSet?.ReadyForTraining == true` false, so it is sent as
        /// "sensor_auto_connection_failed", with a context holding only time and interfaces.
        /// </summary>
        public async Task CreateAndSendAutoConnectionAsync(DeviceSet.BaseDeviceSet deviceSet,
            IEnumerable<ConnectionInterface> cis, bool cancelledByUser)
        {
            const string eventName = "sensor_auto_connection";
            const string eventNameFailed = "sensor_auto_connection_failed";

            try
            {
                RegisterContext(deviceSet, GetConnectionTime(), cis);

                if (deviceSet?.ReadyForTraining == true)
                {
                    await analyticEventManager.CreateEventDataCollector(eventName).SendAsync();
                }
                else
                {
                    analyticEventManager.RegisterEventFailedContext(eventNameFailed, cancelledByUser ? UserCanceledReason : string.Empty);
                    await analyticEventManager.CreateEventDataCollector(eventNameFailed).SendAsync();
                }
            }
            catch (Exception ex)
            {
                // This message names sensor_connection for both the success and the failed
                // auto-connection event.
                Log.Warn(ex, "Sending analytic event: sensor_connection was failed");
            }
        }

        public async Task CreateAndSendSensorScanAsync(IEnumerable<DeviceInfo> devices,
            IEnumerable<ConnectionInterface> cis)
        {
            const string eventName = "sensor_scan";

            try
            {
                RegisterContext(devices, GetScanTime(), cis);
                
                await analyticEventManager.CreateEventDataCollector(eventName).SendAsync();
            }
            catch (Exception ex)
            {
                // Unlike the other senders, this method writes the exception to the console and
                // rethrows it, so the caller's await sees the failure.
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Single-sensor and auto-connection events share this start time, so a later call resets
        /// it for both.
        /// </summary>
        public void ConnectionStarted()
        {
            connectionStartedTime = clock.Now;
        }

        public void ScanStarted()
        {
            scanStartedTime = clock.Now;
        }

        /// <summary>
        /// Each device adds its name and its supported source types. Duplicates across devices are
        /// removed later in Register. A null device list still registers the elapsed time and
        /// interfaces.
        /// </summary>
        private void RegisterContext(IEnumerable<DeviceInfo> devices, TimeSpan elapsedTime,
            IEnumerable<ConnectionInterface> cis)
        {
            var contextDataCollector = analyticEventManager
                .CreateContextDataCollector<SensorContextDataCollector>()
                .WithElapsedTime(elapsedTime.TotalSeconds)
                .WithSensorConnectionInterfaces(cis);

            if (devices != null)
            {
                foreach (var device in devices)
                {
                    contextDataCollector.WithSensorName(device.Name).WithSensorType(device.SupportedSourceTypes);
                }
            }

            contextDataCollector.Register();
        }

        private void RegisterContext(DeviceSourceType sensorType, ConnectionInterface connInterface, TimeSpan elapsedTime,
            string sensorName)
        {
            analyticEventManager
                .CreateContextDataCollector<SensorContextDataCollector>()
                .WithElapsedTime(elapsedTime.TotalSeconds)
                .WithSensorName(sensorName)
                .WithSensorType(sensorType)
                .WithSensorConnectionInterface(connInterface)
                .Register();
        }
        
        /// <summary>
        /// Reads names and types from the set's SourceDevices. A null set contributes no sensors.
        /// </summary>
        private void RegisterContext(DeviceSet.BaseDeviceSet deviceSet, TimeSpan elapsedTime,
            IEnumerable<ConnectionInterface> cis)
        {
            var contextDataCollector = analyticEventManager
                .CreateContextDataCollector<SensorContextDataCollector>()
                .WithElapsedTime(elapsedTime.TotalSeconds)
                .WithSensorConnectionInterfaces(cis);

            if (deviceSet != null)
            {
                foreach (var device in deviceSet.SourceDevices)
                {
                    contextDataCollector.WithSensorName(device.Name).WithSensorType(device.SupportedSourceTypes);
                }
            }

            contextDataCollector.Register();
        }

        /// <summary>
        /// Elapsed time is now minus the last start. For example, a start at 10 s and a send at
        /// 12.5 s give 2.5 s. The collector then caps the value at 600 s.
        /// </summary>
        private TimeSpan GetConnectionTime()
        {
            return clock.Now - connectionStartedTime;
        }

        private TimeSpan GetScanTime()
        {
            return clock.Now - scanStartedTime;
        }
    }
}
