/*
 * Fail is 99, leaving a gap after Timeout; Unknown is the zero default.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public enum CheckAttemptResultType
    {
        Unknown = 0,
        Success = 1,
        Timeout = 2,
        Fail = 99,
    }
}
