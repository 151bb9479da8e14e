/*
 * Exposes one fixed JSON settings string with memory and file cache sizes, a default timeout and
 * an auto-refresh flag.
 */
namespace Sydenor.Backend.Settings
{
    public static class MapBoxConfiguration
    {
        public static readonly string Config = "{\"AccessToken\":\"YOUR_MAPBOX_ACCESS_TOKEN\",\"MemoryCacheSize\":0,\"FileCacheSize\":0,\"DefaultTimeout\":30,\"AutoRefreshCache\":false}";
    }
}
