/*
 * None is the zero default; the other two pick the preset source.
 */
namespace Sydenor.Backend.Route.PerformanceTest
{
    public enum PerformanceTestMode
    {
        None = 0,
        ConfigFile = 1,
        DefaultPresets = 2,
    }
}
