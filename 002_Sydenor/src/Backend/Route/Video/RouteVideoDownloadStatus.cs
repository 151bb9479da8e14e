/*
 * The intermediate states Pausing and Cancelling precede Paused and Cancelled; None is zero.
 */
namespace Sydenor.Backend.Route.Video
{
    public enum RouteVideoDownloadStatus
    {
        None = 0,
        Running = 1,
        Pausing = 2,
        Paused = 3,
        Cancelling = 4,
        Cancelled = 5,
        Failed = 6,
        Done = 7,
    }
}
