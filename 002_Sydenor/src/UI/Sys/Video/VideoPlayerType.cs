/*
 * Explicit values with 1 unassigned; UnityVideoPlayer is 0 and SXPlayer is 3.
 */
namespace Sydenor.UI.Sys.Video
{
    public enum VideoPlayerType
    {
        UnityVideoPlayer = 0,
        SydenorVideoPlayer = 2,
        SXPlayer = 3
    }
}
