/*
 * Builds the "sensor_context" analytics context (version "1-0-2") for the five sensor events
 * through fluent With calls. Elapsed time is written to the underlying collector at once. Sensor
 * types, names and connection interfaces are gathered in lists and written as deduplicated arrays
 * only when Register is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Analytics
{
    public class SensorContextDataCollector : BaseGenericAnalyticsContextDataCollector
    {
        private readonly List<DeviceSourceType> sensorTypes = new List<DeviceSourceType>();
        private readonly List<string> deviceNames = new List<string>();
        private readonly List<ConnectionInterface> connectionInterfaces = new List<ConnectionInterface>();

        /// <summary>
        /// Upper bound, in seconds, for the reported elapsed time.
        /// </summary>
        private const double MaxElapsedTime = 600D;
        
        public override string ContextName => "sensor_context";

        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);

            DataCollector
                .WithVersion("1-0-2");
            DataCollector
                .WithApplyFor("sensor_connection")
                .WithApplyFor("sensor_connection_failed")
                .WithApplyFor("sensor_auto_connection")
                .WithApplyFor("sensor_auto_connection_failed")
                .WithApplyFor("sensor_scan");
        }

        public SensorContextDataCollector WithSensorType(DeviceSourceType sensorType)
        {
            sensorTypes.Add(sensorType);
            return this;
        }

        public SensorContextDataCollector WithSensorName(string name)
        {
            deviceNames.Add(name);
            return this;
        }

        public SensorContextDataCollector WithSensorConnectionInterface(ConnectionInterface ci)
        {
            connectionInterfaces.Add(ci);
            return this;
        }

        /// <summary>
        /// A null sequence is ignored, so callers may pass interfaces that were never set.
        /// </summary>
        public SensorContextDataCollector WithSensorConnectionInterfaces(IEnumerable<ConnectionInterface> cis)
        {
            if (cis != null)
            {
                connectionInterfaces.AddRange(cis);
            }

            return this;
        }

        /// <summary>
        /// Values above 600 are capped, and the result is rounded to four decimals. For example,
        /// 742.3 becomes 600, and 12.345678 becomes 12.3457.
        /// </summary>
        public SensorContextDataCollector WithElapsedTime(double seconds)
        {
            DataCollector
                .WithParameterValue("elapsed_time",
                    Math.Round(seconds > MaxElapsedTime ? MaxElapsedTime : seconds, 4));
            return this;
        }

        public override void Register()
        {
            // Each sensor type can expand to several analytics values through
            // ToAnalyticsValueList, and the combined list is deduplicated. Names are deduplicated
            // but not filtered. Interfaces whose context value is null or empty are dropped.
            DataCollector.WithParameterValue("sensor_type",
                    sensorTypes.SelectMany(t => t.ToAnalyticsValueList()).Distinct().ToArray())
                .WithParameterValue("sensor_name", deviceNames.Distinct().ToArray())
                .WithParameterValue("sensor_connection_interface",
                    connectionInterfaces.Select(c => c.ToContextAnalyticValue()).Where(c => !string.IsNullOrEmpty(c))
                        .Distinct().ToArray());

            // The base registration runs after the three array parameters are set, so the
            // registered context includes them.
            base.Register();
        }
    }
}
