/*
 * Exposes a single IRuntimeConfig store from which typed remote config values are read.
 */
using Sydenor.Backend.UnityCloudServices.ABTesting.RemoteConfig;

namespace Sydenor.Backend.UnityCloudServices.ABTesting
{
    public interface IRuntimeConfigStoreProvider
    {
        IRuntimeConfig Store { get; }
    }
}
