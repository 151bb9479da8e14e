/*
 * Loads and saves a single DiagnosticInternalData value, with no key or id involved.
 */
using Sydenor.Backend.Logging.Metrics.Common;

namespace Sydenor.Backend.Logging.Metrics
{
    public interface ILogMetricDao
    {
        DiagnosticInternalData Load();

        void Save(DiagnosticInternalData data);
    }
}
