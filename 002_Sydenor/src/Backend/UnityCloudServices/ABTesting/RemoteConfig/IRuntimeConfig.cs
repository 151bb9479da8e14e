/*
 * Typed getters for remote config values by key. Each takes a fallback value, which defaults to
 * false for the bool getter and to zero for the numeric ones.
 */
namespace Sydenor.Backend.UnityCloudServices.ABTesting.RemoteConfig
{
    public interface IRuntimeConfig
    {
        public bool      GetBool(string key, bool defaultValue = false);
        public int       GetInt(string key, int defaultValue = default);
        public float     GetFloat(string key, float defaultValue = default);
        public string    GetString(string key, string defaultValue = "");
    }}
