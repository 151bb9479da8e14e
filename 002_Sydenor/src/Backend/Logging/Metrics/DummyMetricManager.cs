/*
 * Stands in for the metric manager where nothing may be measured. Every factory method returns a
 * new OffScope whose members do nothing, and the multiplayer manager is the dummy one. Callers can
 * use and dispose what they get without checking which manager they have.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using NLog;
using Sydenor.Backend.Multiplayer.Metrics;
using Sydenor.Backend.Multiplayer.Metrics.Dummy;
using PeldaRia.Utils.Performance;

namespace Sydenor.Backend.Logging.Metrics
{
    /// <summary>
    /// Measures nothing: for parts that must not send metrics, such as the storage the metric
    /// manager itself writes to.
    /// </summary>
    public class DummyMetricManager : IMetricManager
    {
        public IMetricDataCollector CreateFpsMetricCollector(IFpsCounter fpsCounter) => new OffScope();

        /// <summary>
        /// The member name is accepted only to match the interface and is ignored.
        /// </summary>
        public IDurationLogScope CreateDurationMetricScope(LogEventBuilder leb, [CallerMemberName] string memberName = "") => new OffScope();

        public IHttpDurationLogScope CreateHttpDurationMetricScope(LogEventBuilder leb, [CallerMemberName] string memberName = "") => new OffScope();

        public IIntervalDurationLogScope CreateIntervalDurationScope(LogEventBuilder leb, [CallerMemberName] string memberName = "") => new OffScope();

        public IMultiplayerMetricsManager CreateMultiplayerMetricsManager() => new DummyMultiplayerMetricsManager();

        /// <summary>
        /// One class implements every scope and collector interface, so each factory method can
        /// return it whatever interface it asks for.
        /// </summary>
        private class OffScope : IHttpDurationLogScope, IIntervalDurationLogScope, IMetricDataCollector
        {
            public void AddPayloadParam<T>(string name, T value) { }
            public void AddInterval(string name) { }
            public void WithRequestQueueFinished(string queueName) { }
            public void WithResponse(HttpResponseMessage responseMessage) { }
            public void WithException(Exception ex) { }
            public void Append(double value) { }
            public void Update() { }
            public void Send() { }
            public void Dispose() { }
        }
    }
}
