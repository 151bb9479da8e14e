/*
 * Builds the app's metric objects. Frame rate collectors get the shared metadata manager and
 * clock, so their events carry the current tags. Duration scopes log through the event builder
 * they are given, and multiplayer metrics use the dummy manager.
 */
using System.Runtime.CompilerServices;
using NLog;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.Multiplayer.Metrics;
using Sydenor.Backend.Multiplayer.Metrics.Dummy;
using Sydenor.Backend.Storage;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Performance;

namespace Sydenor.Backend.Logging.Metrics
{
    /// <summary>
    /// Makes the app's metrics: duration scopes written as log events, and frame rate collectors.
    /// The multiplayer metrics have no collector in this build and measure nothing.
    /// </summary>
    public class MetricManager : IMetricManager
    {
        private readonly ILoggingMetadataManager metadataManager;
        private readonly ILoggingManager loggingManager;
        private readonly StorageManager storageManager;
        private readonly IClock clock;

        public MetricManager(ILoggingMetadataManager metadataManager, ILoggingManager loggingManager, StorageManager storageManager, IClock clock)
        {
            this.metadataManager = metadataManager;
            this.loggingManager = loggingManager;
            this.storageManager = storageManager;
            this.clock = clock;
        }

        public IMetricDataCollector CreateFpsMetricCollector(IFpsCounter fpsCounter) => new FpsMetricDataCollector(fpsCounter, metadataManager, clock);

        /// <summary>
        /// CallerMemberName fills memberName with the calling method's name, which the scope logs
        /// as Member.
        /// </summary>
        public IDurationLogScope CreateDurationMetricScope(LogEventBuilder leb, [CallerMemberName] string memberName = "") => new DurationLogScope(leb, memberName);

        public IHttpDurationLogScope CreateHttpDurationMetricScope(LogEventBuilder leb, [CallerMemberName] string memberName = "") => new HttpDurationLogScope(leb, memberName);

        /// <summary>
        /// Interval scopes are plain DurationLogScope objects, since that class already records
        /// intervals.
        /// </summary>
        public IIntervalDurationLogScope CreateIntervalDurationScope(LogEventBuilder leb, [CallerMemberName] string memberName = "") => new DurationLogScope(leb, memberName);

        /// <summary>
        /// Returns the dummy multiplayer manager, so multiplayer metrics are not recorded through
        /// this manager.
        /// </summary>
        public IMultiplayerMetricsManager CreateMultiplayerMetricsManager() => new DummyMultiplayerMetricsManager();
    }
}
