/*
 * Teleport outcomes; UnknownFailure, not Success, is the default value 0.
 */
namespace Sydenor.UI.Training
{
    public enum TeleportResult
    {
        UnknownFailure,
        Success,
        RiderAtFinish,
        RiderTooClose
    }
}
