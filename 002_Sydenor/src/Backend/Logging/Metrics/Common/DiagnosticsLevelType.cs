/*
 * Diagnostics levels in declared order None, Warn, Info, Metrics, Debug, with values zero to four.
 */
namespace Sydenor.Backend.Logging.Metrics.Common
{
    public enum DiagnosticsLevelType
    {
        None,
        Warn,
        Info,
        Metrics,
        Debug,
    }
}
