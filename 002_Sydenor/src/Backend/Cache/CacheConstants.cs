/*
 * Holds the character that joins several values into one string cache key.
 */
namespace Sydenor.Backend.Cache
{
    public static class CacheConstants
    {
        public const char CacheKeySeparator = '/';
    }
}
