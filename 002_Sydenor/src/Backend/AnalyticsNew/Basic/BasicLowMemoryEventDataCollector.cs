/*
 * Captures process memory figures and the device id, then writes them to the log as a low memory
 * warning rather than as an analytics event. Callers chain WithCollectedData into Send. The
 * snapshot is kept in a field between the two calls, so Send reports whatever the last successful
 * collection stored.
 */
using System;
using NLog;
using UnityEngine;
using UnityEngine.Profiling;
using PeldaRia.Logging;

namespace Sydenor.Backend.AnalyticsNew.Basic
{
    public class BasicLowMemoryEventDataCollector : ILowMemoryEventDataCollector
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private int counter;
        /// <summary>
        /// Holds the struct's default until WithCollectedData succeeds, with every field null.
        /// </summary>
        private LowMemoryEventData lowMemoryEventData;

        private struct LowMemoryEventData
        {
            public long? Allocated { get; set; }
            public long? Mono { get; set; }
            public long? Reserved { get; set; }
            public string DeviceUniqueId { get; set; }
            public int? DeviceSessionCount { get; set; }
            public double? DeviceSessionTime { get; set; }
        }

        /// <summary>
        /// A failure while reading profiler or system info is logged and swallowed, leaving the
        /// previous snapshot in place. The collector is returned either way so Send can be chained.
        /// </summary>
        public ILowMemoryEventDataCollector WithCollectedData()
        {
            try
            {
                lowMemoryEventData = new LowMemoryEventData
                {
                    Allocated = Profiler.GetTotalAllocatedMemoryLong(),
                    Mono = Profiler.GetMonoUsedSizeLong(),
                    Reserved = Profiler.GetTotalReservedMemoryLong(),
                    DeviceUniqueId = SystemInfo.deviceUniqueIdentifier,
                    DeviceSessionTime = Time.realtimeSinceStartup
                };
            }
            catch (Exception e)
            {
                Log.Warn(e, "Data for low memory event cannot be collected");
            }
            
            return this;
        }

        public void Send()
        {
            try
            {
                // Logs only when an id and an allocation figure are present. If no collection has
                // succeeded, the id is null, the length check throws, and the catch turns that
                // into a warning.
                if (lowMemoryEventData.DeviceUniqueId.Length > 0)
                {
                    if (lowMemoryEventData.Allocated != null)
                    {
                        lowMemoryEventData.DeviceSessionCount = counter;
                        Log.Warn("Performance | Low Memory : {@LowMemoryEventData}", lowMemoryEventData);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Data for low memory event cannot be collected and send.");
            }
        }
    }
}
