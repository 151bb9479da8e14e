namespace Sydenor.Backend.Logging.Metrics.Common
{
    /// <summary>
    /// The metric store's own saved state (ILogMetricDao); nothing in the build reads its content.
    /// </summary>
    public class DiagnosticInternalData
    {
    }
}
