/*
 * Factory for metric objects: an FPS collector from a frame counter, three kinds of duration scope
 * built on an NLog LogEventBuilder, and a multiplayer metrics manager.
 */
using System.Net.Http;
using System.Runtime.CompilerServices;
using NLog;
using Sydenor.Backend.Multiplayer.Metrics;
using PeldaRia.Utils.Performance;

namespace Sydenor.Backend.Logging.Metrics
{
    public interface IMetricManager
    {
        IMetricDataCollector CreateFpsMetricCollector(IFpsCounter fpsCounter);
        
        /// <summary>
        /// CallerMemberName fills memberName at compile time with the calling member's name, so
        /// callers omit it; a call made inside LoadAsync passes LoadAsync.
        /// </summary>
        IDurationLogScope CreateDurationMetricScope(LogEventBuilder leb, [CallerMemberName] string memberName = "");
        IHttpDurationLogScope CreateHttpDurationMetricScope(LogEventBuilder leb, [CallerMemberName] string memberName = "");
        IIntervalDurationLogScope CreateIntervalDurationScope(LogEventBuilder leb, [CallerMemberName] string memberName = "");
        
        IMultiplayerMetricsManager CreateMultiplayerMetricsManager();
    }
}
