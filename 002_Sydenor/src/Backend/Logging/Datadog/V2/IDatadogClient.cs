/*
 * Contract for a disposable client that asynchronously sends a batch of log event strings or an
 * array of metric series data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Logging.Datadog.V2.Model;

namespace Sydenor.Backend.Logging.Datadog.V2
{
    public interface IDataDogClient : IDisposable
    {
        Task WriteLogAsync(IReadOnlyCollection<string> events);
        Task SendMetricsAsync(MetricsSeriesData[] data);
    }
}
