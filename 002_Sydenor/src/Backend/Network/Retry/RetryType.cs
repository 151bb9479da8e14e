/*
 * Retry kinds; Linear is the only member and therefore the default.
 */
namespace Sydenor.Backend.Network.Retry
{
    public enum RetryType
    {
        Linear
    }
}
