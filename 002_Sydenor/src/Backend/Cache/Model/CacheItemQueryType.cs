/*
 * Distinguishes a normal cache read from a read that forces a refresh.
 */
namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheItemQueryType
    {
        Get,
        ForceRefreshedGet
    }
}
