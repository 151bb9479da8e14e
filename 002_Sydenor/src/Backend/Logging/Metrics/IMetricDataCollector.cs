/*
 * Disposable collector that takes double values through Append, with separate Update and Send
 * steps.
 */
using System;

namespace Sydenor.Backend.Logging.Metrics
{
    public interface IMetricDataCollector : IDisposable
    {
        void Append(double value);
        void Update();
        void Send();
    }
}
